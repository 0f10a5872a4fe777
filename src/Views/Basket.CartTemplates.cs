using TELVETO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    public partial class BasketPage : ContentPage
    {
        /// <summary>
        /// Fills the XAML's CartItemTemplateSelector and gives it to the cart list: a normal row from
        /// NormalProductTemplateLoader (its add-on rows from SubProductTemplateLoader), a discounted row from LoadBasketItemTemplate.
        /// </summary>
        private void LoadCartTemplates()
        {
            // The selector comes from the page's XAML resources, so this must run after
            // InitializeComponent. A missing key throws here.
            var selector = (CartItemTemplateSelector)Resources["CartItemTemplateSelector"];
            // LoadTemplate is set through IDataTemplate so the loader can be given this same
            // template in parentValues.
            var normalProduct = new DataTemplate();
            ((IDataTemplate)normalProduct).LoadTemplate = new NormalProductTemplateLoader
            {
                parentValues = new object[] { normalProduct, selector, Resources, this },
                root = this
            }.LoadDataTemplate;
            selector.NormalProduct = normalProduct;
            selector.DiscountedProduct = new DataTemplate(LoadBasketItemTemplate);
            cartList.ItemTemplate = selector;
        }
    }
}
