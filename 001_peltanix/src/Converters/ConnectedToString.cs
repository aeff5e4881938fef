using System;
using System.Globalization;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// Connection state as the status text of the start page.
    /// </summary>
    public class ConnectedToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? "Online" : "Offline";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
