/*
 * Maps a bool to the file name of the work button's icon for an image binding. It only converts
 * one way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace peltanix.Converters
{
    /// <summary>
    /// Icon of the start/stop work button.
    /// </summary>
    public class InArbeitToImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool value counts as false and gives clock.png.
            return value is bool b && b ? "clockok.png" : "clock.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
