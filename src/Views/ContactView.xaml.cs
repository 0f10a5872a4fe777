/*
 * Contact page bound to a new ContactViewModel.
 */
using TELVETO.ViewModel;
using Xamarin.Forms;

namespace TELVETO
{
    public partial class ContactView : ContentPage
    {
        public ContactView()
        {
            // Set before InitializeComponent, so XAML bindings resolve as they are created.
            this.BindingContext = new ContactViewModel();
            InitializeComponent();
        }
    }
}
