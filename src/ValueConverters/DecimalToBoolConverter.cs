/*
 * Gives true for a bound number above zero, and false for null, zero or a negative number;
 * converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TELVETO.ValueConverters
{
    /// <summary>
    /// decimal to bool: true when above zero.
    /// </summary>
    public class DecimalToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Strings are parsed with the invariant culture, so "1.5" gives true; text that is not
            // a number throws FormatException.
            return value != null && System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
