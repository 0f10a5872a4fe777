using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    /// <summary>
    /// Page linked to ProductCatalogViewModel.
    /// </summary>
    public partial class ProductCatalog : ContentPage
    {
    }
}
