using System;
using System.Globalization;
using System.Collections;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// True for an empty or missing list, to show a placeholder text.
    /// </summary>
    public class ListCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is ICollection list) || list.Count == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
