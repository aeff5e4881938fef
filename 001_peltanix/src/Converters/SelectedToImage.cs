using System;
using System.Globalization;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// Marks a selected row: the check image, or with a colour as parameter that colour as background.
    /// </summary>
    public class SelectedToImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool selected = value is bool b && b;
            if (parameter is string color)
            {
                return selected ? Color.FromHex(color) : Color.Transparent;
            }
            return selected ? "checked.png" : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
