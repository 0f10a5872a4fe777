/*
 * Xamarin.Forms page that binds its compiled XAML layout to a new EasyShopViewModel.
 */
using TELVETO.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EasyShop : ContentPage
    {
        public EasyShop()
        {
            // Set before InitializeComponent, so XAML elements inherit this context as they are
            // created.
            BindingContext = new EasyShopViewModel();
            InitializeComponent();
        }
    }
}
