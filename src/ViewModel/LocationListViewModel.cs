/*
 * Runs the start page that lists locations. The list loads in the background when the view model
 * is built and loads again whenever an "InternetConnectivity" message reports a restored
 * connection. Choosing a location stores it as the shared selected location, loads its catalog and
 * pushes the services list; the menu command opens the main menu. IsBusy blocks a second selection
 * while one is in progress.
 */
using System;
using System.Collections.ObjectModel;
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
    /// View model of the location list (start page).
    /// </summary>
    public class LocationListViewModel : BaseViewModel
    {
        #region Private Properties

        private ObservableCollection<LocationModel> locationList = new ObservableCollection<LocationModel>();
        private ICommand selectLocation;
        private ICommand menuSelection;

        #endregion Private Properties

        #region Public Properties

        public ObservableCollection<LocationModel> LocationList
        {
            get { return locationList; }
            set { SetProperty(ref locationList, value); }
        }

        public ICommand SelectLocation { get => selectLocation; }

        public ICommand MenuSelection { get => menuSelection; }

        #endregion Public Properties

        #region Constructor/Destructor

        public LocationListViewModel()
        {
            selectLocation = new Command(async (location) =>
            {
                // A tap while a selection or load is in progress is ignored.
                if (IsNotBusy)
                {
                    IsBusy = true;
                    try
                    {
                        //Load the catalog of the chosen location and continue to its services
                        DataHelperServices.Instance.SelectedLocation = location as LocationModel;
                        // The catalog load uses the selected location stored on the shared
                        // instance, so that assignment must come first; a non-LocationModel
                        // parameter is stored as null.
                        await DataHelperServices.LoadCatalogData();
                        // The services list is pushed only after the catalog has loaded, so a
                        // failed load keeps the user on this page.
                        await Application.Current.MainPage.Navigation.PushAsync(new ServicesList());
                    }
                    catch (Exception)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.NoInternetTitle, AppResources.NoInternetMsg, "OK");
                    }
                    // Reset on both the success path and the failure path.
                    IsBusy = false;
                }
            });

            menuSelection = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new MainMenuView());
            });

            //Reload the locations when the connection is back
            MessagingCenter.Subscribe<Application, bool>(this, "InternetConnectivity", async (sender, isConnected) =>
            {
                // A lost connection is ignored; only a restored connection triggers a reload.
                if (isConnected)
                {
                    await LoadLocations();
                }
            });

            // Started on the thread pool without awaiting, so the list fills in after the page has
            // appeared.
            Task.Run(LoadLocations);
        }

        #endregion Constructor/Destructor

        #region Private Methods

        private async Task LoadLocations()
        {
            IsBusy = true;
            try
            {
                // Replaces the whole collection; on failure the old list stays.
                LocationList = await DataHelperServices.LoadLocationList();
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
                // Marshalled to the main thread, since this can run on the thread pool.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.NoInternetTitle, AppResources.NoInternetMsg, "OK");
                });
            }
        }

        #endregion Private Methods
    }
}
