/*
 * Backs a XAML-compiled page whose bindings use a fresh ServicesListViewModel for each page
 * instance.
 */
using TELVETO.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServicesList : ContentPage
    {
        public ServicesList()
        {
            // The context is set before the XAML loads, so its elements inherit it.
            BindingContext = new ServicesListViewModel();
            InitializeComponent();
        }
    }
}
