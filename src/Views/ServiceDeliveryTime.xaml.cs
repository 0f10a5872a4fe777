/*
 * Code-behind for a page that uses a new ServicesDeliveryTimeViewModel as its binding context and
 * opens the XAML-declared time picker when its handler fires.
 */
using System;
using TELVETO.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceDeliveryTime : ContentPage
    {
        public ServiceDeliveryTime()
        {
            BindingContext = new ServicesDeliveryTimeViewModel();
            InitializeComponent();
        }
        
        void ShowDateSelector(Object sender, System.EventArgs e)
        {
        }

        void ShowTimePicker(Object sender, System.EventArgs e)
        {
            // Focusing a Xamarin TimePicker opens the platform time dialog.
            timepicker.Focus();
        }
    }
}
