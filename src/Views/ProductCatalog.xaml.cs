/*
 * Builds the catalog page: it sets a new ProductCatalogViewModel as binding context, loads the
 * XAML, then attaches list templates built in code. On each appearance it sends a catalog refresh
 * request and subscribes to the view model's cart animation message, then unsubscribes when the
 * page disappears.
 */
using Microsoft.AppCenter.Analytics;
using System.Runtime.CompilerServices;
using FFImageLoading;
using FFImageLoading.Work;
using TELVETO.Model;
using TELVETO.ViewModel;
using System;
using Xamanimation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    /// <summary>
    /// Page linked to ProductCatalogViewModel.
    /// </summary>
    public partial class ProductCatalog : ContentPage
    {
        public ProductCatalog()
        {
            BindingContext = new ProductCatalogViewModel();
            InitializeComponent();
            // Must run after InitializeComponent, since it reads Resources and the named
            // ItemsListView and CategorySlider.
            LoadTemplates();
        }

        //The list templates: product rows by ProductTemplateSelector, subcategory headers, category bar
        private void LoadTemplates()
        {
            // Both template loaders share this array, which holds the page resources and the page
            // itself.
            var parentValues = new object[] { Resources, this };
            var selector = (ProductTemplateSelector)Resources["productDataTemplateSelector"];
            selector.BackgroundImage = new DataTemplate(() => new ProductTemplate { root = this, parentValues = parentValues }.LoadDataTemplate());
            selector.NoImage = new DataTemplate(CreateProductCell);
            selector.NoImageNoDesc = new DataTemplate(() => new NoImageNoDescTemplateLoader { root = this, parentValues = parentValues }.LoadDataTemplate());
            ItemsListView.GroupHeaderTemplate = CreateSubcategoryHeaderTemplate();
            CategorySlider.ItemTemplate = new DataTemplate(CreateCategoryItemView);
        }
                    
        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Send(this, "RequestingCatalogRefresh");

            MessagingCenter.Subscribe<ProductCatalogViewModel>(BindingContext, "AnimateCart", async (sender) => {
                // The cart moves to y 5, then y -5, at 50 ms per step.
                await cartHolder.TranslateTo(0, 5, 50, Easing.Linear);
                await cartHolder.TranslateTo(0, -5, 50, Easing.Linear);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Uses the same source and message name as the subscription in OnAppearing.
            MessagingCenter.Unsubscribe<ProductCatalogViewModel>(BindingContext, "AnimateCart");
        }
    }
}
