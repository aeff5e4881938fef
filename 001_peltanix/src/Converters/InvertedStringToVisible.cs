using System;
using System.Globalization;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// True for an empty text, e.g. a document without thumbnail that shows its type instead.
    /// </summary>
    public class InvertedStringToVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
