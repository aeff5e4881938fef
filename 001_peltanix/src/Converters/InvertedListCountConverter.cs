using System;
using System.Globalization;
using System.Collections;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// True for a list that holds items, to show the list itself.
    /// </summary>
    public class InvertedListCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ICollection list && list.Count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
