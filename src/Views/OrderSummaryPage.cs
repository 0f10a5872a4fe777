/*
 * Shows an order summary whose binding context is an OrderSummaryViewModel wrapping an
 * OrderSummaryModel. The parameterless constructor starts from an empty model and swaps in a new
 * view model whenever an OrderSummaryPage sends a refresh message with a model. The other
 * constructor uses a supplied model and fades in two images. Scrolling shrinks or restores a
 * header element, and leaving the page pops it from the modal stack and can rebuild the order
 * history page.
 */
using System;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using TELVETO.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderSummaryPage : ContentPage
    {
        public OrderSummaryPage()
        {
           
            this.BindingContext = new OrderSummaryViewModel(new OrderSummaryModel());
            InitializeComponent();
            Title = AppResources.Text_ordersummary_title;
            MessagingCenter.Subscribe<OrderSummaryPage,OrderSummaryModel>(
                       this,
                       "RequestingOrderSummaryRefresh",
                       (sender, args) =>
                       {
                            try
                            {
                                // Exceptions while building the view model are swallowed, so the
                                // previous binding context stays in place.
                                BindingContext = new OrderSummaryViewModel(args);
                            }
                            catch (Exception)
                            { }
                       }
                   );
        }

        public OrderSummaryPage(OrderSummaryModel orderSummary)
        {
            this.BindingContext = new OrderSummaryViewModel(orderSummary);
            
            InitializeComponent();
            successImage.FadeTo(1, 2000, Easing.SinInOut);
            refundImage.FadeTo(1, 2000, Easing.SinInOut);
            IsBusy = false;
        }

        void Handle_Scrolled(object sender, Xamarin.Forms.ScrolledEventArgs e)
        {
            // A ScrollY of exactly 10 matches neither test, so the element keeps its current
            // scale.
            if (e.ScrollY > 10)
            {
                major.ScaleTo(0.5, 500);
            }
            if (e.ScrollY < 10)
            {
                major.ScaleTo(1, 500);
            }
        }

        protected override void OnDisappearing()
        {
            // Compares the type name of the top modal page, so only an OrderSummaryPage on top is
            // popped.
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0 && Application.Current.MainPage.Navigation.ModalStack.Last().ToString() == "TELVETO.OrderSummaryPage")
                Application.Current.MainPage.Navigation.PopModalAsync();
            // Replaces the history page with a fresh instance after a pre-order update and clears
            // the flag so this runs once per update.
            if (DataHelperServices.Instance.IsPreOrderUpdated && Application.Current.MainPage.Navigation.NavigationStack.Last().ToString() == "TELVETO.OrderHistoryPage")
            {
                DataHelperServices.Instance.IsPreOrderUpdated = false;
                Application.Current.MainPage.Navigation.PopAsync(false);
                Application.Current.MainPage.Navigation.PushAsync(new OrderHistoryPage());
            }
        }
    }
}
