using System.Windows.Input;
using MvvmHelpers;
using Newtonsoft.Json;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    /// <summary>
    /// Add address view model.
    /// </summary>
    public class AddAddressViewModel : BaseViewModel
    {
        /// <summary>
        /// The new address.
        /// </summary>
        private bool newAddress;
        
        /// <summary>
        /// The address model.
        /// </summary>
        private AddressModel addressModel = new AddressModel();

        /// <summary>
        /// The complete order.
        /// </summary>
        private ICommand completeOrder;

        /// <summary>
        /// The clear filled address.
        /// </summary>
        private ICommand clearFilledAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddAddressViewModel"/> class.
        /// </summary>
        public AddAddressViewModel()
        {
            // DataHelperServices.Instance.SelectedService must be set before construction, or this
            // throws.
            this.DeliveryAddress.ZIPCode = DataHelperServices.Instance.SelectedService.SelectedZIPCode;
            // This stays true unless a cached address with the same ZIP code is loaded below.
            this.DifferentAddress = true;
            // The AppDataCaching file holds one AddressModel as JSON.
            if (DependencyService.Get<ISaveAndLoad>().FileExist(DataHelperServices.Instance.AppDataCaching))
            {
                var address = DependencyService.Get<ISaveAndLoad>().LoadText(DataHelperServices.Instance.AppDataCaching);
                if (address != null)
                {
                    // JsonConvert writes the text "null" for a null payload. Deserializing it
                    // would give null and fail on ZIPCode.
                    if (address != "null")
                    {
                        var addRetreivesAddress = JsonConvert.DeserializeObject<AddressModel>(address);
                        // A cached address for another ZIP code is ignored, so the selected ZIP
                        // code stays.
                        if (addRetreivesAddress.ZIPCode == this.DeliveryAddress.ZIPCode)
                        {
                            this.DeliveryAddress.Name = addRetreivesAddress.Name;
                            this.DeliveryAddress.DoorCode = addRetreivesAddress.DoorCode;
                            this.DeliveryAddress.FloorNo = addRetreivesAddress.FloorNo;
                            this.DeliveryAddress.StreetName = addRetreivesAddress.StreetName;
                            this.DeliveryAddress.HomePhone = addRetreivesAddress.HomePhone;
                            this.DeliveryAddress.ZIPCode = addRetreivesAddress.ZIPCode;
                            this.DeliveryAddress.Id = addRetreivesAddress.Id;
                            this.DifferentAddress = false;
                        }
                    }
                }
            }

            this.clearFilledAddress = new Command(
                () =>
                {
                    // A new instance rather than cleared fields, so SetProperty sees a change and
                    // notifies bindings.
                    this.DeliveryAddress =
                        new AddressModel { ZIPCode = DataHelperServices.Instance.SelectedService.SelectedZIPCode, StreetName = string.Empty, FloorNo = "", DoorCode = "", Id = null, Name = string.Empty };
                    this.DifferentAddress = true;
                });

            this.completeOrder = new Command(
                async () =>
                {
                    // Only Name and StreetName are required. Door code, floor and phone may stay
                    // empty.
                    if (string.IsNullOrEmpty(this.DeliveryAddress.Name) 
                        || string.IsNullOrEmpty(this.DeliveryAddress.StreetName))
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            string.Empty,
                            AppResources.Text_address_invalidaddress,
                            AppResources.Text_address_messageok);
                    }
                    else
                    {
                        // The address is handed to shared state before the modal closes. Nothing
                        // is written to the cache here.
                        DataHelperServices.Instance.DeliveryAddress = this.DeliveryAddress;
                        await Application.Current.MainPage.Navigation.PopModalAsync(true);
                    }
                });
        }

        /// <summary>
        /// Gets or sets the delivery address.
        /// </summary>
        /// <value>The delivery address.</value>
        public AddressModel DeliveryAddress
        {
            get => this.addressModel;
            set => this.SetProperty(ref this.addressModel, value);
        }

        /// <summary>
        /// Gets the selected service (the command parameter of CompleteOrder).
        /// </summary>
        /// <value>The selected service.</value>
        public Service SelectedService => DataHelperServices.Instance.SelectedService;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:TELVETO.ViewModel.AddAddressViewModel"/> different address.
        /// </summary>
        /// <value><c>true</c> if different address; otherwise, <c>false</c>.</value>
        public bool DifferentAddress
        {
            get => this.newAddress;
            set => this.SetProperty(ref this.newAddress, value);
        }

        /// <summary>
        /// Gets the clear filled address.
        /// </summary>
        /// <value>The clear filled address.</value>
        public ICommand ClearFilledAddress
        {
            get => this.clearFilledAddress;
        }

        /// <summary>
        /// Gets the complete order.
        /// </summary>
        /// <value>The complete order.</value>
        public ICommand CompleteOrder
        {
            get => this.completeOrder;
        }
    }
}
