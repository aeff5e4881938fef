/*
 * Gives a visibility flag for text that is true only when there is at least one character. It only
 * converts one way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// True for a non-empty text.
    /// </summary>
    public class StringToVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as cast treats a non-string like null, so it gives false. Text made only of
            // whitespace still gives true.
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
