using System;
using System.Globalization;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// Caption of the start/stop work button: what a tap does next.
    /// </summary>
    public class InArbeitToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? "Arbeit beenden" : "Arbeit starten";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
