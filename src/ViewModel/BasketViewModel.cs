/*
 * Drives the basket screen of an ordering app. It shows the shared cart, lets the user change
 * quantities, tip and note, and turns the basket into a posted order and a payment. The
 * constructor copies state from the DataHelperServices singleton and builds every command. The
 * quantity and tip commands recompute the totals through UpdateCartTotal with one repeated
 * formula. MakePayment and ValidateTable both lead into Payment, which adjusts delivery time,
 * checks table and opening hours, posts the basket and then opens the payment web view or hands
 * over to ProcessPurchase. The orderSummary field carries the posted order from Payment to
 * ClosePayment or ProcessPurchase, and IsBusy gates most commands, so callers must clear it before
 * Payment can run.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Essentials;
using TELVETO.Localization;


namespace TELVETO.ViewModel
{
    /// <summary>
    /// Shows the basket and runs checkout; much of its state mirrors or writes back to
    /// DataHelperServices.Instance, so other screens see the same cart and basket.
    /// </summary>
    public class BasketViewModel : BaseViewModel
    {
        #region Commands
        ICommand addOneToCart;
        ICommand removeOneFromCart;
        ICommand removeItemFromCart;
        ICommand reduceTIP;
        ICommand addTIP;
        ICommand makePayment;
        #region UI Commands
        ICommand addNote;
        ICommand closeTablePane;
        ICommand validateTable;
        ICommand saveMessage;
        ICommand closeNotesPane;
        ICommand closePayment;
        bool preCheckAvailability;
        #endregion
        #endregion


        #region bool

        /// <summary>
        /// Holds the result of cart.Any(), so it is true while the shared cart has at least one
        /// line.
        /// </summary>
        bool isCartEmpty;
        /// <summary>
        /// Set once in the constructor from the activated special basket.
        /// </summary>
        bool isDealAvailable;
        bool displayPaymentPane;
        bool displayTablePane;
        bool isInValidTable;
        bool displayNotesPane;
        bool isPaymentCompleted;
        bool hideClose;

        #endregion


        #region string
        public bool DisplayNotesPane
        {
            get { return displayNotesPane; }
            set
            {
                SetProperty(ref displayNotesPane, value);
            }
        }
        public bool DisplayTablePane
        {
            get { return displayTablePane; }
            set
            {
                SetProperty(ref displayTablePane, value);
            }
        }

        /// <summary>
        /// Set by ValidateTable when the entered number has a comma or period or is not in the
        /// service's table list; cleared by CloseTablePane or by a valid entry.
        /// </summary>
        public bool IsInValidTable
        {
            get { return isInValidTable; }
            set
            {
                SetProperty(ref isInValidTable, value);
            }
        }
        /// <summary>
        /// Bound to the note editor; it reaches the order only when SaveMessage copies it to
        /// DataHelperServices.Instance.OrderNote.
        /// </summary>
        public string BasketNote
        {
            get { return basketNote; }
            set
            {
                SetProperty(ref basketNote, value);
            }
        }

        public bool DisplayPaymentPane
        {
            get { return displayPaymentPane; }
            set
            {
                SetProperty(ref displayPaymentPane, value);
            }
        }

        /// <summary>
        /// Payment sets this to the order's AuthenticationUrl when the payment pane opens; the
        /// value lives in the targetURL field.
        /// </summary>
        public string WebViewSource
        {
            get { return targetURL; }
            set
            {
                SetProperty(ref targetURL, value);
            }
        }
        public bool PreCheckAvailability
        {
            get { return preCheckAvailability; }
            set
            {
                SetProperty(ref preCheckAvailability, value);
            }
        }
        #endregion




        /// <summary>
        /// Local basket holding totals, tip and table; Payment and the tip commands assign this
        /// same instance to DataHelperServices.Instance.Basket.
        /// </summary>
        public Basket BasketData
        {
            get { return basket; }
            set
            {
                SetProperty(ref basket, value);
            }
        }

        public bool IsCartEmpty
        {
            get => isCartEmpty; set => SetProperty(ref isCartEmpty, value);
        }

        public bool IsDealAvailable
        {
            get => isDealAvailable; set => SetProperty(ref isDealAvailable, value);
        }

        public string ServiceDisplayName
        {
            get { return serviceDisplayName; }
            set
            {
                SetProperty(ref serviceDisplayName, value);
            }
        }

        /// <summary>
        /// The constructor points this at DataHelperServices.Instance.cart, so removing a line here
        /// removes it from the shared cart as well.
        /// </summary>
        public ObservableCollection<CartItem> CartList
        {
            get => cartList;
            set => SetProperty(ref cartList, value);
        }
        /// <summary>
        /// Payment and ClosePayment write the backing field directly, so those resets raise no
        /// change notice.
        /// </summary>
        public bool IsPaymentCompleted
        {
            get { return isPaymentCompleted; }
            set
            {
                SetProperty(ref isPaymentCompleted, value);
            }
        }

        public bool HideClose
        {
            get { return hideClose; }
            set
            {
                SetProperty(ref hideClose, value);
            }
        }


        public ICommand ValidateTable => validateTable;
        public ICommand AddNote => addNote;
        public ICommand CloseTablePane => closeTablePane;
        public ICommand AddOneToCart => addOneToCart;


        public ICommand RemoveOneFromCart => removeOneFromCart;


        public ICommand RemoveItemFromCart => removeItemFromCart;

        public ICommand AddTIP => addTIP;

        public ICommand ReduceTIP => reduceTIP;


        public ICommand MakePayment => makePayment;

        public ICommand SaveMessage => saveMessage;

        public ICommand CloseNotesPane => closeNotesPane;

        public ICommand ClosePayment => closePayment;



        #region Fields

        private Basket basket = new Basket();
        string targetURL, serviceDisplayName, basketNote;
        ObservableCollection<CartItem> cartList = new ObservableCollection<CartItem>();
        /// <summary>
        /// Public so the page can hand in its WebView; ClosePayment reads its history and current
        /// URL, so it must be set before the payment pane is closed.
        /// </summary>
        public Xamarin.Forms.WebView custWebView;
        /// <summary>
        /// Result of PostBasket; ClosePayment sends its PaymentReference and replaces it, and
        /// ProcessPurchase shows it and then sets it to null.
        /// </summary>
        private OrderSummaryModel orderSummary;
        #endregion
        /// <summary>
        /// IsBusy is true while the shared state is copied and totals computed, and is cleared
        /// before the commands are created.
        /// </summary>
        public BasketViewModel()
        {
            DisplayPaymentPane = false;
            IsBusy = true;

            PreCheckAvailability = false;
            HideClose = false;

            // Clearing the table forces a fresh table choice each time the basket opens; for a
            // pick-up service with tables, Payment returns to the table pane while this is null.
            DataHelperServices.Instance.SelectedService.SelectedTable = null;
            BasketData.ActivatedSpecialBasket = DataHelperServices.Instance.ActivatedSpecialBasket;
            // A deal counts as available only when an activated special basket exists and its Id
            // is positive.
            IsDealAvailable = DataHelperServices.Instance.ActivatedSpecialBasket != null && DataHelperServices.Instance.ActivatedSpecialBasket.Id > 0;
            // Same collection instance as the shared cart, not a copy.
            CartList = DataHelperServices.Instance.cart;
            BasketData.ServiceCharge = DataHelperServices.Instance.SelectedService.Configuration.ServiceCharge;
            BasketData.TipPercentage = DataHelperServices.Instance.Basket.TipPercentage;
            IsCartEmpty = DataHelperServices.Instance.cart.Any();
            BasketData.BasketTotal = UpdateCartTotal();
            // The tip is a whole number: a total of 42.50 at 10 percent gives 4.25, which
            // Math.Round's default to-even rule turns into 4.
            BasketData.TIPValue = Convert.ToDecimal(Math.Round((BasketData.BasketTotal * BasketData.TipPercentage) / 100.00));
            // The order total adds basket, tip and service charge: 42.50 + 4 + a charge of 1.50
            // gives 48.00.
            BasketData.OrderTotalCents = Convert.ToDecimal(BasketData.BasketTotal) + BasketData.TIPValue + Convert.ToDecimal(BasketData.ServiceCharge);
            // IsTakeAway is true only for the WaiterService type.
            BasketData.IsTakeAway = DataHelperServices.Instance.SelectedService.ServiceTypeId == (int)OrderingStoreServices.ServiceType.WaiterService;
            ServiceDisplayName = DataHelperServices.Instance.SelectedService.DisplayName;

            // For waiter and normal services the pick-up text is hour and minute, a comma, then
            // day and month, each as two digits.
            if (DataHelperServices.Instance.SelectedService.ServiceTypeId == (int)OrderingStoreServices.ServiceType.WaiterService || DataHelperServices.Instance.SelectedService.ServiceTypeId == (int)OrderingStoreServices.ServiceType.NormalService)
            {
                BasketData.PickUpTime = string.Format("{0}:{1} , {2}", DataHelperServices.Instance.SelectedService.DeliveryTime.Hour.ToString("D2"), DataHelperServices.Instance.SelectedService.DeliveryTime.Minute.ToString("D2"), DataHelperServices.Instance.SelectedService.DeliveryTime.ToString("dd/MM"));
            }
            // Publishes the computed tip back to the shared basket so other screens see the same
            // value.
            DataHelperServices.Instance.Basket.TIPValue = BasketData.TIPValue;

            // A PaymentSuccessfullyCompleted message sent as BasketViewModel hides the payment
            // pane and completes the purchase through ProcessPurchase(true), which navigates and
            // resets the order.
            MessagingCenter.Subscribe<BasketViewModel>(this, "PaymentSuccessfullyCompleted", async (sender) =>
            {
                DisplayPaymentPane = false;
                await ProcessPurchase(true);
                IsBusy = false;
            });

            // The same message sent by App only hides the pane and clears IsBusy; it neither
            // navigates nor resets the order.
            MessagingCenter.Subscribe<App>(this, "PaymentSuccessfullyCompleted", async (sender) =>
            {
                DisplayPaymentPane = false;
                IsBusy = false;
            });



            #region Command Execution

            // Cleared before the commands exist, so every IsNotBusy guard below passes on first
            // use.
            IsBusy = false;

            // Copies the note to the shared order note; closing the pane with CloseNotesPane
            // instead leaves the shared note unchanged.
            saveMessage = new Command(() =>
            {
                DataHelperServices.Instance.OrderNote = BasketNote;
                DisplayNotesPane = false;

            });

            #region UI Commands

            closeNotesPane = new Command(() =>
            {
                DisplayNotesPane = false;
            });

            // Runs when a table number is confirmed. A number with a comma or period, or one
            // absent from the service's table list, is flagged invalid and the pane stays open; a
            // valid number is stored as SelectedTable and Payment is started again.
            validateTable = new Command(async (basket) =>
            {

                if (IsNotBusy)
                {
                    try
                    {
                        IsBusy = true;
                        DisplayTablePane = true;
                        // A null table number skips the punctuation test and is judged by the
                        // table-list lookup alone.
                        if (BasketData.TableNo != null)
                        {
                            if ((BasketData.TableNo.Contains(",") || BasketData.TableNo.Contains(".")))
                            {
                                IsInValidTable = true;
                                IsBusy = false;
                                return;
                            }
                        }

                        // The number must appear in the configured table list exactly as typed.
                        if (DataHelperServices.Instance.SelectedService.Configuration.Tables.Contains(BasketData.TableNo))
                        {
                            IsInValidTable = false;
                            // IsBusy must be false here, or Payment's IsNotBusy guard would return
                            // without doing anything.
                            IsBusy = false;
                            DisplayTablePane = false;

                            DataHelperServices.Instance.SelectedService.SelectedTable = BasketData.TableNo;
                            await Payment(basket);
                        }
                        else
                        {
                            IsInValidTable = true;
                            IsBusy = false;

                        }
                    }
                    catch (Exception ex)
                    {
                        IsBusy = false;
                        // IsNotBusy is set next to IsBusy in both the catch and finally blocks so
                        // the guards see a consistent pair.
                        IsNotBusy = !IsBusy;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", ex.Message
                                , "OK");
                    }
                    finally
                    {
                        // Also resets busy after the early return for a malformed number and after
                        // Payment returns early with IsBusy still set.
                        IsBusy = false;
                        IsNotBusy = !IsBusy;
                    }
                }

            });

            // Marks busy only around opening the notes pane, so it does nothing while another
            // command holds IsBusy.
            addNote = new Command(() =>
            {
                if (IsNotBusy)
                {
                    IsBusy = true;
                    DisplayNotesPane = true;
                    IsBusy = false;
                }
            });

            // Closing the table pane also clears the invalid flag so the old error is not shown
            // when it reopens.
            closeTablePane = new Command(() =>
            {
                DisplayTablePane = false;
                IsInValidTable = false;
            });

            #endregion

            // Adds one unit to a line and one to each of its add-ons, keeping them in step; a line
            // at 2 with an add-on at 2 becomes 3 and 3.
            addOneToCart = new Command(product =>
            {
                if (IsNotBusy)
                {
                    if (product is CartItem cartItem)
                    {

                        cartItem.Quantity++;
                        if (cartItem != null && cartItem.Count > 0)
                        {
                            foreach (AddOnItem dsItem in cartItem)
                            {
                                dsItem.Quantity++;
                            }
                        }

                        // Totals are recomputed from the whole shared cart rather than adjusted by
                        // the difference.
                        BasketData.BasketTotal = UpdateCartTotal();
                        BasketData.TIPValue = Convert.ToDecimal(Math.Round((BasketData.BasketTotal * BasketData.TipPercentage) / 100.00));
                        BasketData.OrderTotalCents = Convert.ToDecimal(BasketData.BasketTotal) + BasketData.TIPValue + Convert.ToDecimal(BasketData.ServiceCharge);
                    }
                }
            });

            // Lowers a line by one unit only while it has more than one, so this command never
            // removes a line, and add-ons at 1 stay at 1. At quantity 1 nothing changes, but the
            // totals are still recomputed.
            removeOneFromCart = new Command(product =>
            {
                if (IsNotBusy)
                {
                    if (product is CartItem cartItem)
                    {

                        if (cartItem.Quantity > 1)
                        {
                            cartItem.Quantity--;
                            if (cartItem != null && cartItem.Count() > 0)
                            {
                                foreach (AddOnItem dsItem in cartItem)
                                {
                                    if (dsItem.Quantity > 1)
                                    {
                                        dsItem.Quantity--;
                                    }
                                }
                            }
                        }
                        BasketData.BasketTotal = UpdateCartTotal();
                        BasketData.TIPValue = Convert.ToDecimal(Math.Round((BasketData.BasketTotal * BasketData.TipPercentage) / 100.00));
                        BasketData.OrderTotalCents = Convert.ToDecimal(BasketData.BasketTotal) + BasketData.TIPValue + Convert.ToDecimal(BasketData.ServiceCharge);
                        // BasketCount is the number of lines in the cart, not the number of units.
                        DataHelperServices.Instance.Basket.BasketCount = DataHelperServices.Instance.cart.Count();
                    }
                }
            });

            // Removes the whole line: its add-ons are cleared, the line leaves CartList, which is
            // the shared cart, and the special basket is checked against the removed item.
            removeItemFromCart = new Command(product =>
            {
                if (IsNotBusy)
                {
                    if (product is CartItem cartItem)
                    {
                        if (cartItem.Quantity > 0)
                        {
                            cartItem.Clear();
                            CartList.Remove(cartItem);
                            TELVETO.Services.DataHelperServices.Instance.cart = CartList;

                            ShoppingHelperServices.ValidateSpecialBasket(cartItem, DataHelperServices.Instance.ActivatedSpecialBasket);
                        }
                        // IsCartEmpty holds cart.Any(), so the branch below runs once the last
                        // line is gone; the tip is then reset to 0, leaving an order total equal
                        // to the service charge.
                        IsCartEmpty = DataHelperServices.Instance.cart.Any();
                        if (!IsCartEmpty)
                        {
                            BasketData.TipPercentage = 0;
                        }
                        BasketData.BasketTotal = UpdateCartTotal();
                        BasketData.TIPValue = Convert.ToDecimal(Math.Round((BasketData.BasketTotal * BasketData.TipPercentage) / 100.00));
                        BasketData.OrderTotalCents = Convert.ToDecimal(BasketData.BasketTotal) + BasketData.TIPValue + Convert.ToDecimal(BasketData.ServiceCharge);
                    }
                }
            });

            // Raises the tip by 5 percent up to 100: 95 becomes 100 and 100 stays 100. The
            // parameter is cast with as, so it has to be a Basket.
            addTIP = new Command(basket =>
            {
                if (IsNotBusy)
                {
                    var bas = basket as Basket;

                    if (bas.TipPercentage < 100)
                    {
                        bas.TipPercentage = bas.TipPercentage + 5;
                    }

                    // The totals are computed from BasketData's percentage; the parameter's
                    // percentage is copied into BasketData afterwards and the basket is published
                    // to the shared service.
                    BasketData.BasketTotal = UpdateCartTotal();
                    BasketData.TIPValue = Convert.ToDecimal(Math.Round((BasketData.BasketTotal * BasketData.TipPercentage) / 100.00));
                    BasketData.OrderTotalCents = Convert.ToDecimal(BasketData.BasketTotal) + BasketData.TIPValue + Convert.ToDecimal(BasketData.ServiceCharge);

                    BasketData.TipPercentage = bas.TipPercentage;
                    TELVETO.Services.DataHelperServices.Instance.Basket = BasketData;
                }
            });

            // Lowers the tip by 5 percent while it is above 0: 5 reaches 0 and 0 stays 0.
            // Otherwise it works like AddTIP.
            reduceTIP = new Command(basket =>
            {
                if (IsNotBusy)
                {
                    var bas = basket as Basket;

                    if (bas.TipPercentage > 0)
                    {
                        bas.TipPercentage = bas.TipPercentage - 5;
                    }

                    BasketData.BasketTotal = UpdateCartTotal();
                    BasketData.TIPValue = Convert.ToDecimal(Math.Round((BasketData.BasketTotal * BasketData.TipPercentage) / 100.00));
                    BasketData.OrderTotalCents = Convert.ToDecimal(BasketData.BasketTotal) + BasketData.TIPValue + Convert.ToDecimal(BasketData.ServiceCharge);
                    BasketData.TipPercentage = bas.TipPercentage;
                    TELVETO.Services.DataHelperServices.Instance.Basket = BasketData;
                }
            });

            // Starts checkout through Payment; any exception is shown as an alert, and the finally
            // block clears IsBusy, covering Payment's early returns that leave it set.
            makePayment = new Command(async (basket) =>
            {
                if (IsNotBusy)
                {
                    try
                    {

                        await Payment(basket);
                    }
                    catch (Exception ex)
                    {
                        IsBusy = false;
                        IsNotBusy = !IsBusy;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", ex.Message
                                , "OK");
                    }
                    finally
                    {
                        IsBusy = false;
                        IsNotBusy = !IsBusy;
                    }
                }

            });

            // While the web view can go back and shows a page under either listed payment-provider
            // prefix, this steps back one page. Otherwise it closes the payment on the server with
            // the stored PaymentReference, clears the cart and shows the order summary.
            closePayment = new Command(async () =>
            {
                if (IsNotBusy)
                {
                    if (custWebView.CanGoBack)
                    {
                        string sourceUrl = ((UrlWebViewSource)custWebView.Source).Url;
                        if (!string.IsNullOrWhiteSpace(sourceUrl) && (sourceUrl.StartsWith("https://cdn.klarna.com/") || sourceUrl.StartsWith("https://checkout.example")))
                        {
                            custWebView.GoBack();
                            return;
                        }
                    }

                    IsBusy = true;
                    isPaymentCompleted = false;
                    DisplayPaymentPane = false;


                    // Uses orderSummary from the earlier Payment call; the reply replaces it and
                    // decides whether the privacy page is shown.
                    orderSummary = await DataHelperServices.ClosePayment(orderSummary.PaymentReference);

                    if (DataHelperServices.Instance.cart.Count > 0)
                    {
                        DataHelperServices.Instance.cart.Clear();
                    }

                    // BeginInvokeOnMainThread only queues this work, so IsBusy is cleared below
                    // before the navigation has run.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (Application.Current.MainPage.Navigation.ModalStack.Any())
                        {
                            await Application.Current.MainPage.Navigation.PopModalAsync(false);
                        }

                        // The privacy page is pushed for order statuses 103, 101 or 100 while
                        // GDPRDeclineCount is below 2, and the summary page is pushed after it in
                        // every case.
                        if (orderSummary != null && (orderSummary.OrderStatus == 103 || orderSummary.OrderStatus == 101 || orderSummary.OrderStatus == 100))
                        {

                            if (App.AppUserData.GDPRDeclineCount < 2)
                            {
                                await Application.Current.MainPage.Navigation.PushModalAsync(new PersonalService(), false);//privacy
                            }
                        }
                        await Application.Current.MainPage.Navigation.PushModalAsync(new OrderSummaryPage(orderSummary));

                    });

                    IsBusy = false;
                }
            });
            #endregion
        }


        /// <summary>
        /// Runs checkout only when not busy and the order total is positive. It moves the delivery
        /// time to allow for preparation, asks for a table or checks opening hours for pick-up,
        /// posts the basket, and then opens the payment page or completes the purchase.
        /// </summary>
        async Task Payment(object basket)
        {
            if (IsNotBusy)
            {

                IsBusy = true;
                var total = (BasketData.OrderTotalCents);
                isPaymentCompleted = false;
                // With a total of zero or less nothing is posted and only IsBusy is cleared.
                if (total > 0)
                {
                    DataHelperServices.Instance.Basket = BasketData;


                    if (BasketData.OrderTotalCents < 0)
                    {
                        IsBusy = false;
                        return;
                    }

                    // Counts units of items that are not readily available: 2 of such an item and
                    // 3 of a readily available one give 2.
                    var itemsCount = 0;
                    foreach (CartItem cartItem in DataHelperServices.Instance.cart.Where(c => c.IsReadilyAvailable == false))
                    {
                        itemsCount = itemsCount + cartItem.Quantity;
                    }

                    if (DataHelperServices.Instance.SelectedService.Configuration.OperationHours.PreparationPlan != null && DataHelperServices.Instance.SelectedService.Configuration.OperationHours.PreparationPlan.Count() > 0 && itemsCount > 0)
                    {

                        string displayMessage = string.Empty;

                        // Picks the rule with the smallest MaxCount that still covers the count:
                        // with rules for 5 and 10 items, 7 items select the 10 rule and 12 items
                        // find none.
                        PreparationTimeRuleSet prepTimeRule = DataHelperServices.Instance.SelectedService.Configuration.OperationHours.PreparationPlan?.OrderBy(o => o.MaxCount).FirstOrDefault(r => (r.MaxCount >= itemsCount));

                        // No rule covers this many items, so checkout stops with the large-order
                        // message.
                        if (prepTimeRule is null)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", Localization.AppResources.Text_basket_largeorder
                                , "OK");
                            IsBusy = false;
                            return;
                        }

                        DateTime dateTime = new DateTime();

                        if (prepTimeRule != null)
                        {
                            DateTime dt = DataHelperServices.Instance.SelectedService.DeliveryTime;
                            // Latest start of preparation: an 11:15 delivery with a 20 minute rule
                            // gives 10:55.
                            DateTime newDeliveryTime = dt.Subtract(new TimeSpan(0, Convert.ToInt32(prepTimeRule.Time), 0));

                            // Current remote time cut to whole minutes.
                            TimeSpan sysTime = new TimeSpan(DataHelperServices.CurrentRemoteTime().TimeOfDay.Hours, DataHelperServices.CurrentRemoteTime().TimeOfDay.Minutes, 0);

                            // Preparation would start before the service opens, so the ready time
                            // becomes opening time plus the rule's minutes: StartOn 11:00 with 20
                            // minutes gives 11:20.
                            if (newDeliveryTime.TimeOfDay < DataHelperServices.Instance.SelectedService.StartOn)
                            {
                                var readyTime = DataHelperServices.Instance.SelectedService.StartOn.Add(new TimeSpan(0, Convert.ToInt32(prepTimeRule.Time), 0));
                                // The ready time is placed on the delivery date; TimeSpan.Hours
                                // drops whole days, so 23:50 plus 20 minutes lands at 00:10 on
                                // that same date.
                                dateTime = new DateTime(DataHelperServices.Instance.SelectedService.DeliveryTime.Year, DataHelperServices.Instance.SelectedService.DeliveryTime.Month, DataHelperServices.Instance.SelectedService.DeliveryTime.Day, readyTime.Hours, readyTime.Minutes, 0);

                                displayMessage = string.Format(Localization.AppResources.Text_basket_timechange, dateTime.ToString("HH:mm"), DataHelperServices.Instance.SelectedService.DeliveryTime.ToString("HH:mm"));
                            }
                            else if (newDeliveryTime.TimeOfDay < sysTime && DataHelperServices.Instance.SelectedService.DeliveryTime.Day == TELVETO.Services.DataHelperServices.CurrentRemoteTime().Day)
                            {
                                // Reached when preparation would start before now on a delivery
                                // day matching today's day of month: the ready time is now plus
                                // the rule's minutes, so 12:40 with 20 minutes gives 13:00.
                                var readyTime = sysTime.Add(new TimeSpan(0, Convert.ToInt32(prepTimeRule.Time), 0));
                                dateTime = new DateTime(DataHelperServices.Instance.SelectedService.DeliveryTime.Year, DataHelperServices.Instance.SelectedService.DeliveryTime.Month, DataHelperServices.Instance.SelectedService.DeliveryTime.Day, readyTime.Hours, readyTime.Minutes, 0);
                                displayMessage = string.Format(Localization.AppResources.Text_basket_timechange, dateTime.ToString("HH:mm"), DataHelperServices.Instance.SelectedService.DeliveryTime.ToString("HH:mm"));
                            }


                            // When preparation would start both before now and before opening,
                            // this overrides the choice above: the ready time counts from opening
                            // if the service has not opened yet, else from now.
                            if (newDeliveryTime.TimeOfDay < sysTime && newDeliveryTime.TimeOfDay < DataHelperServices.Instance.SelectedService.StartOn)
                            {

                                if (sysTime < DataHelperServices.Instance.SelectedService.StartOn)
                                {
                                    var readyTime = DataHelperServices.Instance.SelectedService.StartOn.Add(new TimeSpan(0, Convert.ToInt32(prepTimeRule.Time), 0));
                                    dateTime = new DateTime(DataHelperServices.Instance.SelectedService.DeliveryTime.Year, DataHelperServices.Instance.SelectedService.DeliveryTime.Month, DataHelperServices.Instance.SelectedService.DeliveryTime.Day, readyTime.Hours, readyTime.Minutes, 0);

                                }
                                else
                                {
                                    var readyTime = sysTime.Add(new TimeSpan(0, Convert.ToInt32(prepTimeRule.Time), 0));
                                    dateTime = new DateTime(DataHelperServices.Instance.SelectedService.DeliveryTime.Year, DataHelperServices.Instance.SelectedService.DeliveryTime.Month, DataHelperServices.Instance.SelectedService.DeliveryTime.Day, readyTime.Hours, readyTime.Minutes, 0);
                                }

                                displayMessage = string.Format(Localization.AppResources.Text_basket_timechange, dateTime.ToString("HH:mm"), DataHelperServices.Instance.SelectedService.DeliveryTime.ToString("HH:mm"));
                            }
                            // Preparation in the future but before opening repeats the
                            // opening-time rule of the first branch.
                            if (newDeliveryTime.TimeOfDay > sysTime && newDeliveryTime.TimeOfDay < DataHelperServices.Instance.SelectedService.StartOn)
                            {
                                var readyTime = DataHelperServices.Instance.SelectedService.StartOn.Add(new TimeSpan(0, Convert.ToInt32(prepTimeRule.Time), 0));
                                dateTime = new DateTime(DataHelperServices.Instance.SelectedService.DeliveryTime.Year, DataHelperServices.Instance.SelectedService.DeliveryTime.Month, DataHelperServices.Instance.SelectedService.DeliveryTime.Day, readyTime.Hours, readyTime.Minutes, 0);
                                displayMessage = string.Format(Localization.AppResources.Text_basket_timechange, dateTime.ToString("HH:mm"), DataHelperServices.Instance.SelectedService.DeliveryTime.ToString("HH:mm"));
                            }
                        }

                        // Any adjusted time needs the user's consent: YES stores it as the new
                        // delivery time, NO stops checkout with the time unchanged.
                        if (displayMessage != string.Empty)
                        {
                            var isTimeToChange = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", displayMessage, "YES", "NO");

                            if (isTimeToChange)
                            {
                                DataHelperServices.Instance.SelectedService.DeliveryTime = dateTime;
                            }
                            else
                            {
                                IsBusy = false;
                                return;
                            }
                        }
                    }

                    switch (DataHelperServices.Instance.SelectedService.ServiceTypeId)
                    {
                        case (int)OrderingStoreServices.ServiceType.PickUp:


                            {

                                // Pick-up with configured tables but no chosen table opens the
                                // table pane and stops; ValidateTable then stores the table and
                                // calls Payment again.
                                if (total > 0 && DataHelperServices.Instance.SelectedService.Configuration.Tables?.Count > 0 && DataHelperServices.Instance.SelectedService.SelectedTable == null)
                                {
                                    IsBusy = false;
                                    DisplayTablePane = true;
                                    return;
                                }
                                // Pick-up also stops when the service is outside its opening
                                // hours, after CheckServiceClose has navigated back.
                                var sysTime = DataHelperServices.CurrentRemoteTime().TimeOfDay;
                                if (!(await CheckServiceClose(sysTime)))
                                {
                                    IsBusy = false;
                                    return;
                                }
                            }
                            break;
                        case (int)OrderingStoreServices.ServiceType.WaiterService:
                        case (int)OrderingStoreServices.ServiceType.NormalService:
                            {

                                var service = DataHelperServices.Instance.SelectedService;
                                var current = TELVETO.Services.DataHelperServices.CurrentRemoteTime();
                                // Earliest delivery is now, cut to the minute, plus the service's
                                // preparation minutes: 12:07:45 with 15 minutes gives 12:22, so a
                                // 12:15 delivery triggers the prompt.
                                DateTime sysDateTime = new DateTime(current.Year, current.Month, current.Day, current.Hour, current.Minute, 0);
                                var newDeliverytime = sysDateTime.AddMinutes(service.PreparationTime);

                                if (service.DeliveryTime < newDeliverytime)
                                {
                                    var isTimeToChange = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", string.Format(Localization.AppResources.Text_basket_timechange, newDeliverytime.ToString("HH:mm"), service.DeliveryTime.ToString("HH:mm")), "YES", "NO");
                                    if (isTimeToChange)
                                    {

                                        DataHelperServices.Instance.SelectedService.DeliveryTime = newDeliverytime;
                                    }
                                    else
                                    {
                                        IsBusy = false;
                                        return;
                                    }
                                }

                                if (total > 0)
                                {
                                    IsBusy = true;
                                }
                            }
                            break;

                        default:
                            break;
                    }

                    if (total > 0)
                    {
                        // Without network the alert is shown and the method returns with IsBusy
                        // still true; the calling command's finally block clears it.
                        if (Connectivity.NetworkAccess == NetworkAccess.None)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Localization.AppResources.NoInternetTitle, Localization.AppResources.NoInternetMsg, "OK");
                            return;
                        }
                        else
                        {

                            // A user id is needed before posting, so an unregistered user is
                            // registered first.
                            if (string.IsNullOrWhiteSpace(App.AppUserData.UserId))
                            {
                                await DataHelperServices.RegisterUser();
                            }

                            // The posted order is kept in orderSummary for ClosePayment and
                            // ProcessPurchase.
                            orderSummary = await DataHelperServices.PostBasket();
                            IsBusy = false;
                        }
                    }

                    // OrderId 0 stops here; a null summary fails this test and every later one, so
                    // it falls through to the last branch.
                    if (orderSummary?.OrderId == 0)
                    {
                        return;
                    }

                    // Payment status 1 with an authentication URL opens the payment web view; the
                    // purchase then finishes through the PaymentSuccessfullyCompleted message or
                    // ClosePayment.
                    if (orderSummary?.PaymentStatus == 1 && !string.IsNullOrWhiteSpace(orderSummary?.AuthenticationUrl))
                    {
                        IsBusy = true;
                        DisplayPaymentPane = true;
                        WebViewSource = orderSummary?.AuthenticationUrl;
                        IsBusy = false;
                    }
                    else if (orderSummary?.PaymentStatus == 2 || orderSummary?.PaymentStatus == 3)
                    {
                        // Status 2 or 3, order status 103 and every other case all clear the cart
                        // and finish through ProcessPurchase(false); only the last two clear
                        // IsBusy afterwards.
                        IsBusy = true;
                        if (DataHelperServices.Instance.cart.Count > 0)
                        {
                            DataHelperServices.Instance.cart.Clear();
                        }
                        await ProcessPurchase(false);

                    }
                    else if (orderSummary?.OrderStatus == 103)
                    {
                        IsBusy = true;
                        if (DataHelperServices.Instance.cart.Count > 0)
                        {
                            DataHelperServices.Instance.cart.Clear();
                        }
                        await ProcessPurchase(false);

                        IsBusy = false;
                    }
                    else
                    {
                        IsBusy = true;
                        if (DataHelperServices.Instance.cart.Count > 0)
                        {
                            DataHelperServices.Instance.cart.Clear();
                        }
                        await ProcessPurchase(false);

                        IsBusy = false;
                    }

                }
                else
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Returns false when the time of day lies before StartOn or after EndOn, after alerting
        /// and going back to the root page; both ends count as open. A window crossing midnight,
        /// such as 22:00 to 02:00, fails one of the two tests at every time.
        /// </summary>
        async Task<bool> CheckServiceClose(TimeSpan sysTime)
        {
            if (DataHelperServices.Instance.SelectedService.StartOn > sysTime || DataHelperServices.Instance.SelectedService.EndOn < sysTime)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", Localization.AppResources.Text_ServiceTimeExceed, Localization.AppResources.Text_address_messageok);

                // One modal page is closed first, since PopToRootAsync works on the navigation
                // stack and not on the modal stack.
                if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync(false);
                }
                await Application.Current.MainPage.Navigation.PopToRootAsync();

                return false;
            }

            return true;
        }


        /// <summary>
        /// Pops the top modal page, may push the privacy page, pushes the summary page, then clears
        /// orderSummary and the previous order and saves the user data locally. It always returns 0
        /// and leaves IsBusy true.
        /// </summary>
        public async Task<int> ProcessPurchase(bool handedOveSCASession)
        {

            int returnData = 0;
            IsBusy = true;
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }

            if (orderSummary != null && (orderSummary.OrderStatus == 103 || orderSummary.OrderStatus == 101 || orderSummary.OrderStatus == 100))
            {
                if (App.AppUserData.GDPRDeclineCount < 2)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new PersonalService(), false);//privacy
                }
            }
            // The summary page receives the order before the field is cleared.
            await Application.Current.MainPage.Navigation.PushModalAsync(new OrderSummaryPage(orderSummary));
            orderSummary = null;
            DataHelperServices.Instance.PreviousOrder = null;
            App.AppUserData.PreviousOrder = DataHelperServices.Instance.PreviousOrder;
            // Persists the user data, with the cleared previous order, to the app's user file.
            StorageHelperServices.SetLocallyCached(App.AppUserData, TELVETO.Services.DataHelperServices.Instance.AppUserFileName, true);

            return returnData;
        }

        /// <summary>
        /// Sums price times quantity over every line and its add-ons in the shared cart, rounded to
        /// 2 places: a line at 8.50 times 2 with an add-on at 1.25 times 2 gives 17.00 + 2.50 =
        /// 19.50. An empty cart gives 0.
        /// </summary>
        private double UpdateCartTotal()
        {
            double basketTotal = 0;
            foreach (var cartItem in DataHelperServices.Instance.cart)
            {
                foreach (var doItem in cartItem)
                {
                    basketTotal += doItem.Price * doItem.Quantity;
                }
                basketTotal = basketTotal + (cartItem.Price * cartItem.Quantity);
            }

            return Math.Round(basketTotal, 2);
        }
    }
}
