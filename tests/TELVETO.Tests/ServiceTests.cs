/*
 * Walks the service choice made after a location is picked: eat in, lunch pre-order, take away
 * with a pickup time, and home delivery through zip code, address and date, each ending when the
 * product catalogue opens. OpenServices fixes the shared clock at noon today, so the refused-time
 * cases measure preparation and opening hours from 12:00. Tests check the service, time and
 * address kept in DataHelperServices.Instance, the cache files and the screen text. Tests that
 * change the server's seeded services undo the change in a finally block, so the change does not
 * outlive the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using TelvetoApi;
using Xamarin.Forms;
using Xunit;

namespace TELVETO.Tests
{
    /// <summary>Service, pickup time, delivery zip code, address and date, EasyShop.</summary>
    public class ServiceTests : AppTest
    {
        static readonly DateTime Noon = DateTime.Today.AddHours(12);
        /// <summary>
        /// Dates are given in the text form that the date picker is driven with.
        /// </summary>
        static string Day(int offset) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd");
        /// <summary>
        /// Texts are looked up in the app's resources in its current culture, so the checks follow
        /// whatever language the app shows.
        /// </summary>
        static string T(string key) => AppResources.ResourceManager.GetString(key, AppResources.Culture);
        static Page Current => ((NavigationPage)Application.Current.MainPage).CurrentPage;
        /// <summary>
        /// Finds a seeded service by id across all locations. The tests use 11 for eat in, 12 for
        /// take away and 13 for home delivery.
        /// </summary>
        static TelvetoApi.Service ServerService(int id) => TelvetoServer.Store.Seed.Locations.SelectMany(l => l.Services).First(s => s.Id == id);

        void OpenServices()
        {
            // The clock is set before the app starts, so every time check in the flow sees 12:00
            // today.
            Clock.Now = Noon;
            StartApp();
            Screen.Tap("Fredos Pizza Centrum");
            Assert.True(Screen.WaitFor("Home delivery"), Screen.Text);
        }

        /// <summary>
        /// The catalogue opens after an asynchronous load, so the test polls the current page for
        /// up to ten seconds.
        /// </summary>
        void WaitForCatalogue() => Assert.True(SpinWait.SpinUntil(() => Current is ProductCatalog, 10000), Screen.Text);

        // delivery up to the date page: zip code, then the address typed on the pane
        void EnterDeliveryAddress(string zip = "41102")
        {
            Screen.Tap("Home delivery");
            Screen.Type("zip code", zip);
            // A zip code in the service's zones opens the address pane. The default 41102 is
            // accepted.
            Screen.Tap("Next");
            Screen.Type("Mobile number", "0701234567");
            Screen.Type("Name", "Anna Svensson");
            Screen.Type("Address", "Kungsgatan 3");
            Screen.Type("Note", "Ring twice");
            Screen.Tap("Next");
            // The date page's header shows that the address was accepted.
            Assert.True(Screen.WaitFor(T("Text_servicedate_header")), Screen.Text);
        }

        // picks the day (0 today, 1 tomorrow) and time on the take-away or delivery page and taps Next
        void ChooseTime(string service, int day, string time)
        {
            if (service == "Take away")
            {
                Screen.Tap("Take away");
                // Take away offers only Today and Tomorrow buttons, while delivery has a date
                // picker.
                Screen.Tap(day == 0 ? "Today" : "Tomorrow");
            }
            else
            {
                EnterDeliveryAddress();
                Screen.Pick("date", Day(day));
            }
            Screen.Pick("time", time);
            Screen.Tap("Next");
        }

        [Theory]
        [InlineData("Eat in", 1)]
        [InlineData("Lunch pre-order", 5)]
        public void EatInAndPreOrderOpenTheCatalogue(string service, int type)
        {
            OpenServices();
            Screen.Tap(service);

            WaitForCatalogue();
            Assert.Equal(type, DataHelperServices.Instance.SelectedService.ServiceTypeId);
            // These services ask for no time, so the delivery time stays at its default.
            Assert.Equal(DateTime.MinValue, DataHelperServices.Instance.SelectedService.DeliveryTime);
        }

        [Fact]
        public void TakeAwayTimeOpensTheCatalogue()
        {
            OpenServices();
            Screen.Tap("Take away");
            Assert.True(Screen.WaitFor(T("Text_servicetime_screendescription")), Screen.Text);
            // The take-away page shows the service's opening hours.
            Assert.Contains("Open 10:00 - 22:00", Screen.Text);

            Screen.Pick("time", "18:30");
            Screen.Tap("Next");

            WaitForCatalogue();
            // The picked 18:30 lands on today's date, which the clock fixed at noon.
            Assert.Equal(Noon.Date.AddHours(18.5), DataHelperServices.Instance.SelectedService.DeliveryTime);
        }

        [Fact]
        public void DeliveryZipAddressAndDateOpenTheCatalogue()
        {
            OpenServices();
            EnterDeliveryAddress();
            Screen.Pick("date", Day(1));
            Screen.Pick("time", "18:00");
            Screen.Tap("Next");

            WaitForCatalogue();
            var data = DataHelperServices.Instance;
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(18), data.SelectedService.DeliveryTime);
            Assert.Equal("41102", data.SelectedService.SelectedZIPCode);
            Assert.Equal(("Anna Svensson", "Kungsgatan 3", "0701234567", "41102"),
                (data.DeliveryAddress.Name, data.DeliveryAddress.StreetName, data.DeliveryAddress.HomePhone, data.DeliveryAddress.ZIPCode));
            Assert.Equal("Ring twice", data.DeliveryNote);
            // After a zip code in the delivery zones, the basket carries a service charge of 49.
            Assert.Equal((decimal?)49, data.Basket.ServiceCharge);
        }

        [Fact]
        public void AddressIsPrefilledFromCacheAndPhoneAndAddAddressViewReplacesIt()
        {
            // The user cache holds only a phone number, while the address cache holds an address
            // with zip code 41103.
            File.WriteAllText(Path.Combine(DataDir, App.AppUserFileName), JsonConvert.SerializeObject(new AppDataModel { Phone = "0709998877" }));
            File.WriteAllText(Path.Combine(DataDir, App.AppDataCaching), JsonConvert.SerializeObject(
                new AddressModel { Name = "Erik Berg", StreetName = "Vasagatan 12", FloorNo = "3", ZIPCode = "41103", HomePhone = "0705551234" }));
            OpenServices();
            Screen.Tap("Home delivery");
            Screen.Type("zip code", "41101");
            Screen.Tap("Next");
            Assert.Contains("(entry \"Mobile number\") 0709998877", Screen.Text);
            // Zip code 41101 differs from the cached address's, so the pane fills only the phone
            // from the user cache and leaves Name empty.
            Assert.Contains("(entry \"Name\")\n", Screen.Text);

            Screen.Tap("CloseModalContrast.png");
            Screen.Tap("Home delivery");
            Screen.Type("zip code", "41103");
            Screen.Tap("Next");
            // With zip code 41103 the cached address is used, including its own phone number
            // instead of the user's.
            Assert.Contains("(entry \"Name\") Erik Berg", Screen.Text);
            Assert.Contains("(entry \"Mobile number\") 0705551234", Screen.Text);

            // The first tap shows the current address in disabled entries. The second tap lets the
            // entries at positions 2 and 3 take the new name and street.
            Screen.Tap(T("Text_address_newadderssbutton"));
            Assert.True(Screen.WaitFor("(entry \"Name\", disabled) Erik Berg"), Screen.Text);
            Screen.Tap(T("Text_address_newadderssbutton"));
            Screen.Type(2, "Ingrid Ek");
            Screen.Type(3, "Ringvagen 7");
            Screen.Tap(T("Text_address_nextscreen"));

            Assert.True(Screen.WaitFor("(entry \"Name\") Ingrid Ek"), Screen.Text);
            // The new address replaces the selected one but keeps the zip code from the zip step.
            Assert.Equal(("Ingrid Ek", "Ringvagen 7", "41103"), (DataHelperServices.Instance.DeliveryAddress.Name,
                DataHelperServices.Instance.DeliveryAddress.StreetName, DataHelperServices.Instance.DeliveryAddress.ZIPCode));
            Screen.Tap("Next");
            Assert.True(Screen.WaitFor(T("Text_servicedate_header")), Screen.Text);
            // Going on from the pane writes the new address into the address cache.
            Assert.Contains("Ingrid Ek", File.ReadAllText(Path.Combine(DataDir, App.AppDataCaching)));
        }

        [Fact]
        public void EasyShopOutletServiceGoesOnAsServicesList()
        {
            // nothing in the app opens EasyShop: the test puts it on the app's navigation
            StartApp();
            // Pages must be pushed on the UI thread.
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushAsync(new EasyShop()));
            // The location picker lists every location.
            Assert.True(Screen.WaitFor("{Fredos Pizza Centrum | Fredos Pizza Hamnen}"), Screen.Text);

            Screen.Pick(T("Text_locationlist_header"), "Fredos Pizza Centrum");
            Screen.Tap("Take away");

            Assert.True(Screen.WaitFor(T("Text_servicetime_screendescription")), Screen.Text);
            // Location 1 and its take-away service 12 are selected, as when picked from the
            // location list.
            Assert.Equal((1L, 12), (DataHelperServices.Instance.SelectedLocation.Id, DataHelperServices.Instance.SelectedService.Id));
        }

        [Fact]
        public void ClosedServicesAreListedLastAndDisabled()
        {
            // Eat in, service 11, is closed on the server for this test only.
            ServerService(11).IsOpen = false;
            try
            {
                OpenServices();
                // The closed service moves below the open ones and its button is disabled.
                Assert.Contains("[2] (button) Take away\n[3] (button) Home delivery\n[4] (button) Lunch pre-order\n[5] (button, disabled) Eat in", Screen.Text);
            }
            finally
            {
                ServerService(11).IsOpen = true;
            }
        }

        [Theory]
        [InlineData("41104", true)]
        [InlineData("411032", true)]  // cut to the zip code's size: 41103
        [InlineData("41105", false)]
        [InlineData("41106", false)]  // Hamnen's zone
        [InlineData("4110", false)]
        public void ZipCodeMustBeInTheServiceZones(string typed, bool accepted)
        {
            OpenServices();
            Screen.Tap("Home delivery");
            Screen.Type("zip code", typed);
            Screen.Tap("Next");

            // An accepted zip code opens the address pane. A refused one keeps the zip page with
            // the invalid message. The two checks must disagree.
            Assert.Equal(accepted, Screen.Text.Contains("(entry \"Name\")"));
            Assert.Equal(!accepted, Screen.Text.Contains(T("Text_zipcode_zipcodeinvalid")));
        }

        [Theory]
        [InlineData("Take away", 0, "12:10")]      // preparation: 20 minutes from now
        [InlineData("Take away", 0, "22:30")]      // closes 22:00
        [InlineData("Take away", 1, "10:10")]      // opens 10:00, plus preparation
        [InlineData("Home delivery", 0, "12:30")]  // preparation: 45 minutes from now
        [InlineData("Home delivery", 1, "11:30")]  // opens 11:00, plus preparation
        [InlineData("Home delivery", 1, "21:45")]  // closes 21:30
        public void TimeOutsideHoursOrPreparationIsRefused(string service, int day, string time)
        {
            OpenServices();
            ChooseTime(service, day, time);

            // Take away and delivery refuse a time with different messages. Either way the
            // catalogue does not open.
            Assert.Contains(T(service == "Take away" ? "Text_servicetime_validation" : "Text_servicedate_invalidmessage"), Screen.Text);
            Assert.IsNotType<ProductCatalog>(Current);
        }

        [Theory]
        [InlineData("Take away", 12)]
        [InlineData("Home delivery", 13)]
        public void HolidayIsRefused(string service, int serviceId)
        {
            // Holidays are listed in the schedule as yyyyMMdd, and tomorrow is the one added.
            var holiday = DateTime.Today.AddDays(1).ToString("yyyyMMdd");
            ServerService(serviceId).Configuration.HolidaySchedule.Add(holiday);
            try
            {
                OpenServices();
                ChooseTime(service, 1, "18:00");

                // Delivery shows its own holiday text, while take away shows its general time
                // message.
                Assert.Contains(T(service == "Take away" ? "Text_servicetime_validation" : "Text_Holiday"), Screen.Text);
                Assert.IsNotType<ProductCatalog>(Current);
            }
            finally
            {
                ServerService(serviceId).Configuration.HolidaySchedule.Remove(holiday);
            }
        }
    }
}
