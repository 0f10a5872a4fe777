/*
 * Loads the user's order summaries in the background and converts each into a display model, with
 * its top-level products and their child items nested beneath. Each model is appended to the bound
 * list on the main thread. After loading, if the shared data service holds a previous order, the
 * matching summary opens in a modal summary page, and the stored previous order is then cleared
 * and saved locally. A command opens any chosen summary in the same page, guarded by the busy
 * flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using TELVETO.DTO.Response;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    public class OrderHistoryViewModel : BaseViewModel
    {
        public OrderHistoryViewModel()
        {
            // Loading runs on a thread-pool task that is not awaited, so the constructor returns
            // before OrderList is filled.
            Task.Run(LoadOrderSummaries);
            orderDetails = new Command(GetOrderDetails);
        }

        ObservableCollection<OrderSummaryModel> orderList = new ObservableCollection<OrderSummaryModel>();
        public ObservableCollection<OrderSummaryModel> OrderList
        {
            get => orderList;
            set => SetProperty(ref orderList, value);
        }

        readonly ICommand orderDetails;
        public ICommand OrderDetails => orderDetails;

        private async Task LoadOrderSummaries()
        {
            // IsBusy covers only the fetch and is cleared before the conversion loop runs.
            IsBusy = true;
            var loadOrderList = await DataHelperServices.LoadOrderSummary();
            IsBusy = false;
            foreach (OrderSummary ord in loadOrderList)
            {
                OrderSummaryModel orderSummary = new OrderSummaryModel();
                orderSummary.DominoOrderNr = ord.DominoOrderNr;
                orderSummary.OrderValue = ord.OrderValue;
                orderSummary.TipValue = ord.TipValue;
                orderSummary.TotalValue = ord.TotalValue;
                orderSummary.OrderId = ord.OrderId;
                orderSummary.OrderType = ord.OrderType;
                orderSummary.PartnerLocation = ord.PartnerLocation;
                orderSummary.OrderStatus = ord.OrderStatus;
                orderSummary.PaymentStatus = ord.PaymentStatus;
                orderSummary.DeliveryDateTime = ord.DeliveryTime;
                orderSummary.ServiceCharge = ord.ServiceCharge.ToString();
                // An order counts as completed when the payment status is 2 or the order status is
                // 100, 101, 103, 104 or 105; for example, order status 102 with payment status 1
                // gives false.
                orderSummary.OrderCompleted = (ord.PaymentStatus == 2 || ord.OrderStatus == 103
                                            || ord.OrderStatus == 101 || ord.OrderStatus == 105
                                            || ord.OrderStatus == 104 || ord.OrderStatus == 100);
                orderSummary.FailedProductsMessage = ord.FailedProductsMessage;
                orderSummary.PartnerLocationId = ord.PartnerLocationId;
                orderSummary.ServiceTypeId = ord.ServiceTypeId;
                orderSummary.DeviceOrderId = ord.DeviceOrderId;

                // Table number and ordering time are optional; when the ordering time is absent,
                // LocationNameDateTime stays unset.
                if (ord.TableNr != null)
                {
                    orderSummary.TableNr = ord.TableNr.ToString();
                }
                if (ord.OrderedDateTime != null)
                {
                    orderSummary.OrderedDateTime = ord.OrderedDateTime.Value;
                    // Joins the location, the date as year-month-day and the 24-hour time with " /
                    // ", leaving a trailing space.
                    orderSummary.LocationNameDateTime = $"{ord.PartnerLocation} / {ord.OrderedDateTime.Value.ToString("yyyy-MM-dd")} / {ord.OrderedDateTime.Value.ToString("HH:mm")} ";
                }
                // Main products are those without a SelectedParentId. With three main products,
                // the first one's name is followed by MoreProductName formatted with 2; with one,
                // only the name is shown.
                var firstProductName = ord.Products.Where(w => (w.SelectedParentId == null)).FirstOrDefault().Name;
                var productCount = ord.Products.Where(w => (w.SelectedParentId == null)).Count();
                orderSummary.FirstProduct = (productCount <= 1) ? firstProductName : firstProductName + String.Format(AppResources.MoreProductName, productCount - 1);
                var orderedMainProducts = ord.Products.Where(p => (p.SelectedParentId == null));
                foreach (var orderedItem in orderedMainProducts)
                {
                    var newOrderedItem = new ProductSummaryModel
                    {
                        Id = orderedItem.Id,
                        Name = orderedItem.Name,
                        Quantity = orderedItem.Quantity,
                        Price = orderedItem.Price,
                        DiscountedPercentage = orderedItem.DiscountedPercentage,
                        IsFailed = orderedItem.IsFailed,
                        SelectedParentId = orderedItem.SelectedParentId,
                    };
                    // A child belongs to the main product whose Id equals its SelectedParentId.
                    var orderedChildProducts = ord.Products.Where(w => (w.SelectedParentId == newOrderedItem.Id)).Select(c => new ChildSummaryModel
                    {
                        Id = c.Id,
                        IsFailed = c.IsFailed,
                        Name = c.Name,
                        SelectedParentId = c.SelectedParentId,
                        Price = c.Price,
                        DiscountedPercentage = c.DiscountedPercentage,
                        Quantity = c.Quantity,
                    }).ToList();
                    foreach (var child in orderedChildProducts)
                    {
                        newOrderedItem.Add(child);
                    }

                    orderSummary.Add(newOrderedItem);
                }
                
                // This method runs on the background task, so each addition is posted to the main
                // thread; the previous-order lookup below is posted after them.
                Device.BeginInvokeOnMainThread(() => OrderList.Add(orderSummary));
            }

            if (DataHelperServices.Instance.PreviousOrder != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Matches on DeviceOrderId; when no loaded summary matches, nothing opens and
                    // the stored previous order is kept.
                    var prevOrderSummaryItem = OrderList.Where(w => w.DeviceOrderId == DataHelperServices.Instance.PreviousOrder.DeviceOrderId).FirstOrDefault();
                    if (prevOrderSummaryItem == null)
                        return;
                    prevOrderSummaryItem.IsMyOrder = true;
                    await Application.Current.MainPage.Navigation.PushModalAsync(new OrderSummaryPage(prevOrderSummaryItem));
                    // Cleared only after the modal push completes, then copied into the user data,
                    // which is written to local storage under the app user file name.
                    DataHelperServices.Instance.PreviousOrder = null;
                    App.AppUserData.PreviousOrder = DataHelperServices.Instance.PreviousOrder;
                    StorageHelperServices.SetLocallyCached(App.AppUserData, DataHelperServices.Instance.AppUserFileName, true);
                });
            }
        }

        async void GetOrderDetails(object item)
        {
            // Ignores requests while the fetch or another detail push is in progress.
            if (IsNotBusy)
            {
                DataHelperServices.Instance.IsPreOrderUpdated = false;
                IsBusy = true;
                // The command parameter is expected to be an OrderSummaryModel, marked as the
                // user's own order as on the previous-order path.
                OrderSummaryModel itemModel = item as OrderSummaryModel;
                itemModel.IsMyOrder = true;
                await Application.Current.MainPage.Navigation.PushModalAsync(new OrderSummaryPage(itemModel));
                IsBusy = false;
            }
        }
    }
}
