using Xamarin.Forms;
using TELVETO.Model;

namespace TELVETO
{
    /// <summary>
    /// Template selector for cart items, depending on whether a discount applies.
    /// </summary>
    public class CartItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalProduct { get; set; }
        public DataTemplate DiscountedProduct { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The direct cast throws InvalidCastException for any item that is not a CartItem.
            var product = (CartItem)item;
            // Only exactly zero picks NormalProduct; any other value, negative included, picks
            // DiscountedProduct.
            if (product.DiscountPercentage == 0)
                return NormalProduct;
            else
                return DiscountedProduct;
        }
    }
}
