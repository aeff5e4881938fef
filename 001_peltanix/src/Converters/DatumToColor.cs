using System;
using System.Globalization;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// Colours a date: with parameter True an appointment that is overdue shows red; with False a missing end shows a running work time in the accent colour.
    /// </summary>
    public class DatumToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool termin = string.Equals(parameter as string, "True", StringComparison.OrdinalIgnoreCase);
            if (termin)
            {
                return value is DateTime d && d.Date < DateTime.Today ? Color.Red : Color.Default;
            }
            return value == null ? Color.FromRgb(62, 120, 179) : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
