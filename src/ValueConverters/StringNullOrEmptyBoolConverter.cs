/*
 * Turns a bound string into a bool for visibility-style bindings; only one-way conversion is
 * supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TELVETO.ValueConverters
{
    /// <summary>
    /// string to bool: true when it has text.
    /// </summary>
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null through the as cast, so it yields false just like an
            // empty string.
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
