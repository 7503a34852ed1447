using System;
using System.Globalization;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// A bool as visibility; ConverterParameter false shows the view when the value is false.
    /// </summary>
    public class VisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = value is bool b && b;
            if (parameter != null && bool.TryParse(parameter.ToString(), out bool same) && !same)
                visible = !visible;
            return visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
