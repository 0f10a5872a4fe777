/*
 * Shows the visible entries of one sub-menu and opens the page each entry names. Pressing an entry
 * runs NavigateToPage, which switches on the entry's TargetPage; the payment page first fetches
 * payment methods into the shared instance. Any exception along the way is shown as an error alert
 * with its message.
 */
using System;
using System.Linq;
using System.Windows.Input;
using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubMenuView : ContentPage
    {
        /// <summary>
        /// Opens the page of a sub-menu entry (its TargetPage with its TargetParameter).
        /// </summary>
        public ICommand NavigateToPage { get; }

        public SubMenuView(SubMenuModel subMenu)
        {
            NavigateToPage = new Command(async (entry) =>
            {
                // A non-PageNavigation parameter becomes null, and the TargetPage access then
                // throws inside the try, which leads to the error alert.
                var navigation = entry as PageNavigation;
                try
                {
                    switch (navigation.TargetPage)
                    {
                        case "KlarnaPage":
                            // The payment methods are fetched before the page is pushed, so a
                            // failed fetch shows the alert and no page opens.
                            DataHelperServices.Instance.PaymentDetail = await DataHelperServices.GetKCOPaymentMethods();
                            await Application.Current.MainPage.Navigation.PushAsync(new PaymentWindowView());
                            break;
                        case "PersonalService":
                            // Personal service opens modally; the other targets are pushed onto
                            // the navigation stack.
                            await Application.Current.MainPage.Navigation.PushModalAsync(new PersonalService());
                            break;
                        case "ExternalPagesView":
                            await Application.Current.MainPage.Navigation.PushAsync(new ExternalPagesView(navigation.TargetParameter));
                            // An unknown TargetPage matches no case and does nothing.
                            break;
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
            BindingContext = subMenu;
            InitializeComponent();
            // Set after InitializeComponent, because menuContainer only exists from then on;
            // ToList fixes the filtered set of visible entries at construction time.
            BindableLayout.SetItemsSource(menuContainer, subMenu.NavigationDict.Where(n => n.IsVisible).ToList());
        }
    }
}
