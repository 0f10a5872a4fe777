/*
 * Xamarin.Forms page whose XAML bindings resolve against a new AddAddressViewModel created for
 * each page instance.
 */
using TELVETO.Model;
using TELVETO.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAddressView : ContentPage
    {
        public AddAddressView()
        {
            // Set before InitializeComponent, so bindings find their source as soon as the XAML
            // creates them.
            BindingContext = new AddAddressViewModel();
            InitializeComponent ();
        }
    }
}
