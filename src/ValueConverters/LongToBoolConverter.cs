using System;
using System.Globalization;
using Xamarin.Forms;

namespace TELVETO.ValueConverters
{
    /// <summary>
    /// Product availability id (long?) to bool: true when the product has an availability now.
    /// </summary>
    public class LongToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
