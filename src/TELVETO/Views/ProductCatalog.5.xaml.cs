using TELVETO.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
    }
}
