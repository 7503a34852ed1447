using System;
using System.Globalization;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Visible when the enum value's number equals ConverterParameter (the frame index it shows).
    /// </summary>
    public class EnumVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null && System.Convert.ToInt32(value) == int.Parse(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
