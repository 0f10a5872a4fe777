/*
 * Page for one product's add-ons; the binding context is set before InitializeComponent, so the
 * XAML bindings find it when they are created.
 */
using TELVETO.Model;
using TELVETO.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOnCatalog : ContentPage
    {
        public AddOnCatalog(Product product)
        {
            BindingContext = new AddOnCatalogViewModel(product);
            InitializeComponent();
        }
    }
}
