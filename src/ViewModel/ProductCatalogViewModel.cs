/*
 * Drives a product catalog screen. The constructor keeps the catalog responses for the selected
 * service and builds a category tab for each category that has subcategories. It then activates
 * the first tab and fills DisplayedCatalog with empty, collapsed subcategory headers. Expanding a
 * header through AccordianCommand collapses every group and fills the chosen one with product
 * rows, priced from their time windows and checked against the activated special basket and the
 * shared cart. The add and remove commands change the cart held by DataHelperServices and
 * recompute BasketCount, and two MessagingCenter subscriptions let other views resync cart counts
 * or collapse the open group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using MvvmHelpers;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TELVETO.Services;
using TELVETO.DTO.Response;
using TELVETO.Model;
using TELVETO.Localization;
using System.Globalization;

namespace TELVETO.ViewModel
{
    public class ProductCatalogViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the commands created in the constructor; the public ICommand
        /// properties below only read them.
        /// </summary>
        private ICommand accordianFunction;
        private ICommand addToCart;
        private ICommand removeFromCart;
        private ICommand showCart;
        private ICommand openDealWindow;
        private ICommand categoryNavigated;
        /// <summary>
        /// Subcategory headers of the active category. Collapsed headers are kept empty, and after
        /// an accordion open only the chosen header holds product rows.
        /// </summary>
        private ObservableCollection<Subcategory> _displayedCatalog = new ObservableCollection<Subcategory>();
        /// <summary>
        /// One entry per category that has subcategories. CategoryNavigated and the constructor
        /// leave exactly one entry IsActive.
        /// </summary>
        private ObservableCollection<Category> _catalogNavigator = new ObservableCollection<Category>();
        /// <summary>
        /// True when the active category has no availability window covering the service time, or
        /// when today is in the holiday schedule.
        /// </summary>
        private bool isGroupDisabled;
        private string availabilityMessage;

        /// <summary>
        /// Total quantity across all cart lines, kept as a string for binding.
        /// </summary>
        private string basketCount;

        public ObservableCollection<Model.Product> OfferList { get; set; }
        public string AvailabilityMessage { get => availabilityMessage; set => SetProperty(ref availabilityMessage, value); }
        public bool IsGroupDisabled { get => isGroupDisabled; set => SetProperty(ref isGroupDisabled, value); }
        /// <summary>
        /// The setter assigns the field without raising a change notification, unlike the other
        /// bound properties.
        /// </summary>
        public ObservableCollection<Category> CatalogNavigator { get => _catalogNavigator; set => _catalogNavigator = value; }
        public string BasketCount
        {
            get => basketCount;
            set => SetProperty(ref basketCount, value);
        }

        /// <summary>
        /// Catalog Response
        /// </summary>
        List<ProductCatalogResponse> ResponseDataStore;
        /// <summary>
        /// RebuildSubCategories replaces the whole collection in one assignment, and SetProperty
        /// notifies the view so it rebinds.
        /// </summary>
        public ObservableCollection<Subcategory> DisplayedCatalog
        {
            get { return _displayedCatalog; }
            set { SetProperty(ref _displayedCatalog, value); }
        }

        public ICommand AccordianCommand => accordianFunction;
        public ICommand CatagoryNavigated => categoryNavigated;
        public ICommand ShowCart => showCart;
        public ICommand AddToCart => addToCart;
        public ICommand RemoveFromCart => removeFromCart;
        public ICommand OpenDealWindow => openDealWindow;
        /// <summary>
        /// Selects a tab by its display name; see the handler in the constructor.
        /// </summary>
        public ICommand LoadProductsSubcategoryCommand { get; }
        /// <summary>
        /// The order of steps matters. Tabs are built first, then the subscriptions and commands,
        /// then the first tab is activated. The holiday check runs last so RebuildSubCategories
        /// cannot reset a holiday-disabled state.
        /// </summary>
        public ProductCatalogViewModel()
        {
         
            //Get All Data from the store
            ResponseDataStore = DataHelperServices.Instance.CatalogDataStore.Where(r => r.ServiceType == DataHelperServices.Instance.SelectedService.Id).ToList();

            //Construct the tabs
            foreach (var category in ResponseDataStore.FirstOrDefault().Category)
            {
                // Only categories with at least one subcategory get a tab, and each tab starts
                // with IsGroupDisabled true. Only the first matching response in ResponseDataStore
                // feeds the tabs.
                if (category.SubCategory != null && category.SubCategory.Count() > 0)
                {
                    //Add the catalog
                    var CategoryItem = new Category() {
                        CategoryId = category.CategoryId,
                        CategoryName = category.CategoryName,
                        IsGroupDisabled = true
                    };
                    // Copies each raw availability record into the Availability model that
                    // CheckForAvailability and ConstructAvailabilityMessage read later. ValidFrom
                    // and ValidTo stay strings and are parsed there.
                    foreach (var cd in category.CategoryAvailability)
                    {
                        var availability = new Availability()
                        {
                            AvailabileOn = cd.AO,
                            AvailabilityType = cd.AT,
                            Id = cd.ID,
                            ValidFrom = cd.VF,
                            ValidTo = cd.VT
                        };
                        CategoryItem.Availabilities.Add(availability);
                    }
                    CatalogNavigator.Add(CategoryItem);
                }
            }

            // Sent by ProductCatalog to resync counts after the cart changes elsewhere. For each
            // product in an expanded group, AddedCount becomes the total quantity of cart lines
            // with its PLId. For example, lines of quantity 1 and 2 give 3 and AddedToCart true.
            // Exceptions are swallowed.
            MessagingCenter.Subscribe<ProductCatalog>(this, "RequestingCatalogRefresh", (sender) =>
           {
               try
               {
                   // ToList takes a snapshot, so the loops below read a fixed copy of the cart.
                   var cartDetails = DataHelperServices.Instance.cart.ToList();
                   // Collapsed groups hold no product rows, so only expanded groups need updating.
                   var currentlyDisplayed = DisplayedCatalog.Where(r => r.IsCollapsed == false);
                   foreach (var subCategory in currentlyDisplayed)
                   {
                       foreach (var product in subCategory)
                       {
                           var currentProduct = cartDetails.Where(r => r.ProductLocationId == product.PLId);
                           product.AddedCount = currentProduct != null ? currentProduct.Sum(ct => ct.Quantity) : 0;
                           product.AddedToCart = product.AddedCount > 0;
                       }
                   }
                   
                   BasketCount = GetCartItemsCount().ToString();
               }
               catch { }
           });

            // Sent by SpecialBasketView. Collapses the first expanded group and empties its rows;
            // nothing happens when no group is open.
            MessagingCenter.Subscribe<SpecialBasketView>(this, "RequestingSubCategoryClose", (sender) =>
             {
                 try
                 {
                     var activeCatalog = DisplayedCatalog.Where(r => r.IsCollapsed == false).FirstOrDefault();
                     if(activeCatalog!=null && activeCatalog.IsCollapsed == false)
                     {
                         // The collection is bound to the UI, so clearing it is marshalled to the
                         // main thread.
                         Device.BeginInvokeOnMainThread(() =>
                         {
                             activeCatalog.Clear();
                             activeCatalog.IsCollapsed = true;
                         });                       
                     }
                 }
                 catch { }
             });

            // Opens the deals view as a modal page, without animation.
            openDealWindow = new Command(async () => {
            await App.Current.MainPage.Navigation.PushModalAsync(new SpecialBasketView(),false);//We will use Modal instead
            });
         

            // Toggles one subcategory. An expanded group is emptied and collapsed. A collapsed
            // group causes every group to be emptied and collapsed, and is then filled with
            // product rows built from the active category's raw data. CheckHoliydays runs at the
            // end in both cases.
            accordianFunction = new Command((subCategory) =>
            {
                //Close the Subcategories that is open.
                var cartDetails = DataHelperServices.Instance.cart.ToList();

                // The command parameter must be a Subcategory instance that is held in
                // DisplayedCatalog, so rows added to it show up in the list.
                var selectedSubCategory = subCategory as Subcategory;

                //Perform Accordian Operation here
                var activeExpander = DisplayedCatalog.Where(item => item.SubCategoryId == selectedSubCategory.SubCategoryId).FirstOrDefault();

                // IsCollapsed false means this header is currently open, so the tap closes it.
                if (selectedSubCategory.IsCollapsed == false)
                {
                    //Clear the List and change the state
                    selectedSubCategory.Clear();
                    selectedSubCategory.IsCollapsed = true;
                }
                else
                {
                    //Close the existing Subcategory that is open
                    foreach (var activeSubCategory in DisplayedCatalog)
                    {
                        // Emptying the rows keeps every collapsed group empty, which the resync
                        // handler relies on.
                        activeSubCategory.Clear();
                        activeSubCategory.IsCollapsed = true;
                    }

                    //Open the New Subcategory
                    Category activeCategory = CatalogNavigator.Where(E => E.IsActive == true).FirstOrDefault();

                    //Refresh the Accordian for the new subcategory clcik using Linq statements
                    var subCategories = ResponseDataStore.FirstOrDefault().Category.Where(e => e.CategoryId == activeCategory.CategoryId).FirstOrDefault().SubCategory;

                    // Marking the header as expanded before filling it lets
                    // RequestingCatalogRefresh and RequestingSubCategoryClose find it.
                    var groupHeader = selectedSubCategory;
                    groupHeader.IsCollapsed = false;

                    //Construct the Special Basket Groups
                    List<int> specialBasketItems = new List<int>();

                    // For the two buy-X rule types, the comma-separated XValue lists product
                    // location ids to flag as special sale. For example, XValue "12,40" gives [12,
                    // 40]. Convert.ToInt32 throws on a non-numeric entry.
                    if (DataHelperServices.Instance.ActivatedSpecialBasket != null)
                    {
                        if (string.IsNullOrWhiteSpace(DataHelperServices.Instance.ActivatedSpecialBasket.XValue) == false)
                        {
                            if (DataHelperServices.Instance.ActivatedSpecialBasket.RuleType == (int)SpecialBaksetService.SpecialBasketRulesEngine.BuyXProductGetYProduct || DataHelperServices.Instance.ActivatedSpecialBasket.RuleType == (int)SpecialBaksetService.SpecialBasketRulesEngine.BuySumOfProductsFromZCategoryPromotion)
                            {
                                specialBasketItems = DataHelperServices.Instance.ActivatedSpecialBasket.XValue.Split(',').Select(s => Convert.ToInt32(s)).ToList();
                            }
                        }
                    }

                    // For BuyXProductGetYDiscountOnProduct, only the single YValue id is flagged,
                    // but XValue must still be non-blank for this to run.
                    if(DataHelperServices.Instance.ActivatedSpecialBasket != null)
                    {
                        if (string.IsNullOrWhiteSpace(DataHelperServices.Instance.ActivatedSpecialBasket.XValue) == false)
                        {
                            if (DataHelperServices.Instance.ActivatedSpecialBasket.RuleType == (int)SpecialBaksetService.SpecialBasketRulesEngine.BuyXProductGetYDiscountOnProduct)
                            {
                                specialBasketItems.Add(Convert.ToInt32(DataHelperServices.Instance.ActivatedSpecialBasket.YValue));
                            }
                        }
                    }      

                    // A pickup service counts as closed when the remote time of day is outside
                    // StartOn..EndOn, with both bounds inclusive. For example, 09:00–17:00 at
                    // 18:30 gives closed. Other service types are never marked closed here.
                    var currentTimeofDayForLocation = DataHelperServices.CurrentRemoteTime().TimeOfDay;
                    bool isCurrentLocationClosed = DataHelperServices.Instance.SelectedService.ServiceTypeId == (int)OrderingStoreServices.ServiceType.PickUp ? (DataHelperServices.Instance.SelectedService.StartOn <= currentTimeofDayForLocation) && (DataHelperServices.Instance.SelectedService.EndOn >= currentTimeofDayForLocation) ? false : true : false;
                    // Raw products of the expanded header, found by SubCategoryId among the active
                    // category's subcategories.
                    DTO.Response.Product[] products = subCategories.Where(s => s.SubCategoryId == groupHeader.SubCategoryId).FirstOrDefault().Products;

                    for (int i = 0; i < products.Length; i++)
                    {
                        var item = products[i];
                        decimal price = default(decimal);
                        long? prodAvailId;

                        // A row is unavailable when the location is closed or the item is out of
                        // stock (IStk false). ImageURL stays empty when ImgVer is 0. IsSpecialSale
                        // is set when the row's PLId is in specialBasketItems.
                        var prod = new Model.Product()
                        {
                            PLId = item.PLId,
                            PId = item.PId,
                            PPId = item.PPId,
                            Name = item.Name,
                            BasePrice = item.BP.ToString(),
                            ImageURL = item.ImgVer == 0 ? string.Empty : DataHelperServices.Instance.Host + "/Handlers/ImageHandler.ashx?id=" + item.PId + "&UrlVersion=" + item.ImgVer,
                            Description = item.Desc,
                            AddedToCart = false,
                            AddedCount = 0,
                            IsNotAvailable = !(DataHelperServices.Instance.SelectedLocation.IsLocOpen && item.IStk),
                            IsReadilyAvailable = item.PrepTime,
                            IsSpecialSale = specialBasketItems.Count > 0 && specialBasketItems.Any(a => a == item.PLId),
                            IsServiceClosed = isCurrentLocationClosed,
                            ChildOffers = new MvvmHelpers.ObservableRangeCollection<ChildOfferGroup>()
                        };

                        // This value is always replaced when PA is present, because
                        // GetDiscountedPrice sets the out value to null or to a matching record's
                        // ID.
                        prodAvailId = 0;
                        // A product with no availability records is shown as not available and
                        // never discounted.
                        if (item.PA != null)
                        {
                            prod.IsDiscountedSale = GetDiscountedPrice(item.PA, out price, out prodAvailId, item.BP);
                        }
                        else
                        {
                            prod.IsDiscountedSale = false;
                            prod.IsNotAvailable = true;
                        }

                        // Without a discount, OfferedPrice equals the base price; BuildCartItem
                        // prices cart lines from OfferedPrice.
                        prod.OfferedPrice = prod.IsDiscountedSale ? price.ToString() : item.BP.ToString();
                        prod.PAId = prodAvailId;

                        // Same summing as the refresh handler, so a reopened group shows the
                        // quantities already in the cart.
                        if (cartDetails.Count() > 0)
                        {
                            var currentProduct = cartDetails.Where(c => c.ProductLocationId == item.PLId).ToList();
                            prod.AddedCount = currentProduct != null ? currentProduct.Sum(ct => ct.Quantity) : 0;
                            prod.AddedToCart = prod.AddedCount > 0;
                        }

                        // Each child category in CProds becomes a ChildOfferGroup whose items
                        // point back through ParentId to this row's PLId, with OfferedPrice
                        // starting at the child base price. A non-empty ChildOffers makes
                        // AddProductToCart open AddOnCatalog instead of adding directly.
                        if (item.CProds != null)
                        {

                            foreach (var prodSubCategory in item.CProds)
                            {
                                var childOfferGroup = new ChildOfferGroup()
                                {
                                    CategoryId = prodSubCategory.CCId,
                                    CategoryName = prodSubCategory.CCName
                                };
                                foreach (var childProduct in prodSubCategory.Items)
                                {
                                    var childItem = new ChildProduct()
                                    {
                                        Name = childProduct.CName,
                                        ProductId = childProduct.CPId,
                                        ProductLocationId = childProduct.CPLId,
                                        CPPId = childProduct.CPPId,
                                        Price = childProduct.CBP.ToString(),
                                        OfferedPrice = childProduct.CBP.ToString(),
                                        AddedToCart = false,
                                        ParentId = item.PLId
                                    };

                                    childOfferGroup.Add(childItem);
                                }
                                prod.ChildOffers.Add(childOfferGroup);
                            }
                        }

                        // Adding the row to the header is what makes it appear in the expanded
                        // group.
                        groupHeader.Add(prod);

                    }

                }

                // Re-applies a holiday-disabled state after every toggle.
                CheckHoliydays();

            });

            // These commands point to the private handlers below.
            addToCart = new Command(AddProductToCart);
            removeFromCart = new Command(RemoveProductFromCart);
            showCart = new Command(DisplayCart);
            categoryNavigated = new Command(CategoryNavigated);
            // Does nothing when the name matches no tab.
            LoadProductsSubcategoryCommand = new Command((name) =>
            {
                var category = CatalogNavigator.FirstOrDefault(c => c.CategoryName == name as string);
                if (category != null)
                    CategoryNavigated(category);
            });

            // Opens the first tab; with no tabs, DisplayedCatalog stays empty and no availability
            // check runs.
            if (CatalogNavigator.Count > 0)
            {
                var firstCategory = CatalogNavigator.FirstOrDefault();
                firstCategory.IsActive = true;
                RebuildSubCategories(firstCategory);
            }

            // This has to follow RebuildSubCategories, which sets IsGroupDisabled to false.
            // CheckHoliydays only ever sets the flag to true.
            CheckHoliydays();
            // The async void call is not awaited, so the constructor returns before the deals
            // load.
            CheckOffers();
        }

        //The offers button shows when the location has deals; a deal to notify (NotifyType 1) that is on now opens the in-app notice
        private async void CheckOffers()
        {
            // Errors from loading the deals or from navigation are swallowed.
            try
            {
                var deals = await DataHelperServices.LoadSpecialBaskets();
                // Stored as an application-wide resource so any view can bind to it.
                Application.Current.Resources["HasMyOffers"] = deals.Count > 0;
                if (deals.Any(d => d.NotifyType == 1 && ShoppingHelperServices.GetAvailabilityDiscription(d.Availabilities).IsActive))
                {
                    await App.Current.MainPage.Navigation.PushModalAsync(new Views.InAppNotificationView(), false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Formats the service-time date as yyyyMMdd and checks it against HolidaySchedule. On a
        /// match it disables the group and shows the holiday text. It never clears the flag, and
        /// nothing happens when the schedule is null.
        /// </summary>
        private void CheckHoliydays()
        {
            if (DataHelperServices.Instance.SelectedService.Configuration.HolidaySchedule != null)
            {
                if (DataHelperServices.Instance.SelectedService.Configuration.HolidaySchedule.Contains(GetCurrentTimeForService().ToString("yyyyMMdd")))
                {
                    IsGroupDisabled = true;
                    AvailabilityMessage = AppResources.Text_Holiday;
                }
            }
        }

        /// <summary>
        /// Builds a new collection with one empty, collapsed header per subcategory that has
        /// products. It runs the availability check, which sets IsGroupDisabled, and sets the
        /// banner only when the category is unavailable. It then swaps DisplayedCatalog in one
        /// assignment.
        /// </summary>
        private void RebuildSubCategories(Category categoryitem)
        {
            ObservableCollection<Subcategory> dispalyedCatalog;

          
            // On iOS only, the outgoing groups are emptied and collapsed before the collection is
            // replaced.
            if (Device.RuntimePlatform == Device.iOS)
            {
                foreach (var activeSubCategory in DisplayedCatalog)
                {
                    activeSubCategory.Clear();
                    activeSubCategory.IsCollapsed = true;
                }
            }

            // Starts enabled; CheckForAvailability below sets the final value.
            IsGroupDisabled = false;
            dispalyedCatalog = new ObservableCollection<Subcategory>();


            // Lookup errors are swallowed, leaving an empty header list.
            try
            {
                var selectedCategoryItem = ResponseDataStore.FirstOrDefault().Category.Where(r => r.CategoryId == categoryitem.CategoryId).FirstOrDefault();

                foreach (var item in selectedCategoryItem.SubCategory)
                {
                    if (item != null && item.Products != null)
                    {
                        Subcategory subgrouping = new Subcategory
                        {
                            SubCategoryId = item.SubCategoryId,
                            SubCategoryName = item.SubCategoryName,
                            IsCollapsed = true,
                        };

                        dispalyedCatalog.Add(subgrouping);
                    }
                }
            }
            catch (Exception)
            {

            }

            // An available category keeps whatever AvailabilityMessage was set before.
            if (CheckForAvailability(categoryitem) == false)
            {
                AvailabilityMessage = ConstructAvailabilityMessage(categoryitem);
            }

            DisplayedCatalog = dispalyedCatalog;

         
        }

        /// <summary>
        /// Returns true when any window covers the service time, and sets IsGroupDisabled to the
        /// opposite. Daily windows compare time of day only, with both ends inclusive: for
        /// 11:00–15:00, the times 11:00, 12:30 and 15:00 pass and 15:01 fails. A window whose start
        /// is later than its end matches only at its exact bounds. An empty list returns false.
        /// </summary>
        private bool CheckForAvailability(Category group)
        {
            bool timeBasedAvail = false;
            var currentTime = GetCurrentTimeForService();

            foreach (var availability in group.Availabilities)
            {
                // ParseExact needs exactly yyyy-MM-ddTHH:mm:ss and throws otherwise; only the time
                // of day is used below.
                var validfrom = DateTime.ParseExact(availability?.ValidFrom, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                var validthru = DateTime.ParseExact(availability?.ValidTo, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                bool checkDay = false;
                int compareValidFrom = TimeSpan.Compare(currentTime.TimeOfDay, validfrom.TimeOfDay);
                int compareValidThru = TimeSpan.Compare(currentTime.TimeOfDay, validthru.TimeOfDay);
                switch (availability?.AvailabilityType)
                {
                    case (int)DiscountServices.DiscountSchedule.Daily:
                        //Daily
                        if ((compareValidFrom == 1 && compareValidThru == -1) || compareValidFrom == 0 || compareValidThru == 0)
                        {
                            timeBasedAvail = true;
                            // timeBasedAvail is never reset, so a single matching window is
                            // enough.
                            continue;
                        }
                        break;

                    case (int)DiscountServices.DiscountSchedule.Weekly:  //Weekly
                        // The lowercase day name, such as "monday", is compared with the trimmed,
                        // lowercased entries of AvailabileOn.
                        var today = currentTime.DayOfWeek.ToString().ToLowerInvariant();
                        if (availability.AvailabileOn.Split(',').Select(s => s.Trim().ToLowerInvariant()).ToArray().Contains(today))
                        {
                            checkDay = true;
                        }

                        // The day check gates only the strict in-between case; an exact hit on
                        // either bound counts on any day.
                        if ((compareValidFrom == 1 && compareValidThru == -1 && checkDay == true) || compareValidFrom == 0 || compareValidThru == 0)
                        {
                            timeBasedAvail = true;
                        }
                        break;
                }
            }

            IsGroupDisabled = timeBasedAvail == false;
            return timeBasedAvail;
        }

        /// <summary>
        /// Pickup, DT and any other type use the location's current remote time. Waiter and normal
        /// service use the chosen DeliveryTime, so availability is judged at the time of delivery.
        /// </summary>
        private static DateTime GetCurrentTimeForService()
        {
            DateTime currentRemoteTime;

            switch (DataHelperServices.Instance.SelectedService.ServiceTypeId)
            {
                case (int)OrderingStoreServices.ServiceType.PickUp:
                case (int)OrderingStoreServices.ServiceType.DT:
                    currentRemoteTime = DataHelperServices.CurrentRemoteTime();
                    break;

                case (int)OrderingStoreServices.ServiceType.WaiterService:
                case (int)OrderingStoreServices.ServiceType.NormalService:
                    currentRemoteTime = DataHelperServices.Instance.SelectedService.DeliveryTime;
                    break;

                default:
                    currentRemoteTime = DataHelperServices.CurrentRemoteTime();
                    break;
            }

            return currentRemoteTime;
        }

        /// <summary>
        /// Walks the windows in order. Each daily window overwrites the text with its hours and
        /// marks the banner as set, and a weekly window writes only while no banner is set. The
        /// returned text is empty when no daily or weekly window is found.
        /// </summary>
        private string ConstructAvailabilityMessage(Category group)
        {
            string bannerText = "";
            bool bannerExist = false;
            var currentTime = GetCurrentTimeForService();
            foreach (var availability in group.Availabilities)
            {
                switch (availability?.AvailabilityType)
                {
                    case (int)DiscountServices.DiscountSchedule.Daily:
                        //Daily
                        var validfrom = DateTime.ParseExact(availability.ValidFrom, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        var validthru = DateTime.ParseExact(availability.ValidTo, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                        bannerText = String.Format(AppResources.Text_productcatalog_categorybanner, validfrom.ToString("HH:mm"), validthru.ToString("HH:mm"));
                        bannerExist = true;
                        break;

                    case (int)DiscountServices.DiscountSchedule.Weekly: //Weekly
                        var availableon = availability.AvailabileOn.Split(',');

                        availableon = availableon.Select(s => s.Trim().ToLowerInvariant()).ToArray();
                        var validfrom2 = DateTime.ParseExact(availability.ValidFrom, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        var validthru2 = DateTime.ParseExact(availability.ValidTo, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                        if (bannerExist == false)
                        {
                            // This provisional text is always replaced below, because Split yields
                            // at least one entry and so one of the branches fires. Substring(0, 3)
                            // needs day names of at least three characters.
                            bannerText = String.Format(AppResources.Text_productcatalog_categorybanner_weekly, availableon?.First().ToUpperInvariant().Substring(0, 3), availableon?.Last().ToUpperInvariant().Substring(0, 3), validfrom2.ToString("HH:mm"), validthru2.ToString("HH:mm"));
                            var today = currentTime.DayOfWeek.ToString().ToLowerInvariant();
                            // Today's day takes priority. For example, on a Wednesday with
                            // "monday, friday" and 10:00–14:00, the multi-day branch gives MON and
                            // FRI with those hours.
                            if (availableon.Contains(today) && bannerExist == false)
                            {
                                bannerText = String.Format(AppResources.Text_productcatalog_categorybanner_today, validfrom2.ToString("HH:mm"), validthru2.ToString("HH:mm"));
                                bannerExist = true;
                            }
                            else if (availableon.Length == 1)
                            {
                                bannerText = String.Format("AVAILABLE {0} {1}-{2}", availableon?.First().ToUpperInvariant().Substring(0, 3), validfrom2.ToString("HH:mm"), validthru2.ToString("HH:mm"));
                                bannerExist = true;
                            }
                            else if (availableon.Length > 1)
                            {
                                bannerText = String.Format(AppResources.Text_productcatalog_categorybanner_weekly, availableon?.First().ToUpperInvariant().Substring(0, 3), availableon?.Last().ToUpperInvariant().Substring(0, 3), validfrom2.ToString("HH:mm"), validthru2.ToString("HH:mm"));
                                bannerExist = true;
                            }
                        }
                        break;
                }
            }
            return bannerText;
        }

        /// <summary>
        /// Sums Quantity over every cart line, so three lines of quantities 1, 1 and 2 give 4.
        /// </summary>
        private int GetCartItemsCount()
        {
            int count = 0;
            foreach (var item in DataHelperServices.Instance.cart)
            {
                count += item.Quantity;
            }
            return count;
        }

        /// <summary>
        /// Builds one cart line of quantity 1 at the row's OfferedPrice, with OriginalPrice equal
        /// to Price. The line's IsReadilyAvailable is the inverse of the row's flag. When a special
        /// basket is active, the result of CalculateSpecialPrice replaces the line.
        /// </summary>
        private CartItem BuildCartItem(Model.Product product)
        {
            double price;
            if(product.IsDiscountedSale == true)
            {
                price = Convert.ToDouble(product.OfferedPrice);
            }
            else
            {
                price = Convert.ToDouble(product.OfferedPrice);
            }

            var item = new CartItem()
            {
                ProductLocationId = product.PLId,
                ProductId = product.PId,
                Name = product.Name,
                IsReadilyAvailable = !product.IsReadilyAvailable,
                Quantity = 1,
                PAId = product.PAId,
                PPId = product.PPId,
                Price =  price,
                OriginalPrice = price
            };


            if (DataHelperServices.Instance.ActivatedSpecialBasket != null)
            {
                item = ShoppingHelperServices.CalculateSpecialPrice(item, DataHelperServices.Instance.ActivatedSpecialBasket);
            }
             
            return item;
        }
        /// <summary>
        /// Evaluates every window at the service time, recomputed for each record, and reports the
        /// matching window's AP and ID. A daily match overwrites earlier matches, while a weekly
        /// window applies only while nothing has matched. With no match, the price is 0 and the ID
        /// is null.
        /// </summary>
        private bool GetDiscountedPrice(List<ProductAvailability> productAvailabilities, out decimal sellingPrice, out long? prodAvailability, decimal baseprice)
        {
            sellingPrice = default(decimal);
            prodAvailability = default(long?);
            bool hasDiscount = false;

            var currentTime = default(DateTime);
            foreach (var availability in productAvailabilities)
            {
                switch (DataHelperServices.Instance.SelectedService.ServiceTypeId)
                {
                    case (int)OrderingStoreServices.ServiceType.PickUp:
                    case (int)OrderingStoreServices.ServiceType.DT:
                        // Same clock choice as GetCurrentTimeForService.
                        currentTime = DataHelperServices.CurrentRemoteTime();
                        break;
                    case (int)OrderingStoreServices.ServiceType.WaiterService:
                    case (int)OrderingStoreServices.ServiceType.NormalService:
                        currentTime = DataHelperServices.Instance.SelectedService.DeliveryTime;
                        break;
                    default:
                        currentTime = DataHelperServices.CurrentRemoteTime();
                        break;
                }

                switch (availability.AT)
                {
                    case (int)DiscountServices.DiscountSchedule.Daily:
                        {
                            var validfrom = DateTime.ParseExact(availability.VF, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                            var validthru = DateTime.ParseExact(availability.VT, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                            int compareValidFrom = TimeSpan.Compare(currentTime.TimeOfDay, validfrom.TimeOfDay);
                            int compareValidThru = TimeSpan.Compare(currentTime.TimeOfDay, validthru.TimeOfDay);
                            if ((compareValidFrom == 1 && compareValidThru == -1) || compareValidFrom == 0 || compareValidThru == 0)
                            {
                                sellingPrice = availability.AP;
                                prodAvailability = availability.ID;
                                hasDiscount = true;
                            }
                            break;
                        }
                    case (int)DiscountServices.DiscountSchedule.Weekly:
                        {
                            var availableon = availability.AO.Split(',').Select(s => s.Trim().ToLowerInvariant()).ToArray();
                            var validfrom = DateTime.ParseExact(availability.VF, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                            var validthru = DateTime.ParseExact(availability.VT, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                            var today = currentTime.DayOfWeek.ToString().ToLowerInvariant();
                            // The hasDiscount check lets an earlier match win over this weekly
                            // window.
                            if (availableon.Contains(today) && hasDiscount == false)
                            {
                                int compareValidFrom = TimeSpan.Compare(currentTime.TimeOfDay, validfrom.TimeOfDay);
                                int compareValidThru = TimeSpan.Compare(currentTime.TimeOfDay, validthru.TimeOfDay);
                                if ((compareValidFrom == 1 && compareValidThru == -1) || compareValidFrom == 0 || compareValidThru == 0)
                                {
                                    sellingPrice = availability.AP;
                                    prodAvailability = availability.ID;
                                    hasDiscount = true;
                                }
                            }
                            break;
                        }
                    default:
                        break;
                }

                
            }

            // A price equal to the base is not shown as discounted, but its ID is still returned.
            // For example, AP 5.00 with a base of 5.00 returns false along with that ID.
            if(sellingPrice == baseprice)
            {
                hasDiscount = false;
            }

            return hasDiscount;
        }

        /// <summary>
        /// Products with child offers open AddOnCatalog instead of changing the cart here. The
        /// first add creates a line. Later adds append a new line for a special-sale product or
        /// under the discount-on-product rule, so each goes through BuildCartItem's special
        /// pricing; otherwise they raise the quantity of the first line with the same PLId.
        /// </summary>
        private async void AddProductToCart(object product)
        {
            var selectedProduct = product as Model.Product;

            if (selectedProduct.ChildOffers != null && selectedProduct.ChildOffers.Count > 0)
            {
                await App.Current.MainPage.Navigation.PushModalAsync(new AddOnCatalog(selectedProduct));
            }
            else if (selectedProduct.AddedToCart == true)
            {
                selectedProduct.AddedCount += 1;
                if (selectedProduct.IsSpecialSale == true)
                {
                    DataHelperServices.Instance.cart.Add(BuildCartItem(selectedProduct));
                }
                else
                {
                    if (DataHelperServices.Instance.ActivatedSpecialBasket?.RuleType == (int)SpecialBaksetService.SpecialBasketRulesEngine.BuyXProductGetYDiscountOnProduct)
                    {
                        DataHelperServices.Instance.cart.Add(BuildCartItem(selectedProduct));
                    }
                    else
                    {
                        // AddedToCart being true implies that a line with this PLId exists; First
                        // throws if it does not.
                        var currentItem = DataHelperServices.Instance.cart.Where(c => c.ProductLocationId == selectedProduct.PLId).First();
                        currentItem.Quantity += 1;
                    }
                }
            }
            else
            {
                selectedProduct.AddedToCart = true;
                selectedProduct.AddedCount = 1;
                DataHelperServices.Instance.cart.Add(BuildCartItem(selectedProduct));
            }
            // Signals the view to animate the cart icon before the count is refreshed.
            MessagingCenter.Send(this, "AnimateCart");
            BasketCount = GetCartItemsCount().ToString();

        }

        /// <summary>
        /// IsBusy blocks re-entry. Removes the last cart line with the product's PLId and subtracts
        /// that line's whole quantity. For example, AddedCount 3 with a last line of quantity 2
        /// leaves 1. When the count reaches 0, the row is no longer AddedToCart.
        /// </summary>
        private void RemoveProductFromCart(object product)
        {
            if (IsNotBusy)
            {
                IsBusy = true;

                if ((product as Model.Product).AddedToCart == true && (product as Model.Product).AddedCount > 0)
                {
                    var modifyingProduct = product as Model.Product;
                    if (modifyingProduct.AddedCount > 0)
                    {
                        var itemToRemove = DataHelperServices.Instance.cart.Where(r => r.ProductLocationId == modifyingProduct.PLId).LastOrDefault();
                        modifyingProduct.AddedCount = modifyingProduct.AddedCount - itemToRemove.Quantity;

                        if (modifyingProduct.AddedCount == 0)
                        {
                            modifyingProduct.AddedToCart = false;
                        }

                        itemToRemove.Clear();
                        DataHelperServices.Instance.cart.Remove(itemToRemove);
                        // Runs after the line leaves the cart, passing the cleared line and the
                        // active special basket.
                        ShoppingHelperServices.ValidateSpecialBasket(itemToRemove, DataHelperServices.Instance.ActivatedSpecialBasket);
                    }
                }
                BasketCount = GetCartItemsCount().ToString();
                IsBusy = false;
            }
        }

        /// <summary>
        /// IsBusy keeps a double tap from pushing two basket pages while the push is awaited.
        /// </summary>
        private async void DisplayCart()
        {
            if (IsNotBusy)
            {
                IsBusy = true;
                await App.Current.MainPage.Navigation.PushModalAsync(new BasketPage());
                IsBusy = false;
            }
        }

        /// <summary>
        /// Deactivates every tab and activates the chosen one, which must be a Category. Rebuilding
        /// on the main thread replaces the headers and re-runs the availability check.
        /// </summary>
        private void CategoryNavigated(object categoryItem)
        {
            foreach (var data in CatalogNavigator)
            {
                data.IsActive = false;
            }

            var categoryItemSelected = (categoryItem as Category);
            categoryItemSelected.IsActive = true;

            Device.BeginInvokeOnMainThread(() => {
                RebuildSubCategories(categoryItemSelected);
            });
        }
    }
}
