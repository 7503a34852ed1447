using System;
using System.Globalization;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// The video-study column of the class ranking: a tick when the student watched the unit's
    /// videos, a cross when not.
    /// </summary>
    public class StudentInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool watched = int.TryParse(value?.ToString(), out int count) && count > 0;
            return ImageSource.FromFile(watched ? "a_watched.png" : "a_unwatched.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
