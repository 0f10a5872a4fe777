/*
 * Starts the Xamarin.Forms app: it sets the UI culture from the platform locale, copies
 * configuration from the application resources into the shared DataHelperServices singleton,
 * restores a locally cached user record into that singleton, and shows the location list inside a
 * styled navigation page. A connectivity handler keeps the "IsInternetDisconnected" resource
 * current and sends an "InternetConnectivity" message. OnSleep records a timestamp that OnResume
 * checks against a two-minute window to reset navigation. OnResume also sends a payment message
 * when a hand-over source is set.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace TELVETO
{
    public partial class App : Application
    {
        /// <summary>
        /// Starts as an empty model and is replaced in the constructor when cached user data
        /// exists.
        /// </summary>
        public static AppDataModel AppUserData { get; set; } = new AppDataModel();
        public static string AppUserFileName = "AppUserData.json";
        public static string AppDataCaching = "AppDataCaching.json";
        public static System.Collections.Generic.List<long> offerAppliedPL = new System.Collections.Generic.List<long>();

        public App()
        {
            InitializeComponent();
            // The culture is set before the first page is built below, so localized strings read
            // while building that page use it.
            CultureInfo ci = DependencyService.Get<ILocale>().GetCurrentCultureInfo();
            L10n.SetLocale(ci);
            AppResources.Culture = ci;
            // These reads follow InitializeComponent, which loads the resource dictionary. Each
            // cast throws if a key is missing or holds another type.
            DataHelperServices.Instance.PartnerId = (int)App.Current.Resources["PartnerId"];
            DataHelperServices.Instance.Host = (string)App.Current.Resources["HOST"];
            DataHelperServices.Instance.API_Key = (string)App.Current.Resources["API_Key"];
            DataHelperServices.Instance.Auth_Key = (string)App.Current.Resources["Auth_Key"];
            DataHelperServices.Instance.PaymentGatewayHost = (string)App.Current.Resources["Klarna_HOST"];
            DataHelperServices.Instance.PaymentGatewayAPI_Key = (string)App.Current.Resources["Klarna_API_KEY"];
            // Fire-and-forget: the constructor goes on without waiting for the lookup, and its
            // exceptions stay in the unobserved task.
            Task.Run(async () => { await DataHelperServices.GetMyIpAddress(); });
            string appUserJson = StorageHelperServices.GetLocallyCached(AppUserFileName);
            // Only non-empty cached text is deserialized. Otherwise AppUserData stays empty and
            // the singleton keeps its defaults.
            if (appUserJson != string.Empty && appUserJson.Length > 0)
            {
                AppUserData = JsonConvert.DeserializeObject<AppDataModel>(appUserJson);
                DataHelperServices.Instance.DeviceUUID = AppUserData.DeviceSerial;
                DataHelperServices.Instance.UserId = AppUserData.UserId;
                DataHelperServices.Instance.PaymentGatewayIdentity = AppUserData.KlarnaToken;
                DataHelperServices.Instance.MobileNumber = AppUserData.Phone;
                DataHelperServices.Instance.PreviousOrder = AppUserData.PreviousOrder;
                DataHelperServices.Instance.DeviceToken = AppUserData.PushToken;
            }
            Connectivity.ConnectivityChanged += (sender, e) =>
            {
                // Other access states leave the resource unchanged, but the message below is still
                // sent, with false.
                if (e.NetworkAccess == NetworkAccess.None)
                {
                    Application.Current.Resources["IsInternetDisconnected"] = true;
                }
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    Application.Current.Resources["IsInternetDisconnected"] = false;
                }
                MessagingCenter.Send<Application, bool>(Application.Current, "InternetConnectivity", e.NetworkAccess == NetworkAccess.Internet);
            };
            var navPage = new NavigationPage(new LocationList())
            {
                BarBackgroundColor = (Color)Application.Current.Resources["NavigationBarBackGroundColor"],
                BarTextColor = (Color)Application.Current.Resources["NavigationBarTextColor"]
            };
            // This is an iOS-specific setting and has no effect on other platforms.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.SetHideNavigationBarSeparator(
            navPage.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            MainPage = navPage;
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it or observe a failure.
        /// Navigation is posted to the main thread because the await may resume on another thread.
        /// </summary>
        public static async void Open_order(string order_id)
        {
            OrderSummaryModel orderSummary = await DataHelperServices.LoadOrderDetailSummary(order_id);

            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.Navigation.PushModalAsync(new OrderSummaryPage(orderSummary));
            });
        }

        protected override void OnStart()
        {
            // AppCenter analytics and crash reporting start only when PartnerId equals 4.
            if (DataHelperServices.Instance.PartnerId == 4)
            {
                AppCenter.Start("android={android-app-secret};" +
                    "ios={ios-app-secret};",
                    typeof(Analytics), typeof(Crashes));
            }
        }

        protected override void OnSleep()
        {
            // OnResume reads this timestamp to decide whether navigation is reset.
            DataHelperServices.Instance.backgroundIntiated = System.DateTime.Now;
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // For example, if the app sleeps at 10:00 and resumes at 10:03, 10:02 is earlier than
            // now, so navigation resets. Resuming at 10:01 keeps it.
            if (DateTime.Compare(DataHelperServices.Instance.backgroundIntiated.AddMinutes(2), DateTime.Now) < 0)
            {
                // These calls are not awaited. Only the topmost modal page is dismissed, without
                // animation.
                this.MainPage.Navigation.PopToRootAsync();
                if (this.MainPage.Navigation.ModalStack.Count > 0)
                {
                    this.MainPage.Navigation.PopModalAsync(false);
                }
            }
            // The message is sent on every resume while the hand-over source is non-empty and
            // lacks "softlaunch".
            if (DataHelperServices.Instance.AppHandOverFrom != string.Empty && !DataHelperServices.Instance.AppHandOverFrom.Contains("softlaunch"))
            {
                MessagingCenter.Send<App>(
                                         this,
                                         "PaymentSuccessfullyCompleted"
                                         );
            }
            // The flag is recomputed from current access on resume, so it is true for anything but
            // full Internet access even if no change event fired.
            Application.Current.Resources["IsInternetDisconnected"] = !(Connectivity.NetworkAccess == NetworkAccess.Internet);
        }

    }
}
