using System;
using System.Globalization;
using Xamarin.Forms;

namespace TELVETO.ValueConverters
{
    /// <summary>
    /// Basket count (string) to bool: true when the basket has items.
    /// </summary>
    public class CartItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return int.TryParse(value as string, out var count) && count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
