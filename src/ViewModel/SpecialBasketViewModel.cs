/*
 * Lists the deals of the selected location and toggles which one applies to the cart. Deals load
 * when a SpecialBasketView sends "RequestingDealRefresh" for a view bound to this instance; each
 * deal gets its availability text and flags, and the deal stored as active on the shared instance
 * is marked again. Activating or deactivating a deal updates that shared slot and then prices
 * every cart item again. At most one deal is active at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    /// <summary>
    /// View model of the deals (special baskets) of the selected location.
    /// </summary>
    public class SpecialBasketViewModel : BaseViewModel
    {
        #region Private Properties

        private ObservableCollection<SpecialBasketModel> availablePersonalisedBasket = new ObservableCollection<SpecialBasketModel>();
        private bool isSpecialSale;
        private ICommand activateDeal;

        #endregion Private Properties

        #region Public Properties

        public ObservableCollection<SpecialBasketModel> AvailablePersonalisedBasket
        {
            get { return availablePersonalisedBasket; }
            set { SetProperty(ref availablePersonalisedBasket, value); }
        }

        /// <summary>
        /// True while a deal is activated.
        /// </summary>
        public bool IsSpecialSale
        {
            get { return isSpecialSale; }
            set { SetProperty(ref isSpecialSale, value); }
        }

        public ICommand ActivateDeal { get => activateDeal; }

        #endregion Public Properties

        #region Constructor/Destructor

        public SpecialBasketViewModel()
        {
            // Starts in step with any deal activated earlier, before the deals themselves are
            // loaded.
            IsSpecialSale = DataHelperServices.Instance.ActivatedSpecialBasket != null;

            MessagingCenter.Subscribe<SpecialBasketView>(this, "RequestingDealRefresh", async (sender) =>
            {
                // Other SpecialBasketView instances send the same message; only the view bound to
                // this view model reloads.
                if (sender.BindingContext == this)
                {
                    await LoadDeals();
                }
            });

            activateDeal = new Command((deal) =>
            {
                var selectedDeal = deal as SpecialBasketModel;
                // Tapping the active deal turns it off; tapping any other deal switches the
                // activation over to that deal.
                if (selectedDeal.IsActivated)
                {
                    //Deactivate
                    selectedDeal.IsActivated = false;
                    DataHelperServices.Instance.ActivatedSpecialBasket = null;
                }
                else
                {
                    //Only one deal at a time
                    foreach (var basket in AvailablePersonalisedBasket)
                    {
                        // Clearing every flag first keeps a single active deal; for example, with
                        // A active, tapping B leaves only B marked.
                        basket.IsActivated = false;
                    }
                    selectedDeal.IsActivated = true;
                    DataHelperServices.Instance.ActivatedSpecialBasket = selectedDeal;
                }
                // Mirrors the toggled deal, so it is false after a deactivation and true after an
                // activation.
                IsSpecialSale = selectedDeal.IsActivated;
                // Runs after the shared slot is updated, because the repricing reads the active
                // deal from there.
                RecalculateCart();
            });
        }

        #endregion Constructor/Destructor

        #region Private Methods

        private async Task LoadDeals()
        {
            IsBusy = true;
            try
            {
                var deals = await DataHelperServices.LoadSpecialBaskets();
                var activated = DataHelperServices.Instance.ActivatedSpecialBasket;
                var personalisedBasket = new ObservableCollection<SpecialBasketModel>();
                foreach (var deal in deals)
                {
                    // The availability helper supplies the display text, whether the deal is
                    // active now, and its schedule type.
                    var availability = ShoppingHelperServices.GetAvailabilityDiscription(deal.Availabilities);
                    deal.Availableon = availability.Description;
                    deal.IsAvailable = availability.IsActive;
                    deal.AvaiblityType = availability.AvaiblityType;
                    // Reloaded deals are matched to the stored active deal by Id rather than by
                    // reference, so the active mark survives a reload.
                    deal.IsActivated = activated != null && activated.Id == deal.Id;
                    personalisedBasket.Add(deal);
                }
                // Built in a separate collection and assigned once, so the view sees a single
                // change.
                AvailablePersonalisedBasket = personalisedBasket;
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert(AppResources.NoInternetTitle, AppResources.NoInternetMsg, "OK");
            }
        }

        /// <summary>
        /// Prices the cart again, item by item in the order they were added, with the activated deal (or none).
        /// </summary>
        private void RecalculateCart()
        {
            // A snapshot is taken because the live cart is cleared and refilled in the same loop.
            var cartItems = DataHelperServices.Instance.cart.ToList();
            DataHelperServices.Instance.cart.Clear();
            foreach (var item in cartItems)
            {
                // Resetting to the original price with no discount stops a new deal from stacking
                // on an old one; for example, an item of 100 that a previous deal cut to 80 is
                // priced from 100 again. With no active deal the calculation receives null.
                item.Price = item.OriginalPrice;
                item.DiscountPercentage = 0;
                DataHelperServices.Instance.cart.Add(ShoppingHelperServices.CalculateSpecialPrice(item, DataHelperServices.Instance.ActivatedSpecialBasket));
            }
        }

        #endregion Private Methods
    }
}
