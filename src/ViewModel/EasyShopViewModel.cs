/*
 * Shows outlets and lets the user jump straight to one of an outlet's services. The outlet list
 * loads in the background when the view model is built. Picking a service makes sure the location
 * list has the outlet's location, makes that location the shared selected location, and loads its
 * catalog. It then pushes the services list and runs that page's own SelectService with the
 * matching service, so the flow goes on as if the user had picked it there. IsBusy keeps a second
 * tap from starting a parallel run.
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
    /// View model of EasyShop: outlet and service on one screen.
    /// </summary>
    public class EasyShopViewModel : BaseViewModel
    {
        #region Private Properties

        private ObservableCollection<EasyShopModel> outletListCached = new ObservableCollection<EasyShopModel>();
        private EasyShopModel selectedOutlet;
        private ICommand selectService;

        #endregion Private Properties

        #region Public Properties

        public ObservableCollection<EasyShopModel> OutletListCached
        {
            get { return outletListCached; }
            set { SetProperty(ref outletListCached, value); }
        }

        public EasyShopModel SelectedOutlet
        {
            get { return selectedOutlet; }
            set { SetProperty(ref selectedOutlet, value); }
        }

        public ICommand SelectService { get => selectService; }

        #endregion Public Properties

        #region Constructor/Destructor

        public EasyShopViewModel()
        {
            selectService = new Command(async (service) =>
            {
                // A tap while a load or navigation is running is ignored rather than queued.
                if (IsNotBusy)
                {
                    IsBusy = true;
                    var s = service as EasyShopModel.Service;
                    // Clear every service of the outlet before marking the chosen one, so only one
                    // shows selected. Marking happens before the try, so it stays set even if the
                    // load below fails.
                    foreach (var outletService in SelectedOutlet.Services)
                    {
                        outletService.IsSelected = false;
                    }
                    s.IsSelected = true;
                    try
                    {
                        //The outlet is a location: load it and its catalog, then go on as the services list does
                        if (!DataHelperServices.Instance.LocationList.Any(l => l.Id == SelectedOutlet.LocationId))
                        {
                            // The location list is reloaded only when the outlet's location is
                            // missing; if it is still missing afterwards, First below throws and
                            // the catch shows the alert.
                            await DataHelperServices.LoadLocationList();
                        }
                        // The catalog load reads the shared selected location, so it has to be set
                        // first.
                        DataHelperServices.Instance.SelectedLocation = DataHelperServices.Instance.LocationList.First(l => l.Id == SelectedOutlet.LocationId);
                        await DataHelperServices.LoadCatalogData();
                        var servicesList = new ServicesList();
                        // The page is pushed first; its view model then receives the location's
                        // service whose Id equals the outlet service's ServiceId, and First throws
                        // into the catch if none matches.
                        await Application.Current.MainPage.Navigation.PushAsync(servicesList);
                        ((ServicesListViewModel)servicesList.BindingContext).SelectService.Execute(
                            DataHelperServices.Instance.SelectedLocation.Services.First(l => l.Id == s.ServiceId));
                    }
                    catch (Exception)
                    {
                        // Any exception in the steps above, not only a network failure, ends here
                        // with the no-internet alert.
                        await Application.Current.MainPage.DisplayAlert(AppResources.NoInternetTitle, AppResources.NoInternetMsg, "OK");
                    }
                    IsBusy = false;
                }
            });

            // Started on the thread pool without awaiting, so the constructor returns before the
            // outlets arrive.
            Task.Run(LoadOutlets);
        }

        #endregion Constructor/Destructor

        #region Private Methods

        private async Task LoadOutlets()
        {
            IsBusy = true;
            try
            {
                // Replacing the whole collection raises a single property change; on failure the
                // previous list stays in place.
                OutletListCached = new ObservableCollection<EasyShopModel>(await DataHelperServices.LoadEasyShopOutlets());
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
                // The alert is marshalled to the main thread because this method runs on the
                // thread pool via Task.Run.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.NoInternetTitle, AppResources.NoInternetMsg, "OK");
                });
            }
        }

        #endregion Private Methods
    }
}
