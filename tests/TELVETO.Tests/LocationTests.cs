/*
 * Checks app start and the location list against the in-process server. One test writes a cached
 * user file before start and reads the host, partner id, user and phone that DataHelperServices
 * loaded. Another opens a location's services, and a third forces a failing call through a bad API
 * key and a network change.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Forms;
using Xunit;

namespace TELVETO.Tests
{
    /// <summary>The app starts and the user chooses a location.</summary>
    public class LocationTests : AppTest
    {
        [Fact]
        public void StartReadsResourcesAndCachedUserAndShowsLocations()
        {
            // The cached user file is written before StartApp so the app reads it at start.
            File.WriteAllText(Path.Combine(DataDir, App.AppUserFileName),
                JsonConvert.SerializeObject(new AppDataModel { UserId = "u-cached", Phone = "0701234567", DeviceSerial = "device-1" }));

            StartApp();

            Assert.Equal("http://127.0.0.1:5080", DataHelperServices.Instance.Host);
            // The partner id comes from the app's resources.
            Assert.Equal((int)Application.Current.Resources["PartnerId"], DataHelperServices.Instance.PartnerId);
            Assert.Equal("u-cached", DataHelperServices.Instance.UserId);
            Assert.Equal("0701234567", DataHelperServices.Instance.MobileNumber);
            Assert.IsType<LocationList>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public void ChoosingALocationOpensItsServicesAndTheClosedOneIsDisabled()
        {
            StartApp();
            // The closed location is listed but disabled.
            Assert.Contains("(button, disabled) Fredos Pizza Hamnen", Screen.Text);

            Screen.Tap("Fredos Pizza Centrum");

            Assert.True(Screen.WaitFor("Take away"), Screen.Text);
            Assert.Equal("Fredos Pizza Centrum", DataHelperServices.Instance.SelectedLocation.Name);
            // Choosing a location also loads its catalogue data.
            Assert.NotEmpty(DataHelperServices.Instance.CatalogDataStore);
            Assert.IsType<ServicesList>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        [Fact]
        public void FailingLocationCallShowsTheNoInternetAlert()
        {
            StartApp();
            // A wrong API key makes the next location call fail.
            DataHelperServices.Instance.API_Key = "wrong";

            // Switching the network off and back on is the change after which the no-internet
            // alert is awaited.
            Screen.Do("network none");
            Screen.Do("network internet");

            Assert.True(Screen.WaitFor(Localization.AppResources.NoInternetMsg), Screen.Text);
        }
    }
}
