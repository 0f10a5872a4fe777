/*
 * Creates the page's view model, cancels it when the page goes away, and copies dates chosen in
 * two pickers into text fields as year-month-day strings.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TELVETO.ViewModel;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalService : ContentPage
    {
        public PersonalService()
        {
            // Set before InitializeComponent so that XAML bindings resolve against this view model
            // when the page loads.
            this.BindingContext = new PersonalServiceViewModel();
            InitializeComponent();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PersonalServiceViewModel)BindingContext).Cancel();
        }

        void ShowDOBSelector(System.Object sender, System.EventArgs e)
        {
            datepickerDOB.Focus();
        }
        void HideDOBSelector(System.Object sender, System.EventArgs e)
        {
            // For example, a date of 5 March 1990 becomes "1990-03-05".
            txtDOB.Text = datepickerDOB.Date.ToString("yyyy-MM-dd");
            txtDOB.Unfocus();

        }
        void ShowWDSelector(System.Object sender, System.EventArgs e)
        {
            datepickerWD.Focus();
        }
        void HideWDSelector(System.Object sender, System.EventArgs e)
        {
            // When no date is set, the conditional access leaves the field's text null.
            txtWD.Text = datepickerWD.NullableDate?.ToString("yyyy-MM-dd");
            txtWD.Unfocus();

        }

    }

}
