/*
 * Code-behind for a page that picks a delivery date and time: it binds a view model, sends a
 * refresh message whenever shown, and opens the pickers from events.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TELVETO.ViewModel;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceDeliveryDate : ContentPage
    {
        public ServiceDeliveryDate()
        {
            BindingContext = new ServicesDeliveryDateViewModel();
            InitializeComponent();

            // Blocks past dates; set after InitializeComponent because datepicker exists only once
            // the XAML has loaded.
            datepicker.MinimumDate = DateTime.Today;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Send(this, "RequestingServicesDeliveryDateRefresh");
        }

        private void ShowDateSelector(object sender, EventArgs e)
        {
            datepicker.Focus();
        }

        private void ShowTimePicker(object sender, EventArgs e)
        {
            timepicker.Focus();
        }
    }
}
