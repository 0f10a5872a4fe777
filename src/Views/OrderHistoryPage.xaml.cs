/*
 * Shows the order history: the view model is set as the binding context before the XAML loads, and
 * the orders list fades to full opacity over 500 ms each time the page appears.
 */
using TELVETO.CustomViews;
using TELVETO.ViewModel;
using System;
using Xamanimation;
using Xamarin.Forms;
using TELVETO.Services;
namespace TELVETO
{
    public partial class OrderHistoryPage : ContentPage
    {
        public OrderHistoryPage()
        {
            this.BindingContext = new OrderHistoryViewModel();
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await ordersListView.FadeTo(1, 500, Easing.SinInOut);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
