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
        /// <summary>
        /// Initialiser for the class.
        /// </summary>
        public ProductCatalog()
        {
            InitializeComponent();
            ItemsListView.SetBinding(ListView.ItemsSourceProperty, "CatalogNavigator");
            ItemsListView.SetBinding(IsEnabledProperty, "IsGroupDisabled");
            ItemsListView.SetBinding(ListView.FooterProperty, "AvailabilityMessage");
            ItemsListView.SetBinding(ListView.SelectedItemProperty, "DisplayedCatalog");
        }
    }
}
