/*
 * All three bindable properties share one change callback that reruns Update, and the constructor
 * runs it once so the defaults show. Update rewrites the label text, the label's visibility and,
 * when HideIfZeroOrLess is set, the badge's own visibility. The dot is a BoxView whose corner
 * radius is recomputed on every size change.
 */
using System;
using Xamarin.Forms;

namespace RaldeVik.Shared.Control
{
    /// <summary>
    /// A red dot, with the number in it when ShowNumber; hidden at zero or less when
    /// HideIfZeroOrLess.
    /// </summary>
    public class CircleBadge : ContentView
    {
        public static readonly BindableProperty NumberProperty = BindableProperty.Create("Number", typeof(int), typeof(CircleBadge), 0, propertyChanged: OnBadgeChanged);
        public static readonly BindableProperty ShowNumberProperty = BindableProperty.Create("ShowNumber", typeof(bool), typeof(CircleBadge), true, propertyChanged: OnBadgeChanged);
        public static readonly BindableProperty HideIfZeroOrLessProperty = BindableProperty.Create("HideIfZeroOrLess", typeof(bool), typeof(CircleBadge), false, propertyChanged: OnBadgeChanged);

        public int Number
        {
            get => (int)GetValue(NumberProperty);
            set => SetValue(NumberProperty, value);
        }

        public bool ShowNumber
        {
            get => (bool)GetValue(ShowNumberProperty);
            set => SetValue(ShowNumberProperty, value);
        }

        public bool HideIfZeroOrLess
        {
            get => (bool)GetValue(HideIfZeroOrLessProperty);
            set => SetValue(HideIfZeroOrLessProperty, value);
        }

        private readonly BoxView _circle = new BoxView { Color = Color.Red };
        private readonly Label _number = new Label { TextColor = Color.White, FontSize = 10, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public CircleBadge()
        {
            Content = new Grid { Children = { _circle, _number } };
            Update();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Half the shorter side: 20×20 gives a radius of 10 and a circle, while 30×20 also
            // gives 10 and a capsule.
            _circle.CornerRadius = Math.Min(width, height) / 2;
        }

        private static void OnBadgeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CircleBadge)bindable).Update();
        }

        private void Update()
        {
            // The text is kept current even while hidden, so turning ShowNumber on shows the
            // latest Number.
            _number.Text = Number.ToString();
            _number.IsVisible = ShowNumber;
            // IsVisible is only touched while HideIfZeroOrLess is set; with it, Number 0 hides the
            // badge and 3 shows it.
            if (HideIfZeroOrLess)
            {
                IsVisible = Number > 0;
            }
        }
    }
}
