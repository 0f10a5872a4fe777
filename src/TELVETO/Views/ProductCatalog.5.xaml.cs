using TELVETO.Model;
using TELVETO.ViewModels;
using TELVETO.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
    }
}
