/*
 * Xamarin.Forms view that only holds bindable state for a wheel picker: the items, the colours for
 * the centred entry and the other entries, the font size and the selected index. Drawing and
 * spinning happen in the platform renderer, which calls RaiseOnSeleted when the wheel stops.
 * Because SelectedIndex binds two-way by default, that call flows back to a bound view model.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace RaldeVik.Teacher.Control
{
    /// <summary>
    /// A wheel picker: the items' texts turn on a wheel and the centred one is SelectedIndex. The
    /// platform renderer draws it and reports the choice through RaiseOnSeleted.
    /// </summary>
    public class WheelView : View
    {
        /// <summary>
        /// Null by default, and this class never reads the list, so nothing here checks
        /// SelectedIndex against its length.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(WheelView), null);
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(WheelView), Color.Black);
        public static readonly BindableProperty UnSelectedColorProperty = BindableProperty.Create(nameof(UnSelectedColor), typeof(Color), typeof(WheelView), Color.Gray);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(WheelView), 16d);
        /// <summary>
        /// The default is 0 and the mode is TwoWay, so a binding that sets no mode still copies the
        /// renderer's picks back to its source.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(WheelView), 0, BindingMode.TwoWay);

        public IEnumerable<object> ItemsSource
        {
            get => (IEnumerable<object>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public Color UnSelectedColor
        {
            get => (Color)GetValue(UnSelectedColorProperty);
            set => SetValue(UnSelectedColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// The wheel stopped on the item at index.
        /// </summary>
        public void RaiseOnSeleted(int index)
        {
            SelectedIndex = index;
        }
    }
}
