/*
 * Xamarin.Forms page bound to a new SpecialBasketViewModel that broadcasts MessagingCenter
 * messages on appearing and disappearing, so subscribers can refresh deals or close a subcategory.
 */
using TELVETO.Model;
using TELVETO.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
 
namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpecialBasketView : ContentPage
    {
        public SpecialBasketView()
        {
            BindingContext = new SpecialBasketViewModel();
            
            InitializeComponent();

        }
 


        protected override void OnDisappearing()
        {
            // Subscribers receive this only if they subscribe with SpecialBasketView as the sender
            // type.
            MessagingCenter.Send(this, "RequestingSubCategoryClose");
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Send(this, "RequestingDealRefresh");
        }
    }
}
