/*
 * Tests the app's main menu and the pages under it through a scripted screen, checking what they
 * show against state placed on the test server, whose store the tests read and change directly.
 * Helpers register a user on the server and write that user into the phone's cache file, as if the
 * user had ordered before. They also place orders backdated by moving the shared clock, and
 * navigate from the menu icon to an entry. Each test seeds first, then opens pages, then checks
 * screen text, the server store or the cache file. Some tests set a wrong API key so that a server
 * call fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using TELVETO.Model;
using TELVETO.Services;
using TelvetoApi;
using Xamarin.Forms;
using Xunit;

namespace TELVETO.Tests
{
    /// <summary>Main menu, sub-menus, contact, opening hours, order history, payment settings, personal details, terms pages.</summary>
    public class MenuTests : AppTest
    {
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Each add-on id becomes an add-on line with quantity 1, so Item(101, 1, 150, 151) is one
        /// product 101 carrying add-ons 150 and 151.
        /// </summary>
        static ItemIn Item(int plId, int quantity = 1, params int[] addOns)
            => new ItemIn { ProductLocationId = plId, Quantity = quantity, AddOns = addOns.Select(a => new AddOnIn { ProductLocationId = a, Quantity = 1 }).ToList() };

        // a user the server knows, cached on the phone as after an earlier order
        string RegisteredUser()
        {
            // A fresh device serial per call keeps users from different tests or calls apart on
            // the server.
            var user = TelvetoServer.Store.Register(new UserIn { DeviceSerial = "device-" + Guid.NewGuid() });
            // The app finds its user only through this cache file, so without it menu pages act as
            // for an unregistered user.
            File.WriteAllText(Path.Combine(DataDir, App.AppUserFileName),
                JsonConvert.SerializeObject(new AppDataModel { UserId = user.UserId, DeviceSerial = user.DeviceSerial }));
            return user.UserId;
        }

        // an eat-in order at table 5, placed hoursAgo on the server's clock
        static long Order(string userId, double hoursAgo, params ItemIn[] items)
        {
            // The order's timestamp comes from the shared clock, so moving it back by hoursAgo
            // gives orders a known age. With 2 and then 1, the second order is the newer one.
            Clock.Now = DateTime.Now.AddHours(-hoursAgo);
            var order = TelvetoServer.Store.PlaceOrder(new BasketIn { UserId = userId, ServiceId = 11, TableNo = "5", Items = items.ToList() }, out var error);
            // The clock is reset right after placing, so later app steps run at real time.
            Clock.Now = DateTime.Now;
            // The server's error text is the assertion message, so a refused basket shows why.
            Assert.True(order != null, error);
            return order.OrderId;
        }

        // location list → menu icon → entry (→ sub-menu entry); waits for the text
        void Open(string entry, string subEntry = null, string waitFor = null)
        {
            // Tests that set up files or the clock before the app starts rely on this lazy start.
            if (Screen == null) StartApp();
            Screen.Tap("hamburgerMenu.png");
            // Opening hours is listed in every main-menu state these tests use, so it marks the
            // menu as open.
            Assert.True(Screen.WaitFor("Opening hours"), Screen.Text);
            Screen.Tap(entry);
            if (subEntry != null)
            {
                Assert.True(Screen.WaitFor(subEntry), Screen.Text);
                Screen.Tap(subEntry);
            }
            if (waitFor != null) Assert.True(Screen.WaitFor(waitFor), Screen.Text);
        }

        // back to the location list; a location is selected, but its catalogue can't be loaded: the user stays there
        void SelectCentrumWhoseCatalogueFails()
        {
            // Two steps back are needed to leave the page opened from the menu and reach the
            // location list.
            Screen.Back();
            Screen.Back();
            Assert.True(Screen.WaitFor("Choose restaurant"), Screen.Text);
            // With a wrong key the catalogue call fails, so the location stays selected and the
            // app stays on the list.
            DataHelperServices.Instance.API_Key = "wrong";
            Screen.Tap("Fredos Pizza Centrum");
            Assert.True(Screen.WaitFor("== alert"), Screen.Text);
            Screen.Answer("OK");
            // The key is restored so that menu pages opened afterwards load their data.
            DataHelperServices.Instance.API_Key = "telveto-api-key";
        }

        #region end to end

        [Fact]
        public void MainMenuOffersItsEntriesAndTheVersion()
        {
            StartApp();
            Screen.Tap("hamburgerMenu.png");

            Assert.True(Screen.WaitFor("Opening hours"), Screen.Text);
            var text = Screen.Text;
            foreach (var entry in new[] { "My orders", "Contact", "Settings", "Terms" })
                Assert.Contains("(tap) " + entry, text);
            // Either decimal separator is accepted, so the version text matches whichever culture
            // formats it.
            Assert.Matches(@"version-1[.,]0+\n", text);
        }

        [Fact]
        public void TermsAndPrivacyPagesShowTheServersPages()
        {
            // The terms and privacy links open web views on the local server's pages.
            Open("Terms", "Terms and conditions", "(web) http://127.0.0.1:5080/Pages/terms");
            Screen.Back();
            Assert.True(Screen.WaitFor("Privacy policy"), Screen.Text);
            Screen.Tap("Privacy policy");
            Assert.True(Screen.WaitFor("(web) http://127.0.0.1:5080/Pages/privacy"), Screen.Text);
        }

        [Fact]
        public void ContactShowsEveryLocationOrTheSelectedOne()
        {
            Open("Contact", waitFor: "hamnen@fredospizza.example");
            Assert.Contains("Storgatan 1, 411 01 Goteborg", Screen.Text);
            Assert.Contains("+46 31 765 43 21", Screen.Text);

            // After this, Contact lists only the selected location.
            SelectCentrumWhoseCatalogueFails();
            Open("Contact", waitFor: "centrum@fredospizza.example");
            Assert.Contains("+46 31 123 45 67", Screen.Text);
            // No other location's details remain once a location is selected.
            Assert.DoesNotContain("Hamnen", Screen.Text);
        }

        [Fact]
        public void OpeningHoursShowEveryLocationOrTheSelectedOne()
        {
            Open("Opening hours", waitFor: "Closed for renovation");
            // The hours of each service of a location are listed under its name, before the next
            // location.
            Assert.Contains("Fredos Pizza Centrum\nEat in and take away 10:00-22:00\nHome delivery 11:00-21:30\nLunch pre-order 11:00-14:00\nFredos Pizza Hamnen", Screen.Text);

            SelectCentrumWhoseCatalogueFails();
            Open("Opening hours", waitFor: "Lunch pre-order 11:00-14:00");
            Assert.DoesNotContain("Hamnen", Screen.Text);
        }

        [Fact]
        public void OrderHistoryListsTheUsersOrdersNewestFirstAndOpensOne()
        {
            var user = RegisteredUser();
            Order(user, 2, Item(103));
            Order(user, 1, Item(102, 2));
            // A second user's order, placed now and of Margherita, must not appear in the first
            // user's history.
            Order(TelvetoServer.Store.Register(new UserIn()).UserId, 0, Item(101));

            Open("My orders", waitFor: "Capricciosa");
            var text = Screen.Text;
            // The one-hour-old Vesuvio order is listed before the two-hour-old Capricciosa, so the
            // list runs newest first.
            Assert.True(text.IndexOf("(tap) Vesuvio") < text.IndexOf("(tap) Capricciosa"), text);
            Assert.DoesNotContain("Margherita", text);

            Screen.Tap("Capricciosa");
            Assert.True(Screen.WaitFor("Your table number"), Screen.Text);
            // The order page opens on the tapped order, which shows its product and price.
            Assert.Contains("Capricciosa\n99:-", Screen.Text);
            Screen.Tap("X");
            Assert.True(Screen.WaitFor("(tap) Vesuvio"), Screen.Text);
        }

        [Fact]
        public void PaymentSettingsShowTheSavedCardAndDeleteIt()
        {
            var user = RegisteredUser();
            var order = Order(user, 0, Item(101));
            // Blocking on the confirm call makes the server store the card before the app asks for
            // payment methods.
            Http.GetStringAsync($"http://127.0.0.1:5080/confirm?orderId={order}&card=4111111111111111&expiry=12/29").Wait();

            // Only the last four digits of the card are shown.
            Open("Settings", "Payment settings", "************1111");
            Assert.Contains("VISA", Screen.Text);
            Assert.Contains("12/29", Screen.Text);

            Screen.Tap("Delete payment method");
            Assert.True(Screen.WaitFor("Your saved payment method is used"), Screen.Text);
            Assert.DoesNotContain("1111", Screen.Text);
            // Deleting on the page removes the method on the server too, not only on the screen.
            Assert.Null(TelvetoServer.Store.Users[user].PaymentMethod);
        }

        [Fact]
        public void PersonalDetailsAreSavedOnTheServerAndInTheCache()
        {
            var user = RegisteredUser();
            Open("Settings", "Personal details", "Send me offers");

            Screen.Tap("Use my birthday");
            Screen.Tap("Woman");
            Screen.Pick("Birthday", "1990-05-17");
            Screen.Pick("Wedding day", "2015-06-20");
            Screen.Tap("Save");

            // After saving, the app is back on the sub-menu, whose second row is Payment settings.
            Assert.True(Screen.WaitFor("[2] (tap) Payment settings"), Screen.Text);
            var stored = TelvetoServer.Store.Users[user];
            // The server keeps the gender as the string "2" for the Woman choice.
            Assert.Equal(("2", new DateTime(1990, 5, 17), new DateTime(2015, 6, 20)), (stored.Gender, stored.BirthDay.Value, stored.WeddingDay.Value));
            // Saving also records acceptance of the terms with key 1.
            Assert.Equal(new[] { 1 }, stored.AcceptedTerms.Keys);
            var cached = JsonConvert.DeserializeObject<AppDataModel>(File.ReadAllText(Path.Combine(DataDir, App.AppUserFileName)));
            // The cache keeps the same choice as the letter 'F', not the server's code.
            Assert.Equal(('F', new DateTime(1990, 5, 17), new DateTime(2015, 6, 20)), (cached.Gender.Value, cached.BirthDay.Value, cached.WeddingDay.Value));

            Screen.Tap("Personal details");
            // When reopened, the saved dates are shown as disabled entries.
            Assert.True(Screen.WaitFor("(entry, disabled) 2015-06-20"), Screen.Text);
            Assert.Contains("(entry, disabled) 1990-05-17", Screen.Text);
        }

        #endregion

        #region rules

        [Fact]
        public void OrderHistoryGroupsAddOnsUnderTheirProduct()
        {
            // Three products, the first with two add-ons, in a single order.
            Order(RegisteredUser(), 0, Item(101, 1, 150, 151), Item(102, 2), Item(103));

            // The list names the first product and counts the other products. Add-ons are not
            // counted, so three products give "Margherita and 2 more".
            Open("My orders", waitFor: "Margherita and 2 more");
            Screen.Tap("Margherita and 2 more");

            Assert.True(Screen.WaitFor("Your table number"), Screen.Text);
            // Add-ons appear as rows right under their product with their own prices, before the
            // next product's quantity and name.
            Assert.Matches(@"Margherita\n89:-\n\[\d+\] \(row\) Extra cheese 10:-\n\[\d+\] \(row\) Ham 15:-\n2 X\nVesuvio", Screen.Text);
        }

        [Fact]
        public void StoredPreviousOrderThatIsNotListedLeavesTheHistoryWorking()
        {
            var user = RegisteredUser();
            Order(user, 1, Item(103));
            var cache = Path.Combine(DataDir, App.AppUserFileName);
            var cached = JsonConvert.DeserializeObject<AppDataModel>(File.ReadAllText(cache));
            // The cached previous order gets an id that none of the listed orders has.
            cached.PreviousOrder = new PreviousOrder { DeviceOrderId = 42 };
            File.WriteAllText(cache, JsonConvert.SerializeObject(cached));

            Open("My orders", waitFor: "Capricciosa");
            Screen.Tap("Capricciosa");

            Assert.True(Screen.WaitFor("Your table number"), Screen.Text);
            // Opening an order must not write an error to the log when the cached previous order
            // is not in the list.
            Assert.DoesNotContain(Screen.Log, l => l.StartsWith("[error]"));
        }

        [Fact]
        public void FailingTermsCallShowsTheNoInternetAlertAndEndsTheWait()
        {
            RegisteredUser();
            Open("Settings", waitFor: "Personal details");
            DataHelperServices.Instance.API_Key = "wrong";

            // Opening Personal details loads the terms from the server, which fails with the wrong
            // key.
            Screen.Tap("Personal details");

            Assert.True(Screen.WaitFor(Localization.AppResources.NoInternetMsg), Screen.Text);
            Screen.Answer("OK");
            Assert.True(Screen.WaitFor("(button) Save"), Screen.Text);
            // After the alert is dismissed, the form is usable and the busy indicator is gone.
            Assert.DoesNotContain("(busy)", Screen.Text);
        }

        [Fact]
        public void PersonalDetailsAreNotOfferedBeforeTheUserIsRegistered()
        {
            Open("Settings", waitFor: "Payment settings");

            // Without a cached user, the sub-menu leaves this entry out.
            Assert.DoesNotContain("Personal details", Screen.Text);
        }

        [Fact]
        public void DeclinesAreCountedAndLaterIsOfferedUntilTwo()
        {
            RegisteredUser();
            // The count is read back from the cache file on each call, so it reflects what the app
            // has saved.
            int Declines() => JsonConvert.DeserializeObject<AppDataModel>(File.ReadAllText(Path.Combine(DataDir, App.AppUserFileName))).GDPRDeclineCount;
            Open("Settings", "Personal details", "Send me offers");

            // Closing the form counts as one decline.
            Screen.Tap("X");
            Assert.True(Screen.WaitFor("[2] (tap) Payment settings"), Screen.Text);
            Assert.Equal(1, Declines());

            Screen.Tap("Personal details");
            Assert.True(Screen.WaitFor("(button) Later"), Screen.Text);
            Screen.Tap("Later");
            Assert.True(Screen.WaitFor("[2] (tap) Payment settings"), Screen.Text);
            // Later adds two declines, taking the count from 1 to 3.
            Assert.Equal(3, Declines());

            Screen.Tap("Personal details");
            Assert.True(Screen.WaitFor("Send me offers"), Screen.Text);
            // With three declines the form no longer offers Later.
            Assert.DoesNotContain("Later", Screen.Text);
        }

        [Fact]
        public void FailingPaymentMethodsCallShowsTheErrorAndStaysOnSettings()
        {
            RegisteredUser();
            Open("Settings", waitFor: "Personal details");
            DataHelperServices.Instance.API_Key = "wrong";

            Screen.Tap("Payment settings");

            // The server's error text is shown as it is.
            Assert.True(Screen.WaitFor("Invalid API key"), Screen.Text);
            Screen.Answer("OK");
            Assert.True(Screen.WaitFor("[2] (tap) Payment settings"), Screen.Text);
            // The failed call leaves the sub-menu as the current page instead of opening payment
            // settings.
            Assert.IsType<SubMenuView>(((NavigationPage)Application.Current.MainPage).CurrentPage);
        }

        #endregion
    }
}
