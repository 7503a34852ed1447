/*
 * Inverts a bool for bindings; any value that isn't true, including null, gives true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Visible when the value is false.
    /// </summary>
    public class BoolToNoVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same inversion on the way back, so two-way bindings round-trip.
            return !(value is bool b && b);
        }
    }
}
