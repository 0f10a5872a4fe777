/*
 * Hosts a location list view model, resetting the shared location selection on show and dropping
 * connectivity messages on hide.
 */
using TELVETO.Services;
using TELVETO.ViewModel;
using Xamarin.Forms;

namespace TELVETO
{
    public partial class LocationList : ContentPage
    {
        public LocationList()
        {
            this.BindingContext = new LocationListViewModel();
            InitializeComponent();         

        }

        protected override void OnAppearing()
        {            
            base.OnAppearing();
            // Clears any earlier selection each time the page shows.
            DataHelperServices.Instance.SelectedLocation = null;
        }

        protected override void OnDisappearing()
        {           
            base.OnDisappearing();
            // Stops the view model from receiving bool "InternetConnectivity" messages.
            MessagingCenter.Unsubscribe<Application, bool>(BindingContext, "InternetConnectivity");
        }
    }
}
