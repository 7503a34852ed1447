/*
 * One-way converter that returns true for any value whose text parses as an integer above zero,
 * and false for everything else, null included.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Visible when the number is above zero.
    /// </summary>
    public class IntToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // "3" gives true, while "0", "-2", "2.5" and null give false.
            return int.TryParse(value?.ToString(), out int number) && number > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
