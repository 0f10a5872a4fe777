/*
 * Code-behind for a page whose bound data comes from a view model built from the constructor's
 * string argument.
 */
using TELVETO.ViewModel;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalPagesView : ContentPage
    {
        public ExternalPagesView(string targetparameter)
        {
            // The context is set before the XAML loads, so bindings attach to this view model as
            // they are created.
            BindingContext = new ExternalPagesViewModel(targetparameter);
            InitializeComponent();
        }
    }
}
