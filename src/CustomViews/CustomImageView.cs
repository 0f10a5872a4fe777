using Xamarin.Forms;

namespace TELVETO.CustomViews
{
    /// <summary>
    /// Image of the catalogue's subcategory headers.
    /// </summary>
    public class CustomImageView : Image
    {
    }
}
