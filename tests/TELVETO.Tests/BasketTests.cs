/*
 * Drives the app end to end on the console platform against the in-process server. Helper steps
 * choose a location and a service, add products, open the basket and pay. The tests then check
 * both the printed screen and the order the server stored. The order id is read from the payment
 * pane's address and used to look the order up in the server's store. That lets a test chain
 * checkout, an approval or a web navigation, and the summary page. The last test checks the
 * payment session's RSA signature without the UI.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using TelvetoApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TELVETO.Tests
{
    /// <summary>Basket, checkout, the payment pane, the order summary.</summary>
    public class BasketTests : AppTest
    {
        /// <summary>
        /// Today at 12:00, the time the steps set so that deals are on and the services used here
        /// are open.
        /// </summary>
        static readonly DateTime Noon = DateTime.Today.AddHours(12);
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Looks up a localized string in the app's current culture, so assertions match whatever
        /// language the app prints.
        /// </summary>
        static string T(string key) => AppResources.ResourceManager.GetString(key, AppResources.Culture);
        /// <summary>
        /// Reads an order straight from the server's in-memory store, bypassing the app.
        /// </summary>
        static Order ServerOrder(long id) => TelvetoServer.Store.Orders[id];

        #region steps

        // location → service (→ pickup time or delivery address and date) → catalogue, with the offers notice (deals on at noon) closed
        void OpenCatalogue(string service, string time = null)
        {
            // The clock is set before StartApp so the app starts at noon.
            Clock.Now = Noon;
            StartApp("(button) Fredos Pizza Centrum");
            Screen.Tap("Fredos Pizza Centrum");
            Assert.True(Screen.WaitFor(service), Screen.Text);
            Screen.Tap(service);
            // Home delivery asks for a zip code, contact details and a date (tomorrow) before the
            // time picker.
            if (service == "Home delivery")
            {
                Screen.Type("zip code", "41102");
                Screen.Tap("Next");
                Screen.Type("Mobile number", "0701234567");
                Screen.Type("Name", "Anna Svensson");
                Screen.Type("Address", "Kungsgatan 3");
                Screen.Tap("Next");
                Screen.Pick("date", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
            }
            if (time != null)
            {
                Screen.Pick("time", time);
                Screen.Tap("Next");
            }
            // The offers notice is waited for only five seconds, since it may not appear; when it
            // does, it is closed so it does not cover the catalogue.
            if (Screen.WaitFor("You have new offers", TimeSpan.FromSeconds(5)))
                Screen.Tap("X");
            Assert.True(Screen.WaitFor("CartIcon.png"), Screen.Text);
        }

        // taps the first numbered line containing `what` after the line containing `after`
        void TapAfter(string after, string what)
        {
            var lines = Screen.Text.Split('\n');
            // If `after` is not found, FindIndex gives -1 and Skip(-1) skips nothing, so the
            // search starts at the top; First throws when no later line contains `what`.
            var line = lines.Skip(Array.FindIndex(lines, l => l.Contains(after))).First(l => l.Contains(what));
            // Taps by the number printed in brackets on the line, since the same label can appear
            // on several lines.
            Screen.Tap(int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value));
        }

        // adds a product from the category path `groups` ("Drinks/Soft drinks"); with an add-on, chooses it on the add-on page
        void Add(string groups, string product, string addOn = null)
        {
            // Each part of the path is tapped in order to open nested categories, e.g.
            // "Drinks/Soft drinks" taps Drinks, then Soft drinks.
            foreach (var group in groups.Split('/'))
                Screen.Tap(group);
            Assert.True(Screen.WaitFor(product), Screen.Text);
            TapAfter(product, "addproduct.png");
            // Without an add-on, the product is expected to go straight into the cart with no
            // add-on page.
            if (addOn == null) return;
            Assert.True(Screen.WaitFor("Continue"), Screen.Text);
            Screen.Tap("Extra toppings");
            Screen.Tap(addOn);
            Screen.Tap("Continue");
            Assert.True(Screen.WaitFor("CartIcon.png"), Screen.Text);
        }

        void OpenBasket()
        {
            Screen.Tap("CartIcon.png");
            Assert.True(Screen.WaitFor("(button) Pay"), Screen.Text);
        }

        // Pay (at a table when asked); returns the order the payment pane is for
        long Pay(string table = null)
        {
            // Eat-in services ask for a table number after Pay; the other services go straight to
            // the payment pane.
            Screen.Tap("Pay");
            if (table != null)
            {
                Assert.True(Screen.WaitFor("Table number"), Screen.Text);
                Screen.Type("Table number", table);
                Screen.Tap("OK");
            }
            return PaymentPaneOrder();
        }

        long PaymentPaneOrder()
        {
            Assert.True(Screen.WaitFor("(web) http://127.0.0.1:5080/payment/"), Screen.Text);
            // The order id is the digits after "/payment/" in the web view's address.
            return long.Parse(Regex.Match(Screen.Text, @"/payment/(\d+)").Groups[1].Value);
        }

        // an order placed and paid on the server by a user the phone has cached; opened as from a notification
        long OpenStoredOrder(int serviceId, params ItemIn[] items)
        {
            // A fresh device serial per call gives each test its own server user.
            var user = TelvetoServer.Store.Register(new UserIn { DeviceSerial = "device-" + Guid.NewGuid() });
            // Writing the user file before StartApp makes the app start as this cached user, so it
            // can open the user's order.
            File.WriteAllText(Path.Combine(DataDir, App.AppUserFileName), JsonConvert.SerializeObject(new AppDataModel { UserId = user.UserId, DeviceSerial = user.DeviceSerial }));
            Clock.Now = Noon;
            // Table 7 and a 10 % tip are what the summary tests later expect on screen; `error`
            // explains a refused order.
            var order = TelvetoServer.Store.PlaceOrder(new BasketIn { UserId = user.UserId, ServiceId = serviceId, TableNo = "7", TipPercentage = 10, Items = items.ToList() }, out var error);
            Assert.True(order != null, error);
            Assert.True(Payments.Approve(order.OrderId));
            StartApp();
            // Opening the order runs on the main thread, as UI work must, and mirrors how a
            // notification opens it.
            Device.BeginInvokeOnMainThread(() => App.Open_order(order.OrderId.ToString()));
            Assert.True(Screen.WaitFor(T("Text_ordersummary_purchase_greet")), Screen.Text);
            return order.OrderId;
        }

        #endregion

        #region end to end

        [Fact]
        public void CheckoutAtATableStoresTheOrderAndThePaidOneShowsItsSummary()
        {
            OpenCatalogue("Eat in");
            Add("Classic", "Margherita", "Ham");
            Add("Drinks/Soft drinks", "Coca-Cola 33cl");
            OpenBasket();
            // The add-on is printed under its pizza with its own price and a Remove button.
            Assert.Matches(@"Margherita\n89:-\nHam\n15\n\[\d+\] \(tap\) Remove", Screen.Text);
            Screen.Tap("Note");
            Screen.Type("Note for the restaurant", "No onions");
            Screen.Tap("Save");

            var id = Pay("5");

            var order = ServerOrder(id);
            // A paid-for order is stored before payment is approved, with payment status 1, order
            // status 100, the table and the note.
            Assert.Equal((App.AppUserData.UserId, "5", "No onions", 1, 100), (order.UserId, order.TableNr, order.OrderNote, order.PaymentStatus, order.OrderStatus));
            Assert.Equal(new[] { "Margherita", "Ham", "Coca-Cola 33cl" }, order.Lines.Select(l => l.Name));
            // The add-on line points to the pizza line through SelectedParentId, which is how the
            // server ties add-ons to their parent.
            Assert.Equal(order.Lines[0].Id, order.Lines[1].SelectedParentId);

            // Approving on the server and then closing the payment pane leads to the summary, and
            // the cart is emptied.
            Assert.True(Payments.Approve(id));
            Screen.Tap("Close");

            Assert.True(Screen.WaitFor(T("Text_ordersummary_purchase_greet")), Screen.Text);
            Assert.Matches(T("Text_ordersummary_tableno") + @"\n5\n", Screen.Text);
            Assert.Empty(DataHelperServices.Instance.cart);
            Screen.Tap("X");
            // Closing the summary leads to the personal details page.
            Assert.True(Screen.WaitFor("Personal details"), Screen.Text);
        }

        [Fact]
        public void StoredOrderSummaryShowsLinesAndTotalsAndSharesTheReceipt()
        {
            // Worked totals: 2 × Margherita 89 = 178, plus 2 × Extra cheese 10 = 20, plus Mineral
            // water 18 gives 216; a 10 % tip is 21.6, shown rounded to 22; total 238.
            var id = OpenStoredOrder(11, new ItemIn { ProductLocationId = 101, Quantity = 2, AddOns = { new AddOnIn { ProductLocationId = 150, Quantity = 2 } } },
                new ItemIn { ProductLocationId = 132, Quantity = 1 });

            var text = Screen.Text;
            Assert.Contains(T("Text_ordersummary_tableno") + "\n7\n", text);
            Assert.Matches(@"2 X\nMargherita\n89:-\n\[\d+\] \(row\) Extra cheese 10:-\n1 X\nMineral water\n18:-", text);
            Assert.Matches(@"Order value\n216:-\nTip\n22:-\nTotal\n238:-\nFredos Pizza Centrum / " + Noon.ToString("yyyy-MM-dd") + " / 12:00", text);

            // Sharing is printed to standard output, so output is captured here and always
            // restored in finally, even when the tap throws.
            var shared = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(shared);
            try { Screen.Tap("Share receipt"); }
            finally { Console.SetOut(stdout); }

            var receipt = Path.Combine(FileSystem.CacheDirectory, id + ".png");
            Assert.Contains("[share] : " + receipt, shared.ToString());
            // The receipt file has a .png name but is read as text here, listing the order id and
            // each add-on line with its quantity and amount.
            Assert.Contains("Order " + id, File.ReadAllText(receipt));
            Assert.Contains("  + 2 x Extra cheese  20.00", File.ReadAllText(receipt));
        }

        [Fact]
        public void PaidPreOrderIsConsumedFromItsSummary()
        {
            var id = OpenStoredOrder(15, new ItemIn { ProductLocationId = 141, Quantity = 1 });
            // The pre-order's summary offers consumption within its service window, here 11:00 to
            // 14:00.
            Assert.Contains(string.Format(T("ConsumeOrderInfo2"), "11:00", "14:00"), Screen.Text);

            Screen.Tap(T("Text_ordersummary_ConsumeOrder"));

            Assert.True(Screen.WaitFor(T("Text_ordersummary_prepno")), Screen.Text);
            // Consuming moves the order from status 100 to 101, shows a preparation number and
            // removes the consume button.
            Assert.Equal(101, ServerOrder(id).OrderStatus);
            Assert.DoesNotContain(T("Text_ordersummary_ConsumeOrder"), Screen.Text);
        }

        #endregion

        #region rules

        [Fact]
        public void TotalsFollowAddOnsQuantitiesTipAndServiceCharge()
        {
            OpenCatalogue("Home delivery", "18:00");
            Add("Classic", "Margherita", "Ham");
            Add("Drinks/Soft drinks", "Coca-Cola 33cl");
            OpenBasket();
            // Home delivery adds a 49 service charge: Margherita 89 + Ham 15 + Coca-Cola 20 = 124,
            // with tip 0, gives 173.
            Assert.Matches(@"Order value\n124:-\nTip\n.*\n0 %\n.*\n0:-\nService charge\n49:-\nTotal\n173:-", Screen.Text);

            // additem raises the pizza to quantity 2, and the drink is removed; a net two steps of
            // the tip stepper end at 10 %.
            TapAfter("Margherita", "additem.png");
            TapAfter("Coca-Cola", "Remove");
            Screen.Tap("+");
            Screen.Tap("+");
            Screen.Tap("+");
            Screen.Tap("-");

            // Add-ons follow their pizza's quantity: (89 + 15) × 2 = 208; a 10 % tip of 20.8
            // rounds to 21; 208 + 21 + 49 = 278.
            Assert.Matches(@"Ham\n15\n(.*\n)*2\n(.*\n)*Order value\n208:-\nTip\n.*\n10 %\n.*\n21:-\nService charge\n49:-\nTotal\n278:-", Screen.Text);
            Assert.DoesNotContain("Coca-Cola", Screen.Text);

            var order = ServerOrder(Pay());
            // The server stores the same rounded amounts that the basket printed.
            Assert.Equal((208m, 21m, 49m, 278m), (order.OrderValue, order.TipValue, order.ServiceCharge, order.TotalValue));
        }

        [Fact]
        public void TableMustBeOneOfTheServicesTables()
        {
            OpenCatalogue("Eat in");
            Add("Drinks/Soft drinks", "Mineral water");
            OpenBasket();
            // Counts orders before the refused attempts, so the test can prove no order was placed
            // for a wrong table.
            var orders = TelvetoServer.Store.Orders.Count;

            // A number that is not one of the service's tables and a list of two tables are both
            // refused.
            foreach (var wrong in new[] { "99", "4,5" })
            {
                Screen.Tap("Pay");
                Screen.Type("Table number", wrong);
                Screen.Tap("OK");
                Assert.Contains("There is no such table.", Screen.Text);
            }
            Assert.Equal(orders, TelvetoServer.Store.Orders.Count);

            // After the refusals the table prompt is still shown, so a valid table is typed again
            // without another Pay tap.
            Screen.Type("Table number", "12");
            Screen.Tap("OK");
            Assert.Equal("12", ServerOrder(PaymentPaneOrder()).TableNr);
        }

        [Fact]
        public void PreparationPlanAsksToMoveThePickupTime()
        {
            OpenCatalogue("Take away", "12:20");
            Add("Classic", "Capricciosa");
            // Five more taps give six Capricciosa in all, enough for the preparation plan not to
            // fit the chosen 12:20.
            for (int i = 0; i < 5; i++)
                TapAfter("Capricciosa", "addproduct.png");
            OpenBasket();
            // The question proposes 12:25 in place of the chosen 12:20.
            var question = string.Format(T("Text_basket_timechange"), "12:25", "12:20");

            Screen.Tap("Pay");
            Assert.True(Screen.WaitFor(question), Screen.Text);
            Screen.Answer("NO");
            // Answering NO keeps the user on the basket and places nothing.
            Assert.Contains("(button) Pay", Screen.Text);

            Screen.Tap("Pay");
            Assert.True(Screen.WaitFor(question), Screen.Text);
            Screen.Answer("YES");

            // Answering YES places the order at the proposed time, 25 minutes after noon.
            Assert.Equal(Noon.AddMinutes(25), ServerOrder(PaymentPaneOrder()).DeliveryTime);
        }

        [Fact]
        public void ServiceClosedMeanwhileIsRefusedAtPayment()
        {
            OpenCatalogue("Eat in");
            Add("Drinks/Soft drinks", "Mineral water");
            // 22:30 is past the eat-in opening hours.
            Clock.Now = Noon.AddHours(10.5);
            Screen.Tap("CampaignIcon.png"); // the deals page asks the server, whose time the app keeps
            Assert.True(Screen.WaitFor("Pizza Monday"), Screen.Text);
            Screen.Back();
            OpenBasket();
            // No order may be created when the service has closed.
            var orders = TelvetoServer.Store.Orders.Count;

            Screen.Tap("Pay");
            Screen.Type("Table number", "5");
            Screen.Tap("OK");

            Assert.True(Screen.WaitFor(T("Text_ServiceTimeExceed")), Screen.Text);
            Screen.Answer("OK");
            // Acknowledging the alert sends the user back to the restaurant choice.
            Assert.True(Screen.WaitFor("Choose restaurant"), Screen.Text);
            Assert.Equal(orders, TelvetoServer.Store.Orders.Count);
        }

        [Fact]
        public void PaymentPaneHandsBankIdToItsAppAndTheGatewaysReturnOpensTheSummary()
        {
            OpenCatalogue("Eat in");
            Add("Drinks/Soft drinks", "Mineral water");
            OpenBasket();
            var id = Pay("3");
            // Fetches the page and returns the first href that starts with `start`, or an empty
            // string when there is none.
            string Link(string url, string start) => Regex.Match(Http.GetStringAsync(url).Result, "href=\"(" + Regex.Escape(start) + "[^\"]*)\"").Groups[1].Value;
            var token = ServerOrder(id).PaymentReference;

            Screen.Web(Link($"http://127.0.0.1:5080/payment/{id}", "https://app.bankid.com"));
            // The pane does not load the BankID link itself; it hands it to the BankID app with
            // the order's payment reference as the autostart token and a return address into this
            // app.
            Assert.Contains($"[open] bankid:///?autostarttoken={token}&redirect=fredospizza://?softlaunch", Screen.Log);
            Assert.Contains("/payment/" + id, Screen.Text);

            var confirm = $"http://127.0.0.1:5080/confirm?orderId={id}&card=4111111111111111&expiry=12/30";
            Screen.Web(confirm);
            // Submitting card details marks the order submitted but leaves the pane open, without
            // a Close button.
            Assert.True(ServerOrder(id).PaymentSubmitted);
            Assert.DoesNotContain("(button) Close", Screen.Text);

            // Following the gateway's return link from the confirmation page opens the order
            // summary.
            Screen.Web(Link(confirm, "https://dev.cylevo.com"));
            Assert.True(Screen.WaitFor("Mineral water"), Screen.Text);
            Assert.Contains("Fredos Pizza Centrum / ", Screen.Text);
        }

        [Theory]
        [InlineData(false, -1, "Error_payment_error")]
        [InlineData(true, 0, "Error_klarna_credit_card_restricted")]
        public void UnpaidPaymentClosedShowsTheFailedOrder(bool submitted, int paymentStatus, string message)
        {
            OpenCatalogue("Eat in");
            Add("Drinks/Soft drinks", "Mineral water");
            OpenBasket();
            var id = Pay("3");

            if (submitted)
            {
                Screen.Web($"http://127.0.0.1:5080/confirm?orderId={id}&card=4111111111111111&expiry=12/30");
                Screen.Back();
                Screen.Back();
            }
            else
                Screen.Tap("Close");

            Assert.True(Screen.WaitFor(T("Error_payment_failed")), Screen.Text);
            Assert.Contains(T(message), Screen.Text);
            Assert.Equal(paymentStatus, ServerOrder(id).PaymentStatus);
            // A failed payment also empties the cart.
            Assert.Empty(DataHelperServices.Instance.cart);
            if (!submitted) return;

            // With a wrong API key the link to the payment details fails with an alert and the
            // failed-order page stays; with the key restored, it shows the masked card and its
            // brand.
            DataHelperServices.Instance.API_Key = "wrong";
            Screen.Tap(T("Text_ordersummary_navigatelink"));
            Assert.True(Screen.WaitFor("Invalid API key"), Screen.Text);
            Screen.Answer("OK");
            Assert.Contains(T("Error_payment_failed"), Screen.Text);
            DataHelperServices.Instance.API_Key = "telveto-api-key";
            Screen.Tap(T("Text_ordersummary_navigatelink"));
            Assert.True(Screen.WaitFor("************1111"), Screen.Text);
            Assert.Contains("VISA", Screen.Text);
        }

        [Fact]
        public void PaymentSessionIsSignedWithTheAppsOwnKey()
        {
            // The builder returns Base64 of a JSON object whose "data" string is signed and whose
            // "signature" is Base64.
            var session = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(ShoppingHelperServices.PaymentSessionBuilder(116m, "user-1"))));
            // GetAsymmetricCiphers(false) is used here as the Base64 public key that matches the
            // signing key.
            var publicKey = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(ShoppingHelperServices.GetAsymmetricCiphers(false)));
            var verifier = SignerUtilities.GetSigner("SHA-256withRSA");
            verifier.Init(false, publicKey);
            var data = Encoding.UTF8.GetBytes((string)session["data"]);
            verifier.BlockUpdate(data, 0, data.Length);

            Assert.True(verifier.VerifySignature(Convert.FromBase64String((string)session["signature"])));
            // The key must be at least 2048 bits.
            Assert.True(publicKey.Modulus.BitLength >= 2048);
        }

        #endregion
    }
}
