/*
 * Main menu page that binds to a new MenuViewModel and fades its menu container in over 250 ms
 * when shown and out when hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TELVETO.ViewModel;
using Xamarin.Essentials;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuView : ContentPage
    {
        public MainMenuView()
        {
           // Set before InitializeComponent so bindings created while the XAML loads already find
           // this view model.
           BindingContext = new MenuViewModel();
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            menuContainer.FadeTo(1, 250, Easing.SinInOut);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The fade-out starts without being awaited, so the call returns immediately.
            menuContainer.FadeTo(0, 250, Easing.SinInOut);
        }
    }
}
