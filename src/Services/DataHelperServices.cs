/*
 * Holds the app's shared state in one static Instance: settings, user identity, chosen location
 * and service, cart and basket. Every server call goes through Send, which joins Host and the
 * path, adds the API_Key and Auth_Key headers, sends any payload as JSON, records the server's
 * clock offset and throws HttpRequestException on a non-success status. Loaders deserialize the
 * answer and mostly store it on Instance. Order calls go through LoadSummary, which rebuilds the
 * server's flat product list into products with their add-ons. Host and the keys must be set
 * before any call. The catalogue and deal calls also need SelectedLocation, and PostBasket needs
 * SelectedService.
 */
using MvvmHelpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TELVETO.DTO.Response;
using TELVETO.Model;

namespace TELVETO.Services
{
    /// <summary>
    /// The app's state and its client for the partner's REST server at Host
    /// </summary>
    public class DataHelperServices
    {
        /// <summary>
        /// One client shared by every call. A call that runs past 30 seconds fails with
        /// TaskCanceledException instead of waiting longer.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Zero until a response carries a readable X-Server-Time header. After that it is server
        /// time minus local time when the response arrived. For example, server 12:00:05 and local
        /// 12:00:00 give +5 seconds.
        /// </summary>
        private static TimeSpan remoteTimeOffset = TimeSpan.Zero;
        /// <summary>
        /// Backing fields for cart and Basket. Their setters swap null for an empty object, so
        /// readers never get null.
        /// </summary>
        private ObservableCollection<CartItem> cartItems = new ObservableCollection<CartItem>();
        private Basket basket = new Basket();

        /// <summary>
        /// Created once when the type first loads. Every static method reads and writes this one
        /// object.
        /// </summary>
        public static DataHelperServices Instance { get; } = new DataHelperServices();

        #region Settings
        public string Host { get; set; }
        public string API_Key { get; set; }
        public string Auth_Key { get; set; }
        public int PartnerId { get; set; }
        public string PaymentGatewayHost { get; set; }
        public string PaymentGatewayAPI_Key { get; set; }
        public string PaymentGatewayIdentity { get; set; }
        public double InstanceVersion { get; set; } = 1.0;
        public string AppUserFileName { get; set; } = "AppUserData.json";
        public string AppDataCaching { get; set; } = "AppDataCaching.json";
        public string AppHandOverFrom { get; set; } = string.Empty;
        public DateTime backgroundIntiated { get; set; }
        public string ZipCodeKeyboard { get; set; } = "Numeric";
        /// <summary>
        /// Matches exactly five ASCII digits: 12345 passes, while 1234 and 12a45 fail. This agrees
        /// with the ZipCodeSize and numeric keyboard defaults.
        /// </summary>
        public string ZipCodePattern { get; set; } = "^[0-9]{5}$";
        public int ZipCodeSize { get; set; } = 5;
        #endregion

        #region User
        /// <summary>
        /// Null until RegisterUser stores the server's id. Without it, LoadOrderSummary returns an
        /// empty list, GetKCOPaymentMethods returns null, and UpdateUser registers first.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Generated as a new GUID by RegisterUser when blank, then saved with the cached user
        /// data.
        /// </summary>
        public string DeviceUUID { get; set; }
        public string DeviceToken { get; set; }
        public string MobileNumber { get; set; } = string.Empty;
        public PersonalServiceModel PersonalServiceData { get; set; }
        public CustomerTokenDetails PaymentDetail { get; set; }
        public PreviousOrder PreviousOrder { get; set; }
        #endregion

        #region Shopping
        public ObservableCollection<LocationModel> LocationList { get; set; } = new ObservableCollection<LocationModel>();
        public LocationModel SelectedLocation { get; set; }
        public Service SelectedService { get; set; }
        public List<ProductCatalogResponse> CatalogDataStore { get; set; } = new List<ProductCatalogResponse>();
        public SpecialBasketModel ActivatedSpecialBasket { get; set; }
        public AddressModel DeliveryAddress { get; set; } = new AddressModel();
        public string DeliveryNote { get; set; }
        public string OrderNote { get; set; }
        public bool IsPreOrderUpdated { get; set; }

        /// <summary>
        /// Assigning a new collection replaces the object. Handlers subscribed to the old
        /// collection's changes do not see the new one.
        /// </summary>
        public ObservableCollection<CartItem> cart
        {
            get => cartItems;
            set => cartItems = value ?? new ObservableCollection<CartItem>();
        }

        public Basket Basket
        {
            get => basket;
            set => basket = value ?? new Basket();
        }
        #endregion

        /// <summary>
        /// The server's time: local time plus the offset taken from the server's last answer
        /// </summary>
        public static DateTime CurrentRemoteTime()
        {
            // Local time shifted by the last offset. With a +5 second offset, 12:00:00 locally
            // gives 12:00:05. The result keeps DateTimeKind.Local.
            return DateTime.Now + remoteTimeOffset;
        }

        /// <summary>
        /// Case-sensitive: 'M' gives "1", 'F' gives "2" and 'O' gives "3". Lower-case letters, any
        /// other character and null all give null.
        /// </summary>
        public static string GetGender(char? gender)
        {
            switch (gender)
            {
                case 'M':
                    return "1";
                case 'F':
                    return "2";
                case 'O':
                    return "3";
                default:
                    return null;
            }
        }

        #region Server calls
        public static async Task<string> GetMyIpAddress()
        {
            // Reads IpAddress from the time endpoint's answer, or null if that field is absent.
            // Like every call, it also refreshes the clock offset.
            return (string)JObject.Parse(await Send(HttpMethod.Get, "/api/time"))["IpAddress"];
        }

        public static async Task<ObservableCollection<LocationModel>> LoadLocationList()
        {
            var locations = JsonConvert.DeserializeObject<LocationListModel>(await Send(HttpMethod.Get, "/api/locations"));
            // Replaces LocationList with a new collection rather than filling the old one. A null
            // Locations array makes the constructor throw.
            Instance.LocationList = new ObservableCollection<LocationModel>(locations.Locations);
            return Instance.LocationList;
        }

        public static async Task<List<ProductCatalogResponse>> LoadCatalogData()
        {
            // Reads SelectedLocation before any request, so a null location throws there. The
            // whole list replaces CatalogDataStore.
            Instance.CatalogDataStore = JsonConvert.DeserializeObject<List<ProductCatalogResponse>>(
                await Send(HttpMethod.Get, $"/api/locations/{Instance.SelectedLocation.Id}/catalog"));
            return Instance.CatalogDataStore;
        }

        public static async Task<List<SpecialBasketModel>> LoadSpecialBaskets()
        {
            // DateParseHandling.None keeps date-like values as the raw strings the server sent.
            // Each deal's ToObject then converts them from that text, not from a DateTime Json.NET
            // already parsed while reading.
            var deals = JsonConvert.DeserializeObject<JArray>(await Send(HttpMethod.Get, $"/api/locations/{Instance.SelectedLocation.Id}/deals"),
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            return deals.Select(d =>
            {
                var deal = d.ToObject<SpecialBasketModel>();
                // After the rest of the deal is mapped, its Availability field is read separately
                // into Availabilities.
                deal.Availabilities = d["Availability"].ToObject<ObservableRangeCollection<Availability>>();
                return deal;
            }).ToList();
        }

        public static async Task<List<EasyShopModel>> LoadEasyShopOutlets()
        {
            return JsonConvert.DeserializeObject<List<EasyShopModel>>(await Send(HttpMethod.Get, "/api/easyshop"));
        }

        /// <summary>
        /// Registers the device's user (or refreshes a known one) and keeps its id in the cached user data
        /// </summary>
        public static async Task RegisterUser()
        {
            // A device id is created only when none is known. It is written to the cached user
            // data below, so later calls reuse it.
            if (string.IsNullOrWhiteSpace(Instance.DeviceUUID))
            {
                Instance.DeviceUUID = Guid.NewGuid().ToString();
            }
            // The anonymous object's property names become the JSON field names. Json.NET writes
            // null values as null, so a first registration sends UserId as null.
            var user = JObject.Parse(await Send(HttpMethod.Post, "/api/users", new
            {
                Instance.UserId,
                DeviceSerial = Instance.DeviceUUID,
                PushToken = Instance.DeviceToken,
                Phone = Instance.MobileNumber,
                Instance.PartnerId
            }));
            // The server's id replaces the local one. If the answer lacks UserId, the id becomes
            // null.
            Instance.UserId = (string)user["UserId"];
            App.AppUserData.UserId = Instance.UserId;
            App.AppUserData.DeviceSerial = Instance.DeviceUUID;
            StorageHelperServices.SetLocallyCached(App.AppUserData, Instance.AppUserFileName, true);
        }

        public static async Task UpdateUser()
        {
            // Registers first so the PUT path below has a user id.
            if (string.IsNullOrWhiteSpace(Instance.UserId))
            {
                await RegisterUser();
            }
            await Send(HttpMethod.Put, $"/api/users/{Instance.UserId}", Instance.PersonalServiceData);
        }

        public static async Task FetchTermsAgreement()
        {
            // A null UserId is sent as an empty parameter. The answer replaces
            // PersonalServiceData.
            Instance.PersonalServiceData = JsonConvert.DeserializeObject<PersonalServiceModel>(
                await Send(HttpMethod.Get, $"/api/terms?userId={Uri.EscapeDataString(Instance.UserId ?? string.Empty)}"));
        }

        /// <summary>
        /// Posts the cart (with add-ons and the activated deal), the service, time, table, address, notes and tip as an order
        /// </summary>
        public static async Task<OrderSummaryModel> PostBasket()
        {
            // Registers on every post, so the order carries a server user id and the current push
            // token.
            await RegisterUser();
            var service = Instance.SelectedService;
            var order = new
            {
                Instance.UserId,
                ServiceId = service.Id,
                DeliveryTime = service.DeliveryTime == DateTime.MinValue ? (DateTime?)null : service.DeliveryTime,
                TableNo = service.SelectedTable,
                ZIPCode = service.SelectedZIPCode,
                DeliveryAddress = service.ServiceTypeId == (int)OrderingStoreServices.ServiceType.NormalService ? Instance.DeliveryAddress : null,
                DeliveryNote = service.ServiceTypeId == (int)OrderingStoreServices.ServiceType.NormalService ? Instance.DeliveryNote : null,
                Instance.OrderNote,
                Instance.Basket.TipPercentage,
                Instance.Basket.TIPValue,
                SpecialBasketId = Instance.ActivatedSpecialBasket?.Id,
                CampaignTransactionId = Instance.ActivatedSpecialBasket?.CampaignTransactionId,
                DeviceOrderId = DateTime.Now.Ticks,
                Items = Instance.cart.Select(c => new
                {
                    c.ProductLocationId,
                    c.ProductId,
                    c.PPId,
                    c.PAId,
                    c.Name,
                    c.Quantity,
                    c.Price,
                    c.DiscountPercentage,
                    AddOns = c.Select(a => new { a.ProductLocationId, a.ProductId, a.PPId, a.Name, a.Quantity, a.Price })
                })
            };
            var summary = await LoadSummary(HttpMethod.Post, "/api/orders", order);
            // Marks summaries that come from posting or closing a payment. GetPreOrder and
            // LoadOrderDetailSummary leave this flag unset.
            summary.IsPostBasket = true;
            return summary;
        }

        public static async Task<OrderSummaryModel> ClosePayment(string paymentReference)
        {
            var summary = await LoadSummary(HttpMethod.Post, $"/api/payments/{paymentReference}/close");
            summary.IsPostBasket = true;
            return summary;
        }

        /// <summary>
        /// Consumes the pre-order and returns its state
        /// </summary>
        public static Task<OrderSummaryModel> GetPreOrder(long orderId)
        {
            // Despite its name, this posts to the order's consume path. The answer is mapped like
            // any other summary.
            return LoadSummary(HttpMethod.Post, $"/api/orders/{orderId}/consume?userId={Uri.EscapeDataString(Instance.UserId ?? string.Empty)}");
        }

        public static Task<OrderSummaryModel> LoadOrderDetailSummary(string orderId)
        {
            return LoadSummary(HttpMethod.Get, $"/api/orders/{orderId}?userId={Uri.EscapeDataString(Instance.UserId ?? string.Empty)}");
        }

        public static async Task<IEnumerable<OrderSummary>> LoadOrderSummary()
        {
            if (string.IsNullOrWhiteSpace(Instance.UserId))
            {
                return new List<OrderSummary>();
            }
            // Returns the server's DTOs unchanged, with add-ons not grouped under their products.
            return JsonConvert.DeserializeObject<List<OrderSummary>>(await Send(HttpMethod.Get, $"/api/users/{Instance.UserId}/orders"));
        }

        public static async Task<CustomerTokenDetails> GetKCOPaymentMethods()
        {
            if (string.IsNullOrWhiteSpace(Instance.UserId))
            {
                return null;
            }
            var token = await Send(HttpMethod.Get, $"/api/users/{Instance.UserId}/paymentmethods");
            // An empty or whitespace body means the user has no stored payment method.
            return string.IsNullOrWhiteSpace(token) ? null : JsonConvert.DeserializeObject<CustomerTokenDetails>(token);
        }

        public static async Task DeactivateKCOToken()
        {
            if (!string.IsNullOrWhiteSpace(Instance.UserId))
            {
                // If this call throws, the local fields below stay set, because the exception
                // leaves the method first.
                await Send(HttpMethod.Delete, $"/api/users/{Instance.UserId}/paymentmethods");
            }
            Instance.PaymentDetail = null;
            Instance.PaymentGatewayIdentity = null;
        }
        #endregion

        #region Helpers
        private static async Task<OrderSummaryModel> LoadSummary(HttpMethod method, string path, object payload = null)
        {
            // Fields are copied one to one, except ServiceCharge, which becomes text via the
            // current culture. For example, 2.5 becomes "2,5" where the comma is the decimal
            // separator.
            var ord = JsonConvert.DeserializeObject<OrderSummary>(await Send(method, path, payload));
            var summary = new OrderSummaryModel
            {
                OrderId = ord.OrderId,
                DominoOrderNr = ord.DominoOrderNr,
                TableNr = ord.TableNr,
                OrderValue = ord.OrderValue,
                TipValue = ord.TipValue,
                TotalValue = ord.TotalValue,
                ServiceCharge = ord.ServiceCharge.ToString(),
                OrderedDateTime = ord.OrderedDateTime,
                DeliveryDateTime = ord.DeliveryTime,
                PartnerLocation = ord.PartnerLocation,
                PartnerLocationId = ord.PartnerLocationId,
                ServiceTypeId = ord.ServiceTypeId,
                OrderType = ord.OrderType,
                OrderStatus = ord.OrderStatus,
                PaymentStatus = ord.PaymentStatus,
                FailedProductsMessage = ord.FailedProductsMessage,
                DeviceOrderId = ord.DeviceOrderId,
                PaymentReference = ord.PaymentReference,
                AuthenticationUrl = ord.AuthenticationUrl
            };
            // Top-level lines are products with a null SelectedParentId. For example, A(Id 1),
            // B(parent 1), C(parent 1) and D(Id 4) give two lines: A with B and C, and D with
            // none.
            foreach (var product in ord.Products.Where(p => p.SelectedParentId == null))
            {
                var line = new ProductSummaryModel
                {
                    Id = product.Id,
                    Name = product.Name,
                    Quantity = product.Quantity,
                    Price = product.Price,
                    DiscountedPercentage = product.DiscountedPercentage,
                    IsFailed = product.IsFailed
                };
                // Only direct children of a top-level product are attached. An add-on whose parent
                // is missing, or is itself an add-on, is dropped. The server's order is kept.
                foreach (var child in ord.Products.Where(p => p.SelectedParentId == product.Id))
                {
                    line.Add(new ChildSummaryModel
                    {
                        Id = child.Id,
                        Name = child.Name,
                        Quantity = child.Quantity,
                        Price = child.Price,
                        DiscountedPercentage = child.DiscountedPercentage,
                        IsFailed = child.IsFailed,
                        SelectedParentId = child.SelectedParentId
                    });
                }
                summary.Add(line);
            }
            return summary;
        }

        /// <summary>
        /// Calls the server with the app's keys; keeps the server's time offset; a failed call throws with the server's message
        /// </summary>
        private static async Task<string> Send(HttpMethod method, string path, object payload = null)
        {
            // Host and path are joined by plain concatenation, so a Host ending in a slash yields
            // a double slash before the path.
            var request = new HttpRequestMessage(method, Instance.Host + path);
            // Null keys are sent as empty header values.
            request.Headers.Add("API_Key", Instance.API_Key ?? string.Empty);
            request.Headers.Add("Auth_Key", Instance.Auth_Key ?? string.Empty);
            if (payload != null)
            {
                // Serialized as UTF-8 JSON. Calls without a payload send no body.
                request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
            }
            using (var response = await client.SendAsync(request))
            {
                // Only this exact format is accepted: four-digit year through milliseconds, with
                // no zone. Only the first value is read, and any other text keeps the previous
                // offset. This runs before the status check, so failed responses update the offset
                // too.
                if (response.Headers.TryGetValues("X-Server-Time", out var values)
                    && DateTime.TryParseExact(values.First(), "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime serverTime))
                {
                    remoteTimeOffset = serverTime - DateTime.Now;
                }
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // Callers see the server's body as the message, or the reason phrase when the
                    // body is blank.
                    throw new HttpRequestException(string.IsNullOrWhiteSpace(body) ? response.ReasonPhrase : body);
                }
                // The body is returned as is and may be empty.
                return body;
            }
        }
        #endregion
    }
}
