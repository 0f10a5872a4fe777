using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using TELVETO.CustomViews;
using TELVETO.Helpers;
using TELVETO.Localization;
using TELVETO.Resources;
using TELVETO.ViewModel;
using System;
using Xamarin.Forms;

namespace TELVETO
{
    public partial class ViewOrderDetailsOrderhistory : ContentPage
    {

        public ViewOrderDetailsVM ViewModel { get; }

        public ViewOrderDetailsOrderhistory()
        {
            InitializeComponent();
            BindingContext = ViewModel = new ViewOrderDetailsVM();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsBusy = true;
            try
            {
                await ViewModel.ViewOrderDetailsOrderhistory();

                await orderListview.FadeTo(1, 500);
                ViewModel.IsBusy = false;
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex, new System.Collections.Generic.Dictionary<string, string> { { "target", "specific" } });
                await UserDialogs.Instance.AlertAsync(Texts.Text_generic_error, AppResources.Name, Texts.Text_generic_ok);
            }
        }
    }
}
