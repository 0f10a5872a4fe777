using TELVETO.ViewModel;
using System;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
        public ProductCatalog()
        {
            BindingContext = new ProductCatalogViewModel();
            InitializeComponent();
        }
                    
        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Send(this, "RequestingCatalogRefresh");

            MessagingCenter.Subscribe<ProductCatalogViewModel>(BindingContext, "AnimateCart", async (sender) => {
                await cartHolder.TranslateTo(0, 5, 50, Easing.Linear);
                await cartHolder.TranslateTo(0, -5, 50, Easing.Linear);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<ProductCatalogViewModel>(BindingContext, "AnimateCart");
        }
    }
}
