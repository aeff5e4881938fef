using System;
using System.Globalization;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// Quantity or price as text for an entry and back; text that is no number gives 0.
    /// </summary>
    public class DoubleToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double d ? d.ToString(culture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return double.TryParse((value as string)?.Replace(",", culture.NumberFormat.NumberDecimalSeparator).Replace(".", culture.NumberFormat.NumberDecimalSeparator), NumberStyles.Float, culture, out var d) ? d : 0.0;
        }
    }
}
