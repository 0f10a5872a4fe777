using Acr.UserDialogs;
using TELVETO.Localization;
using TELVETO.Models;
using TELVETO.Resources;
using TELVETO.Services;
using TELVETO.Views;
using System.Collections.ObjectModel;
using System;
using Xamarin.Forms;
using TELVETO.Helpers;

namespace TELVETO.ViewModel
{
    public class OrderHistoryViewModel : BaseViewModel
    {
        public ObservableCollection<UserOrders> OrderList { get; set; }
        public OrderHistoryViewModel()
        {
            OrderList = new ObservableCollection<UserOrders>();
            RefreshOrderList();
        }

        public async void RefreshOrderList()
        {
            IsBusy = true;
            var DP = DataProvider.Current;
            var LI = LoginInformation.Current;
            
            await DP.LoadOrderListAsync();
            var tempOrderList = new ObservableCollection<UserOrders>();
            var dateNow = DateTime.Now;
            foreach (var item in DP.OrderList)
            {
                var item_year = item.OrderDateTime.Year;
                var item_month = item.OrderDateTime.Month;

                if (AppResources.CurrentLanguage == "es") // inner MXN
                {
                    var culture = new System.Globalization.CultureInfo("es-MX");
                    item.PriceString = item.Price.Value.ToString("C", culture);
                }
                else // EN USA
                {
                    var culture = new System.Globalization.CultureInfo("en-US");
                    item.PriceString = item.Price.Value.ToString("C", culture);
                }

                if (item.PaidBy == "wallet")
                {
                    item.OrderIcon = "icon_wallet.png";
                }
                else if (item.PaidBy == "card")
                {
                    item.OrderIcon = "DebitCard.png";
                }
                else // cash o other
                {
                    item.OrderIcon = "CashPayment.png";
                    item.PriceString = null;
                }

                if (AppResources.CurrentLanguage == "es") // inner MXN
                {
                    var culture = new System.Globalization.CultureInfo("es-MX");
                    item.LocationNameDateTime = item.LocationName + " | " + item.OrderDateTime.ToString("g", culture);
                }
                else // EN USA
                {
                    var culture = new System.Globalization.CultureInfo("en-US");
                    item.LocationNameDateTime = item.LocationName + " | " + item.OrderDateTime.ToString("g", culture);
                }

                item.FirstProduct = item.ProductDetails[0].ProductName;
                if(item.ProductDetails.Count > 1)
                {
                    item.FirstProduct += ", " + item.ProductDetails[1].ProductName;
                    item.FirstProduct += Texts.Text_product_etc;
                }
                

                if (dateNow.Date == item.OrderDateTime.Date)
                {
                    tempOrderList.Add(item);
                    continue;
                }
                if (item_month == dateNow.Month)
                {
                    tempOrderList.Add(item);
                    continue;
                }
                if (item_year == dateNow.Year)
                {
                    tempOrderList.Add(item);
                    continue;
                }
            }

            OrderList = tempOrderList;
            OnPropertyChanged("OrderList");
            IsBusy = false;
        }
    }
}
