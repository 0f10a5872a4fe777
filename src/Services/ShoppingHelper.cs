/*
 * Prices cart items under special-basket rules, describes when an offer is available, and builds
 * signed payment session strings. GetAvailabilityDiscription expands each availability rule into
 * concrete time windows and reports the current, next or expired state against
 * DataHelperServices.CurrentRemoteTime(). CalculateSpecialPrice and ValidateSpecialBasket both
 * change DataHelperServices.Instance.cart in place: the first grants discounts or free items as an
 * item is priced, and the second withdraws free pricing under rules three and four once the cart
 * no longer meets the threshold. ActualCartValue supplies the total that rule four compares with
 * its minimum. PaymentSessionBuilder signs with a private key from an RSA pair generated once per
 * process, and GetAsymmetricCiphers exports either half of that same pair.
 */
using MvvmHelpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using TELVETO.Model;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Prng;
using System.Globalization;

namespace TELVETO.Services
{
    public static class ShoppingHelperServices
    {
        private const int RsaKeySize = 2048;
        /// <summary>
        /// BouncyCastle signer name for RSA PKCS#1 v1.5 signatures over a SHA-256 digest.
        /// </summary>
        private static string sign_algorithm = "SHA-256withRSA";
        /// <summary>
        /// Generated on first access and reused for the rest of the process, so every payment
        /// session and both exports from GetAsymmetricCiphers use one key pair; Lazy's default mode
        /// runs GetKeyPair only once, even when first accessed concurrently.
        /// </summary>
        private static readonly Lazy<AsymmetricCipherKeyPair> sessionKeyPair = new Lazy<AsymmetricCipherKeyPair>(GetKeyPair);

        /// <summary>
        /// ValidFrom and ValidTo must match yyyy-MM-ddTHH:mm:ss exactly or ParseExact throws
        /// FormatException, and a null collection throws at the foreach. An empty collection, or
        /// one whose types match neither case, yields Expired with IsActive false.
        /// </summary>
        public static AvailabilityDiscription GetAvailabilityDiscription(ObservableCollection<Availability> availabilites)
        {
            bool status= false;
            string aval_description = "";
            List<AvailabilityDateTime> availabilityDateTimes = new List<AvailabilityDateTime>();

            // Read once so every window is compared with the same instant.
            DateTime cur_time = DataHelperServices.CurrentRemoteTime();

            foreach (Availability aval in availabilites)
            {
                switch (aval.AvailabilityType)
                {
                    // Adds one window per calendar day from ValidFrom's date through ValidTo's
                    // date, each opening at ValidFrom's time of day and closing at ValidTo's time
                    // of day. For example, ValidFrom at 09:00 and ValidTo two days later at 17:00
                    // gives three windows, 09:00 to 17:00 on each day.
                    case (int)AvaiblityType.Date:
                        DateTime from_date = DateTime.ParseExact(aval.ValidFrom, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        DateTime to_date = DateTime.ParseExact(aval.ValidTo, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        bool till = true;
                        DateTime tempdate = from_date;
                        while (till)
                        {
                            availabilityDateTimes.Add(new AvailabilityDateTime
                                {
                                From = new DateTime(tempdate.Year,tempdate.Month,tempdate.Day,
                                tempdate.Hour,tempdate.Minute,tempdate.Second),
                                To = new DateTime(tempdate.Year,tempdate.Month,tempdate.Day,
                                to_date.Hour,to_date.Minute,to_date.Second)
                            });
                            // Comparing dates rather than full times makes the last day inclusive;
                            // if ValidTo's date is on or before ValidFrom's, exactly one window is
                            // added.
                            if (tempdate.Date >= to_date.Date)
                                till = false;
                            else
                                tempdate = tempdate.AddDays(1);
                        }
                        break;
                    // Works like the date case, but only days whose weekday appears in
                    // AvailabileOn get a window; other days are skipped while the loop still walks
                    // on to ValidTo's date.
                    case (int)AvaiblityType.Day:
                        string[] days = aval.AvailabileOn.Split(',');
                        // Entries are trimmed and lowercased to match lowercased DayOfWeek names,
                        // so the list must use English full day names such as monday, in any case
                        // and with or without spaces after commas.
                        days = days.Select(s => s.Trim().ToLowerInvariant()).ToArray();
                        DateTime from_day = DateTime.ParseExact(aval.ValidFrom, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        DateTime to_day = DateTime.ParseExact(aval.ValidTo, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        bool tillday = true;
                        DateTime tempday = from_day;
                        while (tillday)
                        {
                            string givenDay = tempday.DayOfWeek.ToString().ToLowerInvariant();
                            if (days.Contains(givenDay))
                            {
                                availabilityDateTimes.Add(new AvailabilityDateTime
                                {
                                    From = new DateTime(tempday.Year, tempday.Month, tempday.Day,
                                    tempday.Hour, tempday.Minute, tempday.Second),
                                    To = new DateTime(tempday.Year,tempday.Month,tempday.Day,
                                    to_day.Hour,to_day.Minute,to_day.Second)
                                });
                            }
                            if (tempday.Date >= to_day.Date)
                                tillday = false;
                            else
                                tempday = tempday.AddDays(1);
                        }  
                        break;
                }
            }
            // Among windows that contain the current time, the one closing soonest wins, so
            // overlapping rules report the earliest end.
            var Current = availabilityDateTimes.Where(w=>w.From<=cur_time && w.To >= cur_time).OrderBy(o=>o.To).FirstOrDefault();
            AvaiblityType type = AvaiblityType.Expired;
            if (Current != null)
            {
                // Formats as Till : dd-MM-yyyy HH:mm, with day, month, hour and minute padded to
                // two digits; only this branch sets IsActive to true.
                aval_description = $"Till : {Current.To.Day.ToString("D2")}-{Current.To.Month.ToString("D2")}-{Current.To.Year} {Current.To.Hour.ToString("D2")}:{Current.To.Minute.ToString("D2")}";
                status = true;
                type = AvaiblityType.current;
            }
            else
            {
                // No window is open now, so the next window to open is reported; if every window
                // has already closed, the result falls through to Expired.
                var Future = availabilityDateTimes.Where(w => w.From > cur_time && w.To > cur_time).OrderBy(o => o.From).FirstOrDefault();
                if (Future != null)
                {
                    aval_description = $"From : {Future.From.Day.ToString("D2")}-{Future.From.Month.ToString("D2")}-{Future.From.Year} {Future.From.Hour.ToString("D2")}:{Future.From.Minute.ToString("D2")}";
                    type = AvaiblityType.Future;
                }
                else
                {
                    aval_description = "Expired";
                    type = AvaiblityType.Expired;
                }
            }
            return new AvailabilityDiscription
            {
                Description = aval_description,
                IsActive = status,
                AvaiblityType = type
            };
        }

        /// <summary>
        /// Applies the active basket's rule to cartItem and to entries of
        /// DataHelperServices.Instance.cart, changing Price and DiscountPercentage in place; the
        /// returned object is cartItem itself. With no basket or a blank XValue nothing is priced,
        /// but App.offerAppliedPL is still replaced with an empty list. Comma lists in XValue and
        /// YValue go through Convert.ToInt32 or Convert.ToInt64, which throw on non-numeric
        /// entries.
        /// </summary>
        public static CartItem CalculateSpecialPrice(CartItem cartItem, SpecialBasketModel activatedbasket)
        {
            // Same reference as cartItem, so writes through either name change one object.
            var revisedCartItem = cartItem;
            App.offerAppliedPL = new List<long>();
            if (activatedbasket != null && !string.IsNullOrWhiteSpace(activatedbasket.XValue))
            {
                switch ((RuleType)activatedbasket.RuleType)
                {
                    case RuleType.Ruleone:

                        break;
                    // XValue lists eligible product location ids and YValue is a percentage off.
                    // Cart entries that share cartItem's id are first reset to full price, then
                    // cartItem is discounted if it is eligible: an OriginalPrice of 200 with
                    // YValue 25 gives Price 150 and DiscountPercentage 25.
                    case RuleType.Ruletwo:
                        {
                            var eligibleProductLocationIds = activatedbasket.XValue.Split(',').Select(s => Convert.ToInt32(s)).ToList();
                            double Reduction = Convert.ToDouble(activatedbasket.YValue);
                            foreach (CartItem item in DataHelperServices.Instance.cart)
                            {
                                if (item.ProductLocationId == cartItem.ProductLocationId)
                                {
                                    item.Price = item.OriginalPrice;
                                    item.DiscountPercentage = 0;
                                }
                            }
                            if (eligibleProductLocationIds.Any(a => a == revisedCartItem.ProductLocationId) && !App.offerAppliedPL.Any(a => a == revisedCartItem.ProductLocationId))
                            {
                                revisedCartItem.Price = revisedCartItem.OriginalPrice - (revisedCartItem.OriginalPrice * (Reduction / 100));
                                revisedCartItem.DiscountPercentage = Reduction;
                            }
                            else
                            {
                                revisedCartItem.Price = cartItem.Price;
                            }

                        }

                        break;
                    // YValue holds the total count and then the paid count, as in 3,2 for three
                    // items at the price of two; fewer than two entries throws
                    // ArgumentOutOfRangeException. Every cart entry is reset to full price first,
                    // so the free items are chosen afresh on each call.
                    case RuleType.Rulethree:
                        {
                            var eligibleProductsConfigured = activatedbasket.XValue.Split(',').Select(s => Convert.ToInt32(s)).ToList();
                            var ProductCount = activatedbasket.YValue.Split(',').Select(s => Convert.ToInt32(s)).ToList();//0 .. Total Count 1..Paid Count
                            foreach (CartItem item in DataHelperServices.Instance.cart)
                            {
                                item.Price = item.OriginalPrice;
                                item.DiscountPercentage = 0;
                            }
                            var rule3_items = DataHelperServices.Instance.cart.Where(c => eligibleProductsConfigured.Contains(c.ProductLocationId)).ToList();
                            var eachproducts = rule3_items.Select(e => e.ProductLocationId).Distinct();

                            int PaidItems = ProductCount[1];
                            int GivenItems = ProductCount[0];
                            // The deal is considered once the cart already holds at least the paid
                            // count of distinct eligible ids; cartItem is then added if eligible,
                            // and reaching the total count of distinct ids unlocks the free items.
                            if (eachproducts?.Count() >= ProductCount[1])
                            {
                                if (eligibleProductsConfigured.Contains(cartItem.ProductLocationId))
                                    rule3_items.Add(cartItem);
                                if (rule3_items.Select(p => p.ProductLocationId).Distinct().Count() >= ProductCount[0])
                                {
                                    // The cheapest eligible items by OriginalPrice become free.
                                    // With 3,2 and eligible entries at 100 and 80 in the cart,
                                    // adding an eligible item at 50 gives three distinct ids and
                                    // one free item; that item is cartItem, so its Price becomes
                                    // 0.
                                    int freeItemcount = GivenItems - PaidItems;
                                    var asc_product = rule3_items.OrderBy(c => c.OriginalPrice).Take(freeItemcount);
                                    foreach (var tempBasketItem in asc_product)
                                    {
                                        if (tempBasketItem.ProductLocationId != cartItem.ProductLocationId)
                                        {
                                            // Free pricing is written onto the first cart entry
                                            // with the chosen id, which is looked up again for
                                            // each of the two assignments.
                                            DataHelperServices.Instance.cart.FirstOrDefault(c => c.ProductLocationId == tempBasketItem.ProductLocationId).Price = 0;
                                            DataHelperServices.Instance.cart.FirstOrDefault(c => c.ProductLocationId == tempBasketItem.ProductLocationId).DiscountPercentage = 100;
                                        }
                                        else
                                        {
                                            cartItem.Price = 0;
                                            cartItem.DiscountPercentage = 100;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case RuleType.Rulefour:
                        {
                            long freeProductLocationId = 0;
                            double minimumPurchaseValue = Convert.ToDouble(activatedbasket.XValue);
                            // The total includes cartItem minus one unit of its price, as
                            // ActualCartValue computes it.
                            if (ActualCartValue(DataHelperServices.Instance.cart, cartItem) >= minimumPurchaseValue)
                            {
                                freeProductLocationId = Convert.ToInt64(activatedbasket.YValue);

                                //Making Free
                                CartItem freeitem = DataHelperServices.Instance.cart.Where(c => c.ProductLocationId == freeProductLocationId).FirstOrDefault();
                                // A free product already in the cart is forced to quantity 1 at
                                // price 0; otherwise cartItem itself is made free when it is the
                                // free product, keeping its quantity.
                                if (freeitem != null)
                                {
                                    freeitem.DiscountPercentage = 100;
                                    freeitem.Quantity = 1;
                                    freeitem.Price = 0;
                                }
                                else if (freeitem == null && cartItem.ProductLocationId == freeProductLocationId)
                                {
                                    cartItem.DiscountPercentage = 100;
                                    cartItem.Price = 0;
                                }
                            }
                        }
                        break;
                }
            }
            return revisedCartItem;
        }

        /// <summary>
        /// Withdraws the free pricing that CalculateSpecialPrice granted under rules three and four
        /// once the cart no longer qualifies, editing DataHelperServices.Instance.cart in place;
        /// rules one and two, a missing basket and a blank XValue change nothing.
        /// </summary>
        public static void ValidateSpecialBasket(CartItem itemFromCart, SpecialBasketModel activatedbasket)
        {
            if (activatedbasket != null && !string.IsNullOrWhiteSpace(activatedbasket.XValue))
            {
                switch ((RuleType)activatedbasket.RuleType)
                {
                    case RuleType.Ruleone:
                        break;
                    case RuleType.Ruletwo:
                        break;
                    // Runs only when itemFromCart is eligible. When the number of distinct
                    // eligible ids in the cart equals the paid count exactly, the first eligible
                    // cart entry at 100 percent discount returns to its original price; any other
                    // free entries stay free.
                    case RuleType.Rulethree:
                        {
                            var eligibleProductsConfigured = activatedbasket.XValue.Split(',').Select(s => Convert.ToInt32(s)).ToList();//lo;ation Id's of items in special offer
                            if (eligibleProductsConfigured.Contains(itemFromCart.ProductLocationId))
                            {
                                //Threshold checking
                                var ProductCount = activatedbasket.YValue.Split(',').Select(s => Convert.ToInt32(s)).ToList();//0 .. Total Count 1..Paid Count

                                int PaidItemsConfigured = ProductCount[1];//paid items of condition
                                int TotalItemsConfigured = ProductCount[0];//Paid + Free Items
                                var rule3_items = DataHelperServices.Instance.cart.Where(c => eligibleProductsConfigured.Contains(c.ProductLocationId)).ToList();
                                var RealthreadHoldCheckItems = rule3_items.Where(c => eligibleProductsConfigured.Contains(c.ProductLocationId)).Select(e => e.ProductLocationId).Distinct();

                                if (RealthreadHoldCheckItems?.Count() == ProductCount[1])
                                {
                                    CartItem freeitem = DataHelperServices.Instance.cart.Where(c => eligibleProductsConfigured.Contains(c.ProductLocationId) && c.DiscountPercentage == 100).FirstOrDefault();
                                    if (freeitem != null)
                                    {
                                        freeitem.DiscountPercentage = 0;
                                        freeitem.Price = freeitem.OriginalPrice;
                                    }
                                }
                            }
                        }
                        break;
                    // Below the minimum, the free product entry returns to its original price if
                    // it is still at 100 percent discount.
                    case RuleType.Rulefour:
                        {
                            long freeProductLocationId = 0;
                            double minimumPurchaseValue = Convert.ToDouble(activatedbasket.XValue);

                            // A new CartItem fills ActualCartValue's item-on-hand parameter, since
                            // no item is being added here.
                            if (ActualCartValue(DataHelperServices.Instance.cart, new CartItem()) < minimumPurchaseValue)
                            {
                                freeProductLocationId = Convert.ToInt64(activatedbasket.YValue);

                                //Making Free
                                CartItem freeitem = DataHelperServices.Instance.cart.Where(c => c.ProductLocationId == freeProductLocationId && c.DiscountPercentage == 100).FirstOrDefault();
                                if (freeitem != null)
                                {
                                    freeitem.DiscountPercentage = 0;
                                    freeitem.Price = freeitem.OriginalPrice;
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sums each cart item's Price times Quantity plus each add-on's Price times Quantity,
        /// counts itemOnHand the same way, subtracts one unit price of itemOnHand and rounds to two
        /// decimals. With a cart item at 50 times 2 and itemOnHand at 30 times 2, the total is 100
        /// + 60 - 30 = 130. A null itemOnHand throws.
        /// </summary>
        public static double ActualCartValue(ObservableCollection<CartItem> cartItems, CartItem itemOnHand)
        {
            double total = 0.0;
            // Copying into a new list lets itemOnHand be appended without touching the observable
            // cart or raising its change events.
            List<CartItem> cartItemsConsidered = new List<CartItem>(cartItems);
            cartItemsConsidered.Add(itemOnHand);
            foreach (var item in cartItemsConsidered)
            {
                foreach (var addOn in item)
                {
                    total += (addOn.Price * addOn.Quantity); //calculation for addons
                }
                total += (item.Price * item.Quantity);//precalulated price by quantity excluding addons
            }
            total -= itemOnHand.Price;
            // Math.Round with no mode argument rounds halves to even.
            return Math.Round(total, 2);
        }

      
        /// <summary>
        /// Returns Base64 of compact JSON with two fields: data, itself a compact JSON string
        /// holding a fresh GUID order id, the amount in öre, the user token and currency SEK; and
        /// signature, the Base64 RSA signature of exactly that data string. Keeping data as a
        /// string means the signed bytes are the same characters the receiver reads.
        /// </summary>
        public static string PaymentSessionBuilder(decimal transactionAmount, string paymentUserID)
        {
            string order_id = Guid.NewGuid().ToString();
            // Convert.ToInt32 on a decimal rounds to the nearest integer with halves to even, so
            // 12.345 becomes 1234.5 and then 1234; amounts beyond the Int32 range throw
            // OverflowException.
            int amount_in_ore = Convert.ToInt32(transactionAmount * 100);
            string data = new JObject
            {
                ["id"] = order_id,
                ["amount"] = amount_in_ore,
                ["user_token"] = paymentUserID,
                ["currency"] = "SEK"
            }.ToString(Formatting.None);

            var result = new JObject
            {
                ["data"] = data
            };
           
            // Round-trips the session private key through PKCS#8 DER and Base64 to get a key
            // parameter for signing; the key comes from sessionKeyPair.
            AsymmetricKeyParameter asymmetricKeyParameter = PrivateKeyFactory.CreateKey(
            System.Convert.FromBase64String(GetAsymmetricCiphers(true)));
            string signature = EncodeSignature(data, asymmetricKeyParameter);


            result["signature"] = signature;

            var resultString = result.ToString(Formatting.None);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(resultString));
        }

        // Function for cipher key generation
        public static string GetAsymmetricCiphers(bool isPrivateKey = false)
        {
            // Returns Base64 DER of the session key: PKCS#8 PrivateKeyInfo when isPrivateKey is
            // true, otherwise X.509 SubjectPublicKeyInfo, which is the public half matching the
            // key that signs payment sessions.
            var result = string.Empty;

            var keyPair = sessionKeyPair.Value;

            if (isPrivateKey)
            {
                result = System.Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(
                    keyPair.Private).GetDerEncoded());
            }
            else
            {
                result = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(
                    keyPair.Public).GetDerEncoded());
            }

            return result;
        }

        // Function for encoding sign
        private static string EncodeSignature(string stringToSign, AsymmetricKeyParameter asymmetricKeyParameter)
        {
            try
            {
                // The cast throws InvalidCastException unless the key is RSA; the catch rethrows
                // with the original stack, so callers see any failure unchanged.
                var rsaKeyParameter = (RsaKeyParameters)asymmetricKeyParameter;

                var signer = SignerUtilities.GetSigner(sign_algorithm);

                signer.Init(true, rsaKeyParameter);

                // Signs the UTF-8 bytes of the string, so a verifier must hash the same UTF-8
                // encoding.
                var data = Encoding.UTF8.GetBytes(stringToSign);
                signer.BlockUpdate(data, 0, data.Length);

                var sign = signer.GenerateSignature();

                return Convert.ToBase64String(sign);
            }
            catch (Exception)
            {
                throw;
            }
        }

        //Function for keyPair generation
        private static AsymmetricCipherKeyPair GetKeyPair()
        {
            // Seeds SecureRandom from the platform's cryptographic random generator and makes a
            // fresh 2048-bit RSA pair; sessionKeyPair runs this once per process.
            var random = new SecureRandom(new CryptoApiRandomGenerator());
            var generationParameters = new KeyGenerationParameters(random, RsaKeySize);
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(generationParameters);

            return keyPairGenerator.GenerateKeyPair();
        }
    }
}
