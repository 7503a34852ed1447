using System;
using System.Globalization;
using RaldeVik.Shared;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Shows a mobile number with its middle four digits hidden (138****0001); other text as it is.
    /// </summary>
    public class PhoneNumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString();
            if (string.IsNullOrEmpty(text) || !CommonConstant.CheckMobilephone(text))
                return text;
            return text.Substring(0, 3) + "****" + text.Substring(7);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
