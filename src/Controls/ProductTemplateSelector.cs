/*
 * Picks a product's display template: the image template unless the image URL is exactly empty,
 * then one chosen by whether a description exists.
 */
using TELVETO.Model;
using Xamarin.Forms;

namespace TELVETO
{
    /// <summary>
    /// Template selector for products, depending on image and description.
    /// </summary>
    public class ProductTemplateSelector: DataTemplateSelector
    {
        public DataTemplate BackgroundImage { get; set; }
        public DataTemplate NoImage { get; set; }
        public DataTemplate NoImageNoDesc { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var product = (Product)item;
            // A null ImageURL differs from string.Empty, so it still selects BackgroundImage.
            if (product.ImageURL != string.Empty)
                return BackgroundImage;
            else
            {
                if (!string.IsNullOrEmpty(product.Description))
                    return NoImage;
                else
                    return NoImageNoDesc;
            }
        }
    }
}
