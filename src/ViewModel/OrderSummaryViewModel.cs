/*
 * Turns one order summary model into bindable values for an order summary page. The constructor
 * sorts the order by its status code into a success path or a failure path. Each load method
 * copies the totals, builds either status notes or error texts, and fills Products with product
 * groups and their child items. A null model leaves IsValidOrder false and loads nothing, but the
 * three commands are still built. The commands share the receipt, reload the pre-order and replace
 * the page, or fetch payment methods and open the payment window; the reload compares against
 * status values saved at construction.
 */
using MvvmHelpers;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    public class OrderSummaryViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// Several properties are set without SetProperty, so changing them after the view has
        /// bound raises no change notification: OrderId, the money values, OrderedDateTime,
        /// LocationNameDateTime, OrderType, Products, IsValidOrder and the error texts. In the
        /// shown code they are only written during construction.
        /// </summary>
        private long _orderId;

        /// <summary>
        /// The GetPreOrder command fetches the refreshed order by this value.
        /// </summary>
        public long OrderId
        {
            get { return _orderId; }
            set
            {
                _orderId = value;
            }
        }

        private string _orderSuccessNoteLarge;

        /// <summary>
        /// Holds the large text under the success note: the preparation number, the table number,
        /// or the delivery time, depending on the order type.
        /// </summary>
        public string OrderSuccessNoteLarge
        {
            get { return _orderSuccessNoteLarge; }
            set
            {
                SetProperty(ref _orderSuccessNoteLarge, value);
            }
        }

        private string _orderSuccessNote;

        public string OrderSuccessNote
        {
            get { return _orderSuccessNote; }
            set
            {
                SetProperty(ref _orderSuccessNote, value);
            }
        }

        private decimal _orderValue;

        public decimal OrderValue
        {
            get { return _orderValue; }
            set
            {
                _orderValue = value;
            }
        }

        private decimal _tipValue;

        public decimal TipValue
        {
            get { return _tipValue; }
            set
            {
                _tipValue = value;
            }
        }
        private decimal _serviceCharge;

        public decimal ServiceCharge
        {
            get { return _serviceCharge; }
            set
            {
                _serviceCharge = value;
            }
        }
        private decimal _totalValue;

        public decimal TotalValue
        {
            get { return _totalValue; }
            set
            {
                _totalValue = value;
            }
        }

        private DateTime? _orderedDateTime;

        public DateTime? OrderedDateTime
        {
            get { return _orderedDateTime; }
            set
            {
                _orderedDateTime = value;
            }
        }

        /// <summary>
        /// Set only when OrderedDateTime has a value, in the form "location / yyyy-MM-dd / HH:mm "
        /// with a trailing space; otherwise it stays null.
        /// </summary>
        private string _locationNameDateTime;

        public string LocationNameDateTime
        {
            get { return _locationNameDateTime; }
            set
            {
                _locationNameDateTime = value;
            }
        }        
        
        private long _orderType;

        public long OrderType
        {
            get { return _orderType; }
            set
            {
                _orderType = value;
            }
        }

        public ImageSource ProductImage { get; set; }

        /// <summary>
        /// Starts empty and the load methods only ever append to it; each element is a product that
        /// also holds its own child items.
        /// </summary>
        private ObservableRangeCollection<ProductSummaryViewModel> _products = new ObservableRangeCollection<ProductSummaryViewModel>();

        public ObservableRangeCollection<ProductSummaryViewModel> Products
        {
            get { return _products; }
            set
            {
                _products = value;
            }
        }

        /// <summary>
        /// False only when the constructor receives a null model; every non-null model, whatever
        /// its status, sets it true.
        /// </summary>
        private bool _isValidOrder;

        public bool IsValidOrder
        {
            get { return _isValidOrder; }
            set
            {
                _isValidOrder = value;
            }
        }        

        /// <summary>
        /// True for statuses 100, 101, 103, 104 and 105, which take the success path; every other
        /// non-null status takes the failure path with this set to false.
        /// </summary>
        private bool _isSuccess;

        public bool IsSuccess
        {
            get { return _isSuccess; }
            set
            {
                SetProperty(ref _isSuccess, value);
            }
        }

        private bool _isRefunded;

        /// <summary>
        /// Set on the success path when the payment status is 4. It switches the receipt share to a
        /// separate refund file name, so a cached normal receipt is not reused for a refund.
        /// </summary>
        public bool IsRefunded
        {
            get { return _isRefunded; }
            set
            {
                SetProperty(ref _isRefunded, value);
            }
        }

        private bool isReceiptAvailable;

        /// <summary>
        /// True on the success path when the payment status is 2 or 4; the failure path leaves it
        /// false.
        /// </summary>
        public bool IsReceiptAvailable
        {
            get { return isReceiptAvailable; }
            set
            {
                SetProperty(ref isReceiptAvailable, value);
            }
        }

        private bool _isPreorder;

        /// <summary>
        /// On the success path for order type 5, true only at status 100. When a pre-order
        /// configuration exists, it is also true only while the remote current time lies between
        /// the pre-order opening time and the normal closing time on the order's date.
        /// </summary>
        public bool IsPreorder
        {
            get { return _isPreorder; }
            set
            {
                SetProperty(ref _isPreorder, value);
            }
        }

        private int orderStatus;

        public int OrderStatus
        {
            get { return orderStatus; }
            set
            {
                SetProperty(ref orderStatus, value);
            }
        }

        /// <summary>
        /// Filled by LoadFailedOrder from the payment status. ResolutionAssistance stays null for
        /// payment status -1 and 3, and all three stay null on the success path.
        /// </summary>
        public string ErrorMessage { get; set; }        
        public string ErrorCategory { get; set; }        
        public string ResolutionAssistance { get; set; }
        
        /// <summary>
        /// Set only for type 5 orders at status 100 that have a pre-order configuration. OrderInfo
        /// is set before or within the pre-order window, and OrderInfo2 in every timed case.
        /// </summary>
        private string _orderInfo;

        public string OrderInfo
        {
            get { return _orderInfo; }
            set
            {
                SetProperty(ref _orderInfo, value);
            }
        }

        private string _orderInfo2;

        public string OrderInfo2
        {
            get { return _orderInfo2; }
            set
            {
                SetProperty(ref _orderInfo2, value);
            }
        }

        private bool _isFromPostBasket;

        /// <summary>
        /// Copied from the model's IsPostBasket only in the type 5, status 100,
        /// pre-order-configured case, together with ShowOrderInfoDetail.
        /// </summary>
        public bool IsFromPostBasket
        {
            get { return _isFromPostBasket; }
            set
            {
                SetProperty(ref _isFromPostBasket, value);
            }
        }

        private bool showOrderInfoDetail;

        public bool ShowOrderInfoDetail
        {
            get { return showOrderInfoDetail; }
            set
            {
                SetProperty(ref showOrderInfoDetail, value);
            }
        }

        private ICommand shareReceipt;
        /// <summary>
        /// Expects the order id as a boxed long parameter; any other type makes the cast throw,
        /// which the command's catch shows as an alert.
        /// </summary>
        public ICommand ShareReceipt
        {
            get
            {
                return shareReceipt;
            }
        }


        private ICommand resolutionAssists;
        public ICommand ResolutionAssists
        {
            get
            {
                return resolutionAssists;

            }
        }

        private ICommand getPreOrder;
        /// <summary>
        /// Also expects a boxed long parameter; the cast runs before the fetch, so a wrong type
        /// fails before any network call.
        /// </summary>
        public ICommand GetPreOrder
        {
            get
            {
                return getPreOrder;

            }
        }

        #endregion

        #region OrderList

        /// <summary>
        /// A product is itself the collection of its ChildSummaryViewModel items, so a product and
        /// its children are enumerated together as one group.
        /// </summary>
        public class ProductSummaryViewModel: ObservableCollection<ChildSummaryViewModel>
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public int Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal DiscountedPercent { get; set; }
            public decimal DiscountedPrice { get; set; }
            public bool IsFailed { get; set; }
            public int ParentId { get; set; }

            public long? SelectedParentId { get; set; }
        }


        /// <summary>
        /// Child line item of a product. Only the fields copied in the load methods are filled, so
        /// DiscountedPrice and SelectedParentId keep their defaults.
        /// </summary>
        public class ChildSummaryViewModel
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public int Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal DiscountedPercent { get; set; }
            public decimal DiscountedPrice { get; set; }
            public bool IsFailed { get; set; }
            public long? SelectedParentId { get; set; }
        }
        #endregion

        TranslateExtension _translator = new TranslateExtension();

        /// <summary>
        /// Chooses the load path from the order status. A null model hits the null case and loads
        /// nothing, so IsValidOrder stays false and everything else keeps its default.
        /// </summary>
        public OrderSummaryViewModel(OrderSummaryModel orderSummary)
        {
            if (orderSummary == null)
            {
                IsValidOrder = false;

            }
            else
            {
                // Snapshots of the statuses at construction, which the GetPreOrder command
                // compares against the refreshed order; with a null model both stay 0.
                oldOrderStaus = orderSummary.OrderStatus;
                oldPaymentStauts = orderSummary.PaymentStatus;
            }
            switch (orderSummary?.OrderStatus)
            {
                case null:
                    break;
                case 100://Placed
                case 101://Confirmed
                case 103://Preparation
                case 104://Baking
                case 105://ReadyForServing
                    IsSuccess = true;
                    IsValidOrder = true;
                    LoadSucceedOrder(orderSummary);
                    break;
                case 102://Rejected
                case 106://Failed
                case 198://Duplicate
                case 199://RetriveFailed
                    IsSuccess = false;
                    IsValidOrder = true;

                    LoadFailedOrder(orderSummary);
                    break;

                // Any status not listed above, such as 0, 120, 121 to 123 or 197, is treated as a
                // failure; LoadFailedOrder then picks its texts from the payment and order status.
                default:
                    IsSuccess = false;
                    IsValidOrder = true;
                    LoadFailedOrder(orderSummary);
                    break;
            }

            // Downloads the receipt image into the cache once per order and receipt kind, then
            // hands the cached file to the platform share sheet.
            shareReceipt = new Command(async id =>
            {
                IsBusy = true;
                try
                {
                    long orderId = (long)id;
                    // The receipt handler URL carries the order id and the user id; the download
                    // call passes the auth and API keys separately.
                    string link = string.Format("{0}/Handlers/ReceiptHandler.ashx?orderid={1}&userId={2}", DataHelperServices.Instance.Host, orderId, DataHelperServices.Instance.UserId);
                    // Order 42 gives 42.png, or 42-refund.png when IsRefunded, so a normal receipt
                    // and a refund receipt are cached side by side.
                    string filename = IsRefunded ? string.Format("{0}-refund.png", orderId) : string.Format("{0}.png", orderId);
                    string fileCached = System.IO.Path.Combine(FileSystem.CacheDirectory, filename);

                    // An existing cache file is reused without another download, so the server's
                    // receipt is not fetched again while that file exists.
                    if (!DependencyService.Get<ISaveAndLoad>().FileExist(fileCached))
                        DependencyService.Get<ISaveAndLoad>().DownloadFile(link, fileCached, DataHelperServices.Instance.Auth_Key, DataHelperServices.Instance.API_Key);

                    // The share request is posted to the main thread and not awaited here, so the
                    // finally block clears IsBusy as soon as the request is queued, before the
                    // share sheet closes.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Share.RequestAsync(new ShareFileRequest
                        {
                            Title = Title,
                            File = new ShareFile(fileCached)
                        });
                    });

                }
                catch (Exception ex)
                {
                    // IsBusy is cleared before the alert so the busy state is not shown behind it;
                    // finally clears it again.
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
                finally
                {
                    IsBusy = false;
                }
            });

            getPreOrder = new Command(async (id) =>
            {
                // Returns at once while IsBusy is set, so repeated taps do not start overlapping
                // reloads.
                if (IsBusy)
                    return;
                IsBusy = true;
                try
                {
                    long orderId = (long)id;
                    // Overwrites the captured constructor parameter with the refreshed model. The
                    // saved statuses are not updated, so each run compares against the values from
                    // construction.
                    orderSummary = await DataHelperServices.GetPreOrder(OrderId);
                    orderSummary.IsMyOrder = true;
                    // Raises the shared IsPreOrderUpdated flag when either the order status or the
                    // payment status has changed since this view model was built; nothing here
                    // clears the flag.
                    if (oldOrderStaus != orderSummary.OrderStatus || oldPaymentStauts != orderSummary.PaymentStatus)
                    {
                        DataHelperServices.Instance.IsPreOrderUpdated = true;
                    }


                    // Closes the current modal without animation and pushes a new summary page
                    // built from the refreshed model; this view model's own properties are not
                    // updated.
                    await Application.Current.MainPage.Navigation.PopModalAsync(false);

                    await Application.Current.MainPage.Navigation.PushModalAsync(new OrderSummaryPage(orderSummary));
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
                finally
                {
                    IsBusy = false;
                }

            });

            // Has no IsBusy guard. PaymentDetail is filled before the payment window is pushed, so
            // it already holds the fetched methods when that page is created.
            resolutionAssists = new Command(async () =>
            {
                IsBusy = true;
                try
                {
                    DataHelperServices.Instance.PaymentDetail = await DataHelperServices.GetKCOPaymentMethods();
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                    // IsBusy is cleared after the pop and before the push. There is no finally
                    // block, so each path clears it itself.
                    IsBusy = false;
                    await Application.Current.MainPage.Navigation.PushModalAsync(new PaymentWindowView());
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
        }

        /// <summary>
        /// Subtracts the percentage and rounds to two decimals with Math.Round's default banker's
        /// rounding. Price 10.01 at 50 percent gives 10.01 - 5.005 = 5.005, which rounds to 5.00.
        /// Price 59.99 at 10 percent gives 53.991, which rounds to 53.99. A zero percentage returns
        /// the price rounded to two places.
        /// </summary>
        private decimal CalculateDiscountedPrice(decimal orginalPrice, decimal discountedPercentage)
        {
            decimal disCountValue = orginalPrice * (discountedPercentage / 100);
            return Math.Round((orginalPrice - disCountValue),2);
        }

        /// <summary>
        /// Order status and payment status captured by the constructor; only the GetPreOrder
        /// command reads them.
        /// </summary>
        private int oldOrderStaus;
        private int oldPaymentStauts;

        /// <summary>
        /// Copies the same totals as LoadSucceedOrder, then picks the error texts from the payment
        /// status, branching on the order status when the payment status is 3.
        /// </summary>
        private void LoadFailedOrder(OrderSummaryModel orderSummary)
        {
            OrderId = orderSummary.OrderId;
            OrderValue = orderSummary.OrderValue;
            TipValue = orderSummary.TipValue;
            ServiceCharge = Convert.ToDecimal(orderSummary.ServiceCharge);
            TotalValue = orderSummary.TotalValue;
            OrderedDateTime = orderSummary.OrderedDateTime;
            OrderType = orderSummary.OrderType;
            OrderStatus = orderSummary.OrderStatus;

            // Payment statuses 0, 5, 9 and any unlisted value all give the restricted-card message
            // with the navigation hint; -1 gives a generic payment error with no hint.
            switch (orderSummary.PaymentStatus)
            {
                case -1:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_payment_error;
                    break;
                case 0:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_klarna_credit_card_restricted;
                    ResolutionAssistance = AppResources.Text_ordersummary_navigatelink;
                    break;
                case 3:
                    // Order statuses not listed in this inner switch leave ErrorCategory and
                    // ErrorMessage null, because nothing sets them beforehand.
                    switch (orderSummary.OrderStatus)
                    {
                        case 106:
                        case 198:
                        case 199:
                            ErrorCategory = AppResources.Error_domino_issue;
                            ErrorMessage = AppResources.Error_domino_connection_error;
                            break;
                        case 197:
                            ErrorCategory = AppResources.Error_ordering_productsnotavailableheader;
                            // FailedProductsMessage is a comma-and-space separated list and must
                            // not be null here. "Cheese, Ham" becomes the message, a line break,
                            // then Cheese and Ham on separate lines.
                            ErrorMessage = AppResources.Error_ordering_productsnotavailable + "\r\n" + orderSummary.FailedProductsMessage.Replace(", ", "\r\n");
                            break;
                        case 0:
                            ErrorCategory = AppResources.Error_ordering_headerTitle;
                            ErrorMessage = AppResources.Error_payment_error;
                            break;
                        case 121:
                        case 122:
                        case 123:
                            ErrorCategory = AppResources.Error_Configuration_Error;
                            // Same split, but each item gets a "- " prefix, so "Cheese, Ham"
                            // yields "- Cheese" and "- Ham" on their own lines; an empty message
                            // adds only the line break after the header text.
                            ErrorMessage = AppResources.Error_Invalid_Product_Configuration + "\r\n" + (orderSummary.FailedProductsMessage.Length > 0 ? "- " : "") + orderSummary.FailedProductsMessage.Replace(", ", "\r\n- ");
                            break;
                        case 120:
                            ErrorCategory = AppResources.Error_Order_Cancelled;
                            ErrorMessage = AppResources.Error_Order_Cancelled_Message;
                            break;

                    }

                    break;
                case 4:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_order_refunded;
                    ResolutionAssistance = AppResources.Text_ordersummary_navigatelink;
                    break;
                case 5:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_klarna_credit_card_restricted;
                    ResolutionAssistance = AppResources.Text_ordersummary_navigatelink;
                    break;

                case 6:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_klarna_credit_card_limit_exceeded;
                    ResolutionAssistance = AppResources.Text_ordersummary_navigatelink;
                    break;
                case 7:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_klarna_invoice_rejected;
                    ResolutionAssistance = AppResources.Text_ordersummary_navigatelink;
                    break;
                case 8:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_klarna_credit_card_expired;
                    ResolutionAssistance = AppResources.Text_ordersummary_navigatelink;
                    break;
                case 9:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_klarna_credit_card_restricted;
                    ResolutionAssistance = AppResources.Text_ordersummary_navigatelink;
                    break;
                case 10:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_klarna_credit_card_lost_or_stolen;
                    ResolutionAssistance = AppResources.Text_ordersummary_navigatelink;
                    break;
                default:
                    ErrorCategory = AppResources.Error_payment_failed;
                    ErrorMessage = AppResources.Error_klarna_credit_card_restricted;
                    ResolutionAssistance = AppResources.Text_ordersummary_navigatelink;
                    break;
            }

            if (orderSummary.OrderedDateTime.HasValue)
            {
                LocationNameDateTime = string.Format("{0} / {1} / {2} ", orderSummary.PartnerLocation, orderSummary.OrderedDateTime.Value.ToString("yyyy-MM-dd"), orderSummary.OrderedDateTime.Value.ToString("HH:mm"));
            }

            // The model enumerates its products, and each product enumerates its child items.
            // Products are appended in model order, and only the product level gets a computed
            // DiscountedPrice.
            foreach (var product in orderSummary)
            {
                ProductSummaryViewModel p = new ProductSummaryViewModel()
                {
                    Id = product.Id,
                    IsFailed = product.IsFailed,
                    Name = product.Name,
                    Price = product.Price,
                    DiscountedPercent = product.DiscountedPercentage,
                    Quantity = product.Quantity,
                    DiscountedPrice = CalculateDiscountedPrice(product.Price, product.DiscountedPercentage),
                    SelectedParentId = product.SelectedParentId
                };
                foreach (var child in product)
                {
                    p.Add(new ChildSummaryViewModel()
                    {
                        Id = child.Id,
                        IsFailed = child.IsFailed,
                        Name = child.Name,
                        Price = child.Price,
                        DiscountedPercent = child.DiscountedPercentage,
                        Quantity = child.Quantity
                    });
                }
                Products.Add(p);
            }
        }

        /// <summary>
        /// Copies the totals, sets the receipt flags from the payment status and builds the status
        /// note for the order type; types other than 1, 2, 3 and 5 leave the notes null.
        /// </summary>
        private void LoadSucceedOrder(OrderSummaryModel orderSummary)
        {
            OrderId = orderSummary.OrderId;
            OrderValue = orderSummary.OrderValue;
            TipValue = orderSummary.TipValue;
            ServiceCharge = Convert.ToDecimal(orderSummary.ServiceCharge);
            TotalValue = orderSummary.TotalValue;
            OrderedDateTime = orderSummary.OrderedDateTime;
            OrderType = orderSummary.OrderType;
            OrderStatus = orderSummary.OrderStatus;
            IsReceiptAvailable = orderSummary.PaymentStatus == 2 || orderSummary.PaymentStatus == 4;
            IsRefunded = orderSummary.PaymentStatus == 4;

            switch (orderSummary.OrderType)
            {
                case 1://collect

                    OrderSuccessNote = AppResources.Text_ordersummary_prepno;
                    OrderSuccessNoteLarge = orderSummary.DominoOrderNr;

                    // When a table number is present, it replaces the preparation number as the
                    // displayed note.
                    if (orderSummary.TableNr != null)
                    {
                        OrderSuccessNote = AppResources.Text_ordersummary_tableno;
                        OrderSuccessNoteLarge = orderSummary.TableNr;
                    }
                    break;
                case 2://pickup
                    OrderSuccessNote = AppResources.Text_ordersummary_takeaway;
                    // DeliveryDateTime must have a value for types 2 and 3, or .Value throws; the
                    // note reads hour:minute, then day/month.
                    OrderSuccessNoteLarge = string.Format("{0}, {1}", orderSummary.DeliveryDateTime.Value.ToString("HH:mm"), orderSummary.DeliveryDateTime.Value.ToString("dd/MM"));
                    break;
                case 3://delivery
                    OrderSuccessNote = AppResources.Text_ordersummary_homedelivery;
                    OrderSuccessNoteLarge = string.Format("{0}, {1}", orderSummary.DeliveryDateTime.Value.ToString("HH:mm"), orderSummary.DeliveryDateTime.Value.ToString("dd/MM"));
                    break;
                case 5:
                    // For type 5, the preparation or table number is shown only at status 101;
                    // other statuses rely on the pre-order checks below.
                    if (orderSummary.OrderStatus == 101)
                    {
                        OrderSuccessNote = AppResources.Text_ordersummary_prepno;
                        OrderSuccessNoteLarge = orderSummary.DominoOrderNr;

                        if (orderSummary.TableNr != null)
                        {
                            OrderSuccessNote = AppResources.Text_ordersummary_tableno;
                            OrderSuccessNoteLarge = orderSummary.TableNr;
                        }
                    }

                    // The remote current time is compared with times built on the order's date, so
                    // every window check refers to the day the order was placed.
                    var currentTime = DataHelperServices.CurrentRemoteTime();

                    // The location comes from the shared LocationList and the service from its
                    // Services by ServiceTypeId; a missing location, service or pre-order
                    // configuration falls to the else branch.
                    var selectedLocation = DataHelperServices.Instance.LocationList.Where(w => w.Id == orderSummary.PartnerLocationId).FirstOrDefault();

                    var selectedServiceType = selectedLocation?.Services.Where(w => w.Id == orderSummary.ServiceTypeId).FirstOrDefault();


                    if (selectedServiceType != null && selectedServiceType.Configuration != null && selectedServiceType.Configuration.PreOrder != null)
                    {
                        // OrderedDateTime must have a value on this path, or .Value throws.
                        var orderDate = orderSummary.OrderedDateTime.Value;

                        DateTime preOrderClosingTime = new DateTime(orderDate.Year, orderDate.Month, orderDate.Day, selectedServiceType.Configuration.PreOrder.ClosingTime.Hours, selectedServiceType.Configuration.PreOrder.ClosingTime.Minutes, selectedServiceType.Configuration.PreOrder.ClosingTime.Seconds);

                        TimeSpan openingTime = selectedServiceType.Configuration.PreOrder.OpeningTime;
                        DateTime preOrderOpeningTime = new DateTime(orderDate.Year, orderDate.Month, orderDate.Day, openingTime.Hours, openingTime.Minutes, openingTime.Seconds);


                        // Reads the normal closing time from the first four characters of
                        // Closing's string form as HHmm: 2230 gives 22:30 with 0 seconds. A string
                        // shorter than four characters makes Substring throw.
                        TimeSpan closingTime = new TimeSpan(Convert.ToInt32(selectedServiceType.Configuration.OperationHours.Closing.ToString().Substring(0, 2)),
                                                            Convert.ToInt32(selectedServiceType.Configuration.OperationHours.Closing.ToString().Substring(2, 2)), 0);


                        DateTime normalOrderClosingTime = new DateTime(orderDate.Year, orderDate.Month, orderDate.Day, closingTime.Hours, closingTime.Minutes, closingTime.Seconds);

                        IsPreorder = (currentTime >= preOrderOpeningTime && currentTime <= normalOrderClosingTime) && orderSummary.OrderStatus == 100;

                        // For status 100 the branches are tested in order: before the opening
                        // time, inside the pre-order window, between normal and pre-order closing,
                        // then after pre-order closing. Only the first two set OrderInfo.
                        if (orderSummary.OrderStatus == 100)
                        {
                            IsFromPostBasket = orderSummary.IsPostBasket;
                            ShowOrderInfoDetail = true;
                            if (currentTime < preOrderOpeningTime)
                            {
                                OrderInfo = AppResources.ConsumeOrderInfo;
                                // For a TimeSpan, "hh" is the hours component padded to two
                                // digits, so an opening time of 9:05 prints as 09:05 and 22:30
                                // stays 22:30 rather than becoming a 12-hour value.
                                OrderInfo2 = string.Format(AppResources.ConsumeOrderInfo2, openingTime.ToString("hh") + ":" + openingTime.ToString("mm"), closingTime.ToString("hh") + ":" + closingTime.ToString("mm"));
                            }
                            else if (IsPreorder)
                            {
                                OrderInfo = AppResources.ConsumeOrderInfo;
                                OrderInfo2 = string.Format(AppResources.ConsumeOrderInfo2, openingTime.ToString("hh") + ":" + openingTime.ToString("mm"), closingTime.ToString("hh") + ":" + closingTime.ToString("mm"));
                            }
                            else if (currentTime > normalOrderClosingTime && currentTime <= preOrderClosingTime)
                            {
                                // Only OrderInfo2 is set here, so OrderInfo keeps its earlier
                                // value, which is null on a fresh view model.
                                OrderInfo2 = string.Format(AppResources.AfterPreOrderMessage, closingTime.ToString("hh") + ":" + closingTime.ToString("mm"));

                            }
                            else if (currentTime > preOrderClosingTime)
                            {
                                OrderInfo2 = string.Format(AppResources.AfterAutoCloseMessage);
                            }
                            else
                            {
                                ShowOrderInfoDetail = false;
                            }
                        }

                    }
                    else
                    {
                        // Without a pre-order configuration, status 100 alone marks the order as a
                        // pre-order, and no info texts are set.
                        IsPreorder = orderSummary.OrderStatus == 100;
                    }
                    break;
            }

            // Builds the same location line as the failure path does.
            if (orderSummary.OrderedDateTime.HasValue)
            {
                LocationNameDateTime = string.Format("{0} / {1} / {2} ", orderSummary.PartnerLocation, orderSummary.OrderedDateTime.Value.ToString("yyyy-MM-dd"), orderSummary.OrderedDateTime.Value.ToString("HH:mm"));
            }

            foreach (var product in orderSummary)
            {
                ProductSummaryViewModel p = new ProductSummaryViewModel()
                {
                    Id = product.Id,
                    IsFailed = product.IsFailed,
                    Name = product.Name,
                    Price = product.Price,
                    DiscountedPercent = product.DiscountedPercentage,
                    Quantity = product.Quantity,
                    DiscountedPrice = CalculateDiscountedPrice(product.Price, product.DiscountedPercentage),
                    SelectedParentId = product.SelectedParentId
                };
                foreach (var child in product)
                {
                    p.Add(new ChildSummaryViewModel()
                    {
                        Id = child.Id,
                        IsFailed = child.IsFailed,
                        Name = child.Name,
                        Price = child.Price,
                        DiscountedPercent = child.DiscountedPercentage,
                        Quantity = child.Quantity
                    });
                }
                Products.Add(p);
            }
        }
    }
}
