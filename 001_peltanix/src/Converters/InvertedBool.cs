/*
 * Flips a bound bool in both directions, so a two-way binding writes back the opposite of what it
 * shows.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// Negates a bool, in both directions.
    /// </summary>
    public class InvertedBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-bool is read as false before the negation, so it comes out true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
