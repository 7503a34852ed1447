/*
 * A check box control made of a bordered Frame holding a BoxView mark, set beside a Label. Every
 * child view binds to the control's own bindable properties. A tap flips IsChecked, and the mark's
 * visibility follows it.
 */
using System;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// A square box with its text; a tap checks or unchecks it unless Uncheckable is false.
    /// </summary>
    public class CheckBox : ContentView
    {
        /// <summary>
        /// TwoWay by default, so a binding that sets no mode still writes a tap back to the binding
        /// context.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox), null);
        /// <summary>
        /// Passed straight to the label through a binding.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(CheckBox), -1d);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CheckBox), Color.Black);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(CheckBox), FontAttributes.None);
        public static readonly BindableProperty BoxColorProperty = BindableProperty.Create(nameof(BoxColor), typeof(Color), typeof(CheckBox), Color.Gray);
        public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(CheckBox), Color.Gray);
        /// <summary>
        /// Used for both the width and the height of the frame, so the box is always square.
        /// </summary>
        public static readonly BindableProperty BoxSizeProperty = BindableProperty.Create(nameof(BoxSize), typeof(double), typeof(CheckBox), 12d);
        /// <summary>
        /// Defaults to true, so taps toggle the box unless a user of the control turns this off.
        /// </summary>
        public static readonly BindableProperty UncheckableProperty = BindableProperty.Create(nameof(Uncheckable), typeof(bool), typeof(CheckBox), true);

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Lets XAML give named sizes as well as numbers.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public Color BoxColor
        {
            get => (Color)GetValue(BoxColorProperty);
            set => SetValue(BoxColorProperty, value);
        }

        public Color CheckedColor
        {
            get => (Color)GetValue(CheckedColorProperty);
            set => SetValue(CheckedColorProperty, value);
        }

        public double BoxSize
        {
            get => (double)GetValue(BoxSizeProperty);
            set => SetValue(BoxSizeProperty, value);
        }

        /// <summary>
        /// False: taps leave the box as it is (an item the user already has).
        /// </summary>
        public bool Uncheckable
        {
            get => (bool)GetValue(UncheckableProperty);
            set => SetValue(UncheckableProperty, value);
        }

        public CheckBox()
        {
            var mark = new BoxView();
            // With source set to this, the children bind to the control itself rather than to its
            // BindingContext, which stays free for the consumer's bindings.
            mark.SetBinding(BoxView.ColorProperty, new Binding(nameof(CheckedColor), source: this));
            // An unchecked box shows only the empty bordered frame.
            mark.SetBinding(IsVisibleProperty, new Binding(nameof(IsChecked), source: this));

            // Padding 2 keeps a gap between the border and the mark, and the transparent
            // background makes the gap show through.
            var box = new Frame { Padding = 2, CornerRadius = 2, HasShadow = false, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.Center, Content = mark };
            box.SetBinding(Frame.BorderColorProperty, new Binding(nameof(BoxColor), source: this));
            box.SetBinding(WidthRequestProperty, new Binding(nameof(BoxSize), source: this));
            box.SetBinding(HeightRequestProperty, new Binding(nameof(BoxSize), source: this));

            var label = new Label { VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            label.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            label.SetBinding(Label.FontAttributesProperty, new Binding(nameof(FontAttributes), source: this));

            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5, Children = { box, label } };

            // The recognizer sits on the whole view, so a tap on the text toggles the box as well.
            var tap = new TapGestureRecognizer();
            tap.Tapped += Tapped;
            GestureRecognizers.Add(tap);
        }

        private void Tapped(object sender, EventArgs e)
        {
            // When Uncheckable is false the tap changes nothing, and IsChecked can then only be
            // set through code or a binding.
            if (!Uncheckable)
                return;
            // Goes through SetValue, so the two-way binding pushes the new value out and the mark
            // shows or hides at once.
            IsChecked = !IsChecked;
        }
    }
}
