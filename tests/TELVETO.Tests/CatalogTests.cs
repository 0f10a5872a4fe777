/*
 * Checks the catalogue screen and the pricing services behind it. End-to-end tests open an eat-in
 * catalogue at a chosen server time, then tap through categories, add-ons and the deals page while
 * reading the printed screen, the cart and the modal stack. Rule tests call ShoppingHelperServices
 * and ProductTemplateSelector directly, building cart items and deals by hand. The clock set
 * before StartApp decides which deals, lunch times and products are on.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TELVETO.Model;
using TELVETO.Services;
using TELVETO.ViewModel;
using TelvetoApi;
using Xamarin.Forms;
using Xunit;

namespace TELVETO.Tests
{
    /// <summary>The catalogue, add-ons, deals and the in-app notice.</summary>
    public class CatalogTests : AppTest
    {
        /// <summary>
        /// A fixed Monday at noon, when the Monday deal and eat-in are on.
        /// </summary>
        static readonly DateTime Monday = new DateTime(2026, 12, 7, 12, 0, 0);

        /// <summary>
        /// Parses the test cases' "yyyy-MM-dd HH:mm" strings in the invariant culture, so the
        /// host's culture cannot change them.
        /// </summary>
        static DateTime At(string clock) => DateTime.ParseExact(clock, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

        /// <summary>
        /// Cart prices rounded to two decimals and joined by spaces, invariant so the point is '.',
        /// e.g. "71.2 79".
        /// </summary>
        static string Prices() => string.Join(" ", DataHelperServices.Instance.cart.Select(c => Math.Round(c.Price, 2).ToString(CultureInfo.InvariantCulture)));

        /// <summary>
        /// The topmost modal page, or null when none is open.
        /// </summary>
        static Page TopModal => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

        #region steps

        // eat-in catalogue of Fredos Pizza Centrum at the server's time `clock`; the offers notice stays open when asked
        void OpenCatalogue(DateTime clock, bool keepNotice = false)
        {
            Clock.Now = clock;
            StartApp();
            Screen.Tap("Fredos Pizza Centrum");
            Assert.True(Screen.WaitFor("Eat in"), Screen.Text);
            Screen.Tap("Eat in");
            // Waits for the offers notice, which shows up on this catalogue; it is closed unless
            // the test wants to use it.
            Assert.True(Screen.WaitFor("Show offers"), Screen.Text);
            if (!keepNotice)
                Screen.Tap("X");
        }

        // the printed lines from `from` up to (not including) the line containing `to`
        string Between(string from, string to)
        {
            var text = Screen.Text;
            // The search for `to` starts one character after `from`, so a `to` equal to `from`
            // cannot match at the same spot.
            int start = text.IndexOf(from, StringComparison.Ordinal), end = text.IndexOf(to, start + 1, StringComparison.Ordinal);
            Assert.True(start >= 0 && end > start, text);
            return text.Substring(start, end - start);
        }

        // taps the first numbered line containing `what` after the line containing `after`
        void TapAfter(string after, string what)
        {
            var lines = Screen.Text.Split('\n');
            var line = lines.Skip(Array.FindIndex(lines, l => l.Contains(after))).First(l => l.Contains(what));
            Screen.Tap(int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value));
        }

        /// <summary>
        /// The cart icon's tappable line prints the item count, so the count is read from the line
        /// after CartIcon.png.
        /// </summary>
        void AssertBadge(string count) => Assert.Matches(@"CartIcon\.png\n\[\d+\] \(tap\) " + count + "\n", Screen.Text);

        #endregion

        #region end to end

        [Fact]
        public void CatalogueBrowsesAddsRemovesAndOpensTheCart()
        {
            int animations = 0;
            // MessagingCenter is static, so the subscription is removed in finally; otherwise it
            // would outlive this test.
            MessagingCenter.Subscribe<ProductCatalogViewModel>(this, "AnimateCart", _ => animations++);
            try
            {
                OpenCatalogue(Monday);
                Assert.Contains("(tap) Pizza\n", Screen.Text);
                Assert.Contains("(tap) Drinks\n", Screen.Text);
                Assert.Contains("CampaignIcon.png", Screen.Text);

                Screen.Tap("Specials");
                // A sold-out product shows "Slut" and has no add button.
                Assert.Contains("Slut", Between("Calzone", "CartIcon"));
                Assert.DoesNotContain("addproduct.png", Between("Calzone", "CartIcon"));

                Screen.Tap("Classic");
                // Opening Classic closes the open Specials subcategory.
                Assert.DoesNotContain("Calzone", Screen.Text);
                TapAfter("Capricciosa", "addproduct.png");
                TapAfter("Capricciosa", "addproduct.png");

                Assert.Matches(@"Capricciosa\n99:-\n\[\d+\] \(image button\) removeproduct.png\n2\n", Screen.Text);
                AssertBadge("2");
                Assert.Equal(2, animations);
                var item = Assert.Single(DataHelperServices.Instance.cart);
                // Two taps make one cart item with quantity 2, at 99 and with the server's id
                // 1103.
                Assert.Equal((103, 2, 99d, 1103L), (item.ProductLocationId, item.Quantity, item.Price, item.PAId.Value));

                // One remove tap empties the cart here, and the quantity controls disappear.
                TapAfter("Capricciosa", "removeproduct.png");
                Assert.Empty(DataHelperServices.Instance.cart);
                Assert.DoesNotContain("removeproduct.png", Screen.Text);
                Screen.Tap("Classic");
                Assert.DoesNotContain("Capricciosa", Screen.Text);

                Screen.Tap("Salads");
                // A second Salads line follows the Drinks heading; that one is tapped to show
                // Caesar salad.
                TapAfter("(tap) Drinks", "Salads");
                Assert.Contains("Caesar salad", Screen.Text);
            }
            finally { MessagingCenter.Unsubscribe<ProductCatalogViewModel>(this, "AnimateCart"); }

            Screen.Tap("CartIcon.png");
            // The cart opens as a modal BasketPage.
            Assert.IsType<BasketPage>(TopModal);
        }

        [Fact]
        public void AddOnsTickWithThePriceAndConfirmPutsOneItemAtTheDealPrice()
        {
            OpenCatalogue(Monday, keepNotice: true);
            Screen.Tap("Show offers");
            Assert.True(Screen.WaitFor("Pizza Monday"), Screen.Text);
            // Activating the deal first means the add-on item is priced by it.
            TapAfter("Pizza Monday", "Activate");
            Screen.Tap("X");
            Screen.Tap("Classic");

            TapAfter("Margherita", "addproduct.png");
            Assert.IsType<AddOnCatalog>(TopModal);
            Screen.Tap("Extra toppings");
            Screen.Tap("Ham");
            Screen.Tap("Mushrooms");
            // Ham 15 and Mushrooms 10 on Margherita 89 give 114; unticking Mushrooms gives 104.
            Assert.Contains("Margherita\n114.00\n", Screen.Text);
            Screen.Tap("Mushrooms");
            Assert.Contains("Margherita\n104.00\n", Screen.Text);
            Assert.Contains("Ham 15 ✓", Screen.Text);
            Screen.Tap("Extra toppings");
            // Closing the group hides its add-ons, and Ham stays ticked.
            Assert.DoesNotContain("Ham", Screen.Text);

            Screen.Tap("Continue");

            Assert.IsNotType<AddOnCatalog>(TopModal);
            var item = Assert.Single(DataHelperServices.Instance.cart);
            // The deal takes 20 % off the pizza only: 89 × 0.8 = 71.2. Ham stays a separate add-on
            // of the one cart item.
            Assert.Equal(("Margherita", 71.2, 20d), (item.Name, Math.Round(item.Price, 2), item.DiscountPercentage));
            Assert.Equal(new[] { "Ham" }, item.Select(a => a.Name));
            AssertBadge("1");
        }

        [Fact]
        public void NoticeLeadsToDealsThatActivateRepriceAndCloseTheOpenSubcategory()
        {
            OpenCatalogue(Monday, keepNotice: true);
            Screen.Tap("Show offers");

            Assert.True(Screen.WaitFor("Pizza Monday"), Screen.Text);
            Assert.Contains("Till : 07-12-2026 22:00", Between("Pizza Monday", "Pizza trio"));
            Assert.Contains("From : 11-12-2026 11:00", Between("Free drink", "Loyalty stamp"));
            // A deal that has not started yet shows when it starts and cannot be activated.
            Assert.DoesNotContain("Activate", Between("Free drink", "Loyalty stamp"));
            Assert.Contains("Expired", Screen.Text.Substring(Screen.Text.IndexOf("Loyalty stamp")));
            Screen.Tap("X");
            Screen.Tap("Classic");
            TapAfter("Capricciosa", "addproduct.png");
            // Before any deal, Capricciosa costs its list price of 99.
            Assert.Equal("99", Prices());

            Screen.Tap("CampaignIcon.png");
            Assert.True(Screen.WaitFor("Pizza Monday"), Screen.Text);
            TapAfter("Pizza Monday", "Activate");
            Assert.Equal("Pizza Monday", DataHelperServices.Instance.ActivatedSpecialBasket.Title);
            Assert.Contains("Deactivate", Between("Pizza Monday", "Pizza trio"));
            // Activating the Monday deal reprices the item already in the cart: 99 × 0.8 = 79.2.
            // Deactivating restores 99.
            Assert.Equal("79.2", Prices());
            TapAfter("Pizza Monday", "Deactivate");
            Assert.Null(DataHelperServices.Instance.ActivatedSpecialBasket);
            Assert.Equal("99", Prices());
            TapAfter("Pizza trio", "Activate");

            Screen.Tap("X");

            // Closing the deals page returns to the catalogue with no modal left, and the open
            // subcategory is closed.
            Assert.IsType<ProductCatalog>(((NavigationPage)Application.Current.MainPage).CurrentPage);
            Assert.Null(TopModal);
            Assert.DoesNotContain("Capricciosa", Screen.Text);
            Assert.Equal("Pizza trio", DataHelperServices.Instance.ActivatedSpecialBasket.Title);
        }

        #endregion

        #region rules

        // cart items as the catalogue builds them (priced by the deal), then one removed as the catalogue removes it
        [Theory]
        [InlineData(2, "101,102,103", "20", "101:89 112:79", 112, "71.2 79", "71.2")]       // % off the listed products only
        [InlineData(3, "101,102,103,104", "3,2", "101:89 102:95 103:99", 103, "0 95 99", "89 95")] // 3 different for 2: the cheapest free, until one goes
        [InlineData(4, "150", "131", "101:89 102:95 131:20", 102, "89 95 0", "89 20")]      // product 131 free from a cart of 150, until it drops below
        public void DealRulesPriceTheCartAndAreUndoneOnRemoval(int rule, string x, string y, string adds, int removed, string pricesAfterAdds, string pricesAfterRemoval)
        {
            var deal = new SpecialBasketModel { RuleType = rule, XValue = x, YValue = y };
            foreach (var add in adds.Split(' ').Select(a => a.Split(':')))
            {
                var item = new CartItem { ProductLocationId = int.Parse(add[0]), Quantity = 1, Price = double.Parse(add[1]), OriginalPrice = double.Parse(add[1]) };
                // Each item is priced as it is added, so the deal sees the cart as it was before
                // this item.
                DataHelperServices.Instance.cart.Add(ShoppingHelperServices.CalculateSpecialPrice(item, deal));
            }
            Assert.Equal(pricesAfterAdds, Prices());

            // Removal follows the catalogue's order: the item leaves the cart first, then the deal
            // is re-checked against what remains.
            var gone = DataHelperServices.Instance.cart.Last(c => c.ProductLocationId == removed);
            DataHelperServices.Instance.cart.Remove(gone);
            ShoppingHelperServices.ValidateSpecialBasket(gone, deal);

            Assert.Equal(pricesAfterRemoval, Prices());
        }

        /// <summary>
        /// Type 1 is a date range and type 2 is a weekday list with daily hours. Day names are
        /// matched regardless of case, with spaces after commas. An active deal says when it ends,
        /// a future one when it starts, and a past one "Expired".
        /// </summary>
        [Theory]
        [InlineData(1, null, "2025-01-01T00:00:00", "2027-12-31T23:59:59", "2026-12-07 12:00", "Till : 07-12-2026 23:59", true)]
        [InlineData(1, null, "2027-01-01T09:00:00", "2027-01-31T18:00:00", "2026-12-07 12:00", "From : 01-01-2027 09:00", false)]
        [InlineData(1, null, "2024-01-01T00:00:00", "2024-12-31T23:59:59", "2026-12-07 12:00", "Expired", false)]
        [InlineData(2, "monday", "2025-01-01T10:00:00", "2027-12-31T22:00:00", "2026-12-07 12:00", "Till : 07-12-2026 22:00", true)]
        [InlineData(2, "friday, Saturday", "2025-01-01T11:00:00", "2027-12-31T22:00:00", "2026-12-07 12:00", "From : 11-12-2026 11:00", false)]
        [InlineData(2, "monday", "2025-01-01T10:00:00", "2026-12-07T11:00:00", "2026-12-07 12:00", "Expired", false)]
        public void AvailabilityDescriptionsOfDatesAndWeekdays(int type, string days, string from, string to, string now, string description, bool active)
        {
            Clock.Now = At(now);
            // StartApp is needed so the availability check runs against the clock just set.
            StartApp();

            var result = ShoppingHelperServices.GetAvailabilityDiscription(new ObservableCollection<Availability>
            {
                new Availability { AvailabilityType = type, AvailabileOn = days, ValidFrom = from, ValidTo = to }
            });

            Assert.Equal((description, active), (result.Description, result.IsActive));
        }

        [Theory]
        [InlineData("http://127.0.0.1:5080/Handlers/ImageHandler.ashx?id=1", "Tomato", "BackgroundImage")]
        [InlineData("", "Tomato", "NoImage")]
        [InlineData("", null, "NoImageNoDesc")]
        public void TemplateSelectorChoosesByImageAndDescription(string image, string description, string chosen)
        {
            var selector = new ProductTemplateSelector { BackgroundImage = new DataTemplate(), NoImage = new DataTemplate(), NoImageNoDesc = new DataTemplate() };

            var template = selector.SelectTemplate(new Model.Product { ImageURL = image, Description = description }, null);

            // Fetches the template property named by `chosen` by reflection and checks it is the
            // very instance returned.
            Assert.Same(typeof(ProductTemplateSelector).GetProperty(chosen).GetValue(selector), template);
        }

        // Kebab pizza is sold friday and saturday at 99 (else 115), Lunch is served monday to friday 11-14, eat-in is open 10-22, 2026-12-25 is a holiday
        [Theory]
        [InlineData("2026-12-07 15:00", "Lunch", "Available today 11:00 - 14:00", false)]
        [InlineData("2026-12-12 12:00", "Lunch", "Available MON-FRI 11:00 - 14:00", true)]
        [InlineData("2026-12-25 12:00", null, "The restaurant is closed today.", false)]
        [InlineData("2026-12-12 23:00", null, null, false)]
        public void ProductsAreSoldOnlyWhenAvailableNow(string clock, string category, string banner, bool kebabSold)
        {
            OpenCatalogue(At(clock));
            if (category != null)
            {
                Screen.Tap(category);
                Assert.Contains(banner, Screen.Text);
                Screen.Tap("Pizza");
            }

            Screen.Tap("Specials");

            // Without a category, the closed banner is read on the Specials page.
            if (category == null && banner != null)
                Assert.Contains(banner, Screen.Text);
            var kebab = Between("Kebab pizza", "Calzone");
            Assert.Equal(kebabSold, kebab.Contains("addproduct.png"));
            if (kebabSold)
                Assert.Contains("99:-\n(115):-", kebab);
        }

        #endregion
    }
}
