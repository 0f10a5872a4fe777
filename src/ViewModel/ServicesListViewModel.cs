/*
 * Drives the service selection screen for the chosen location, plus a two-step zip code and
 * address pane for delivery. The constructor lists the location's services with open ones first
 * and loads the zip entry settings from the shared DataHelperServices instance. SelectService
 * resets the cart and basket for an open service and derives its hours and preparation time. It
 * then navigates on, or for NormalService opens the zip pane. NavigateToDeliveryDate checks the
 * zip code and reveals a prefilled address part; a second press validates and stores the address
 * before opening the delivery date page.
 */
using MvvmHelpers;
using Newtonsoft.Json;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    public class ServicesListViewModel: BaseViewModel
    {
        ObservableCollection<Service> servicesAvailable = new ObservableCollection<Service>();
        private ICommand selectService;
        private ICommand navigateBack;
        private ICommand navigateToServiceDeliveryDate;
        private ICommand closeZipCodePane;
        private ICommand addNewAddress;
        private bool displayZipCodePane;
        private bool isValidLocation;
        private bool displayShipmentAdderessPane;
        private bool validShipmentAddress;
        /// <summary>
        /// This address is replaced as a whole on reset, on a cache load and on return from
        /// AddAddressView. Code must therefore go through DeliveryAddress rather than hold on to
        /// one instance.
        /// </summary>
        private AddressModel addressModel = new AddressModel();
        private string destinationCode;
        private string deliveryNote;
        private string zipCodePattern;
        private Keyboard zipCodeKeyboard;
        private int zipCodeSize;

        public string DestinationCode
        {
            get { return destinationCode; }
            set { this.SetProperty(ref destinationCode, value); }
        }

        public string DeliveryNote
        {
            get { return deliveryNote; }
            set { this.SetProperty(ref deliveryNote, value); }
        }

        public ObservableCollection<Service> ServicesAvailable
        {
            get { return servicesAvailable; }
            set { this.SetProperty(ref servicesAvailable, value); }
        }

        public ICommand SelectService
        {
            get
            {
                return selectService;
            }
        }

        public ICommand NavigateBack
        {
            get
            {
                return navigateBack;
            }
        }

        public ICommand NavigateToDeliveryDate
        {
            get
            {
                return navigateToServiceDeliveryDate;
            }
        }

        public ICommand CloseZipCodePane
        {
            get
            {
                return closeZipCodePane;
            }
        }

        public ICommand AddNewAddress
        {
            get
            {
                return addNewAddress;
            }
        }

        public bool DisplayZipCodePane
        {
            get { return displayZipCodePane; }
            set { this.SetProperty(ref displayZipCodePane, value); }
        }

        public bool DisplayShipmentAddress
        {
            get { return displayShipmentAdderessPane; }
            set { this.SetProperty(ref displayShipmentAdderessPane, value); }
        }

        public bool ValidShipmentAddress
        {
            get { return validShipmentAddress; }
            set { this.SetProperty(ref validShipmentAddress, value); }
        }

        public bool IsValidLocation
        {
            get { return isValidLocation; }
            set { this.SetProperty(ref isValidLocation, value); }
        }

        public AddressModel DeliveryAddress
        {
            get { return addressModel; }
            set { this.SetProperty(ref addressModel, value); }
        }

        public string ZipCodePattern
        {
            get { return zipCodePattern; }
            set { this.SetProperty(ref zipCodePattern, value); }
        }

        public int ZipCodeSize
        {
            get { return zipCodeSize; }
            set { this.SetProperty(ref zipCodeSize, value); }
        }

        public Keyboard ZipCodeKeyboard
        {
            get { return zipCodeKeyboard; }
            set { this.SetProperty(ref zipCodeKeyboard, value); }
        }

        public ServicesListViewModel()
        {
            // Both pane parts start hidden, and no address counts as valid until
            // NavigateToDeliveryDate checks one.
            DisplayZipCodePane = false;
            DisplayShipmentAddress = false;
            ValidShipmentAddress = false;
            // These values are written to the backing fields, so no change notification is raised
            // for the pattern, size or keyboard.
            zipCodePattern = DataHelperServices.Instance.ZipCodePattern;
            zipCodeSize = DataHelperServices.Instance.ZipCodeSize;
            var keyboardTypeConverter = new KeyboardTypeConverter();
            // A blank setting falls back to the text keyboard. Any other value is converted by
            // name with the Xamarin.Forms KeyboardTypeConverter, for example "Numeric" gives the
            // numeric keyboard.
            zipCodeKeyboard = string.IsNullOrWhiteSpace(DataHelperServices.Instance.ZipCodeKeyboard) ?
                                Keyboard.Text : (Keyboard)keyboardTypeConverter.ConvertFromInvariantString(DataHelperServices.Instance.ZipCodeKeyboard);

            deliveryNote = string.Empty;

            // OrderByDescending on IsOpen puts open services first. Because the sort is stable,
            // the location's own order is kept within the open group and within the closed group.
            foreach (var serv in DataHelperServices.Instance.SelectedLocation.Services.OrderByDescending(s => s.IsOpen))
            {
                ServicesAvailable.Add(serv);
            }

            selectService = new Command(async (service) =>
            {
                // The busy flag blocks a second selection, and also NavigateBack, while this one
                // is still running.
                if (IsNotBusy)
                {
                    IsBusy = true;
                    var s = service as Service;

                    // A closed service is ignored; only the busy flag is toggled.
                    if (s.IsOpen)
                    {
                        DataHelperServices.Instance.SelectedService = s;

                        // Each cart item gets its own Clear call before the list is emptied. The
                        // basket count, special basket, tip and order note are then reset, so
                        // nothing carries over from a previously selected service.
                        foreach (CartItem cartItem in DataHelperServices.Instance.cart)
                        {
                            cartItem.Clear();
                        }
                        if (DataHelperServices.Instance.cart.Count > 0)
                        {
                            DataHelperServices.Instance.cart.Clear();
                        }
                        DataHelperServices.Instance.Basket.BasketCount = 0;
                        DataHelperServices.Instance.ActivatedSpecialBasket = null;
                        DataHelperServices.Instance.Basket.TipPercentage = s.Configuration.DefaultTIP;
                        // MinValue tells the delivery date and time view models that no time has
                        // been chosen, so they compute their own default.
                        DataHelperServices.Instance.SelectedService.DeliveryTime = DateTime.MinValue;
                        DataHelperServices.Instance.OrderNote = string.Empty;

                        // Opening and closing are read as HHmm text, where the first two
                        // characters are hours and the next two are minutes, so "0930" becomes
                        // 09:30. The text needs at least four characters, or Substring throws.
                        var startTime = new TimeSpan(Convert.ToInt32(s.Configuration.OperationHours.Opening.ToString().Substring(0, 2)), Convert.ToInt32(s.Configuration.OperationHours.Opening.ToString().Substring(2, 2)), 0);
                        var endTime = new TimeSpan(Convert.ToInt32(s.Configuration.OperationHours.Closing.ToString().Substring(0, 2)), Convert.ToInt32(s.Configuration.OperationHours.Closing.ToString().Substring(2, 2)), 0);

                        s.StartOn = startTime;
                        s.EndOn = endTime;
                        s.PreparationTime = s.Configuration.OperationHours.PreparationTime;
                        try
                        {
                            //update next page
                            switch (s.ServiceTypeId)
                            {
                                // PickUp goes straight to the catalog, with no time or address
                                // step.
                                case (int)OrderingStoreServices.ServiceType.PickUp:
                                    await Application.Current.MainPage.Navigation.PushAsync(new ProductCatalog());
                                    break;
                                // WaiterService first picks a time and a day on its own screen.
                                case (int)OrderingStoreServices.ServiceType.WaiterService:
                                    await Application.Current.MainPage.Navigation.PushAsync(new ServiceDeliveryTime());
                                    break;
                                // NormalService stays on this page. It sets the basket's service
                                // charge and opens the zip pane with a blank address and the
                                // address part hidden, so the flow continues in
                                // NavigateToDeliveryDate.
                                case (int)OrderingStoreServices.ServiceType.NormalService:
                                    DataHelperServices.Instance.Basket.ServiceCharge = s.Configuration.ServiceCharge;
                                    DisplayZipCodePane = true;
                                    ValidShipmentAddress = false;
                                    // IsValidLocation is set to true before any code has been
                                    // checked; NavigateToDeliveryDate recomputes it on each press.
                                    IsValidLocation = true;
                                    DeliveryAddress = new AddressModel
                                    {
                                        Name = string.Empty,
                                        DoorCode = string.Empty,
                                        FloorNo = string.Empty,
                                        StreetName = string.Empty,
                                        HomePhone = string.Empty,
                                        ZIPCode = string.Empty
                                    };
                                    DisplayShipmentAddress = false;
                                    break;
                                // DT also goes straight to the catalog. Service types not listed
                                // in this switch do nothing.
                                case (int)OrderingStoreServices.ServiceType.DT:
                                    await Application.Current.MainPage.Navigation.PushAsync(new ProductCatalog());
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The flag is reset only after the awaited navigation, so the guard stays up
                    // for the whole push.
                    IsBusy = false;
                }
            });

            navigateBack = new Command(async () =>
            {
                // The back command is ignored while a selection is still in progress.
                if(IsNotBusy)
                    await Application.Current.MainPage.Navigation.PopModalAsync();
            });

            closeZipCodePane = new Command(() =>
            {
                // Returns the pane to its first step, with both parts hidden, a blank address and
                // the code cleared. The next press of NavigateToDeliveryDate therefore starts
                // again with the zone check.
                DisplayZipCodePane = false;
                DisplayShipmentAddress = false;
                ValidShipmentAddress = false;
                DeliveryAddress = new AddressModel
                {
                    Name = string.Empty,
                    DoorCode = string.Empty,
                    FloorNo = string.Empty,
                    StreetName = string.Empty,
                    HomePhone = string.Empty,
                    ZIPCode = string.Empty
                };
                DestinationCode = string.Empty;
            });

            // another delivery address, entered on AddAddressView
            addNewAddress = new Command(async () =>
            {
                // The current address is captured so the Disappearing handler can tell whether
                // AddAddressView stored a different address on the shared instance.
                var addressBefore = DataHelperServices.Instance.DeliveryAddress;
                // The typed code is stored on the selected service before the modal page opens.
                DataHelperServices.Instance.SelectedService.SelectedZIPCode = DestinationCode;
                var addAddressView = new AddAddressView();
                addAddressView.Disappearing += (sender, e) =>
                {
                    // The check uses the address type's equality operator. When the address
                    // differs, the phone typed in this pane is copied onto the new address, which
                    // then replaces the local one.
                    if (DataHelperServices.Instance.DeliveryAddress != addressBefore)
                    {
                        DataHelperServices.Instance.DeliveryAddress.HomePhone = DeliveryAddress.HomePhone;
                        DeliveryAddress = DataHelperServices.Instance.DeliveryAddress;
                    }
                };
                // The handler is attached before the push, so it runs when the modal page closes.
                await Application.Current.MainPage.Navigation.PushModalAsync(addAddressView);
            });

            navigateToServiceDeliveryDate = new Command(async () =>
            {
                // The zone check is recomputed on every press from the service's availability zone
                // and the code currently entered.
                IsValidLocation = DataHelperServices.Instance.SelectedService.Configuration.AvailabilityZone.Contains(DestinationCode);
                // Second step: with the address part shown, the name, street and phone must all be
                // non-blank. Otherwise an alert is shown and the command stops without saving.
                if (DisplayShipmentAddress)
                {
                    if (string.IsNullOrWhiteSpace(DeliveryAddress.Name) || string.IsNullOrWhiteSpace(DeliveryAddress.StreetName) || string.IsNullOrWhiteSpace(DeliveryAddress.HomePhone))
                    {
                        ValidShipmentAddress = false;
                        await Application.Current.MainPage.DisplayAlert(string.Empty, AppResources.Text_address_invalidaddress, AppResources.Text_address_messageok);
                        return;
                    }
                    else
                    {
                        ValidShipmentAddress = true;
                    }
                }

                // show cached delivery address to enter floor and door code
                if (!ValidShipmentAddress)
                {
                    // First step: the code is inside the zone, so the address part is revealed and
                    // prefilled, then the command stops so the user can add floor and door code.
                    // The next press passes the field check above, skips this block and reaches
                    // the save below. A code outside the zone skips this block and also fails the
                    // final check, so nothing more happens.
                    if (IsValidLocation)
                    {
                        DisplayShipmentAddress = true;

                        var cachedAddress = StorageHelperServices.GetLocallyCached(App.AppDataCaching);
                        // A known mobile number becomes the phone on the current address. The
                        // explicit notification is needed because only a property inside
                        // DeliveryAddress changes, not DeliveryAddress itself.
                        if(DataHelperServices.Instance.MobileNumber != string.Empty)
                        {
                            DeliveryAddress.HomePhone = DataHelperServices.Instance.MobileNumber;
                            OnPropertyChanged(nameof(DeliveryAddress));
                        }
                        
                        // The cached address is used only when its zip code equals the entered
                        // code. It replaces the whole address object, so its phone overrides the
                        // mobile number set just above.
                        if (cachedAddress != string.Empty && cachedAddress != null)
                        {
                            var delivery = JsonConvert.DeserializeObject<AddressModel>(cachedAddress);
                            if (delivery.ZIPCode == DestinationCode)
                            {
                                DeliveryAddress = new AddressModel
                                {
                                    Name = delivery.Name,
                                    DoorCode = delivery.DoorCode,
                                    FloorNo = delivery.FloorNo,
                                    StreetName = delivery.StreetName,
                                    HomePhone = delivery.HomePhone,
                                    ZIPCode = delivery.ZIPCode,
                                    Id = delivery.Id
                                };
                            }
                        }                        
                        return;
                    }
                }

                // All three conditions must hold: the code is in the zone, the code is not blank,
                // and the address has passed validation.
                if ((IsValidLocation && !string.IsNullOrWhiteSpace(DestinationCode) && ValidShipmentAddress))
                {
                    DataHelperServices.Instance.SelectedService.SelectedZIPCode = DestinationCode;
                    // Fields are copied one by one onto the shared address object. The label is
                    // fixed to "Default Address", and the zip code comes from the entered code
                    // rather than from the address form.
                    DataHelperServices.Instance.DeliveryAddress.Name = DeliveryAddress.Name;
                    DataHelperServices.Instance.DeliveryAddress.AddressLabel = "Default Address";
                    DataHelperServices.Instance.DeliveryAddress.FloorNo = DeliveryAddress.FloorNo;
                    DataHelperServices.Instance.DeliveryAddress.DoorCode = DeliveryAddress.DoorCode;
                    DataHelperServices.Instance.DeliveryAddress.HomePhone = DeliveryAddress.HomePhone;
                    DataHelperServices.Instance.DeliveryAddress.ZIPCode = DestinationCode;
                    DataHelperServices.Instance.DeliveryAddress.StreetName = DeliveryAddress.StreetName;
                    DataHelperServices.Instance.DeliveryNote = DeliveryNote;
                    // The address is cached under the same key that the first step reads, so a
                    // later visit with the same zip code is prefilled from it.
                    StorageHelperServices.SetLocallyCached(DataHelperServices.Instance.DeliveryAddress, App.AppDataCaching, true);
                    await Application.Current.MainPage.Navigation.PushAsync(new ServiceDeliveryDate());
                }
            });
        }
    }
}
