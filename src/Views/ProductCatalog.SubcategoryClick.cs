/*
 * Handles a subcategory button click by passing the button's caption text to the view model's
 * product-loading command.
 */
using TELVETO.ValueConverters;
using TELVETO.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCatalog : ContentPage
    {
        private void OnSubcategoryClicked(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            // Clicks are ignored unless the binding context is a ProductCatalogViewModel.
            if (this.BindingContext is ProductCatalogViewModel viewModel)
            {
                viewModel.LoadProductsSubcategoryCommand.Execute(btn.Text);
            }
        }
    }
}
