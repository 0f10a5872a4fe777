// Stand-in for the partner's REST server: the endpoints TELVETO's DataHelperServices calls, the payment page its
// BasketPage WebView shows, receipts and product images. Run it (http://127.0.0.1:5080) or start it in-process.
using System.Globalization;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Json;

namespace TelvetoApi;

public static class Program
{
    public static void Main(string[] args) => TelvetoServer.Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080").WaitForShutdown();
}

public static class TelvetoServer
{
    static readonly JsonSerializerOptions json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null, ReadCommentHandling = JsonCommentHandling.Skip };

    /// <summary>The state of the server started last.</summary>
    public static Store Store { get; private set; }

    public static WebApplication Start(string url = "http://127.0.0.1:5080", string seedPath = null)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")), json);
        var store = Store = new Store(seed);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = typeof(TelvetoServer).Assembly.GetName().Name, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.Configure<JsonOptions>(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        app.Urls.Add(url);

        // Every answer carries the server's time (the app keeps its offset); /api needs the partner's keys.
        app.Use(async (ctx, next) =>
        {
            ctx.Response.Headers["X-Server-Time"] = Clock.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (ctx.Request.Path.StartsWithSegments("/api") &&
                (ctx.Request.Headers["API_Key"] != seed.Partner.ApiKey || ctx.Request.Headers["Auth_Key"] != seed.Partner.AuthKey))
            {
                ctx.Response.StatusCode = 401;
                await ctx.Response.WriteAsync("Invalid API key");
                return;
            }
            await next();
        });

        static string Host(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";
        static IResult Error(int status, string message) => Results.Text(message, "text/plain", statusCode: status);
        Order OrderOf(long orderId, string userId) => store.Orders.TryGetValue(orderId, out var o) && o.UserId == userId ? o : null;

        app.MapGet("/api/time", (HttpContext ctx) => new { ServerTime = Clock.Now, IpAddress = ctx.Connection.RemoteIpAddress?.ToString() });

        app.MapGet("/api/locations", () => new
        {
            Locations = seed.Locations.Select(l => new
            {
                l.Id, l.Name, address = l.Address, zip = l.ZipCode, lat = l.Latitude, lon = l.Longitude, mail = l.Email, tel = l.Telephone,
                openingtime = l.OpeningTimes, IsOpen = l.Active && l.Services.Any(s => s.IsOpen), IsLocOpen = l.Active,
                Services = l.Services.Select(s => new { s.Id, s.DisplayName, s.ServiceTypeId, s.PreparationTime, IsOpen = l.Active && s.IsOpen, s.Configuration })
            })
        });

        app.MapGet("/api/locations/{id:long}/catalog", (long id) => seed.Locations.FirstOrDefault(l => l.Id == id) is { } l
            ? Results.Ok(l.Services.Where(s => Store.CatalogOf(l, s) != null).Select(s => new { ServiceType = s.Id, Store.CatalogOf(l, s).Category }))
            : Error(404, "Unknown location"));

        app.MapGet("/api/locations/{id:long}/deals", (long id) => seed.Locations.FirstOrDefault(l => l.Id == id) is { } l
            ? Results.Ok(l.Deals) : Error(404, "Unknown location"));

        app.MapGet("/api/easyshop", () => seed.Locations.Select(l => new
        {
            id = l.Id, name = l.Name, address = l.Address, zip = l.ZipCode, lat = l.Latitude, @long = l.Longitude, email = l.Email, phone = l.Telephone,
            isopened = l.Active && l.Services.Any(s => s.IsOpen),
            services = l.Services.Select(s => new
            {
                id = s.Id, displayname = s.DisplayName, servicetypeid = s.ServiceTypeId, preparationtime = s.PreparationTime, isopen = l.Active && s.IsOpen,
                starts = HoursOf(s.Configuration.OperationHours.Opening), ends = HoursOf(s.Configuration.OperationHours.Closing),
                holidays = s.Configuration.HolidaySchedule, availablezone = s.Configuration.AvailabilityZone.Select(int.Parse), tables = s.Configuration.Tables,
                preparationplan = s.Configuration.OperationHours.PreparationPlan.Select(p => new { maxcount = p.MaxCount, time = p.Time }),
                charges = s.Configuration.ServiceCharge, defaulttip = s.Configuration.DefaultTIP
            })
        }));

        app.MapPost("/api/users", (UserIn u) => new { store.Register(u).UserId });

        app.MapPut("/api/users/{userId}", (string userId, PersonalIn p) =>
        {
            store.UpdateDetails(store.Register(new UserIn { UserId = userId }), p);
            return Results.NoContent();
        });

        app.MapGet("/api/terms", (string userId) =>
        {
            var user = userId != null && store.Users.TryGetValue(userId, out var u) ? u : new User();
            return new
            {
                user.Gender, user.BirthDay, user.NameDay, user.WeddingDay,
                UserTerms = seed.Terms.Select(t => new
                {
                    t.Id, t.Name, t.TypeId, IsAccept = user.AcceptedTerms.ContainsKey(t.Id),
                    AcceptedOn = user.AcceptedTerms.TryGetValue(t.Id, out var on) ? on : (DateTime?)null
                })
            };
        });

        app.MapPost("/api/orders", (BasketIn b, HttpContext ctx) =>
            store.PlaceOrder(b, out var error) is { } o ? Results.Ok(store.Summary(o, Host(ctx))) : Error(400, error));

        app.MapPost("/api/payments/{reference}/close", (string reference, HttpContext ctx) =>
        {
            var o = store.Orders.Values.FirstOrDefault(x => x.PaymentReference == reference);
            if (o == null)
                return Error(404, "Unknown payment");
            store.ClosePayment(o);
            return Results.Ok(store.Summary(o, Host(ctx)));
        });

        app.MapGet("/api/users/{userId}/orders", (string userId, HttpContext ctx) =>
            store.Orders.Values.Where(o => o.UserId == userId).OrderByDescending(o => o.OrderedDateTime).Select(o => store.Summary(o, Host(ctx))).ToList());

        app.MapGet("/api/orders/{orderId:long}", (long orderId, string userId, HttpContext ctx) =>
            OrderOf(orderId, userId) is { } o ? Results.Ok(store.Summary(o, Host(ctx))) : Error(404, "Unknown order"));

        app.MapPost("/api/orders/{orderId:long}/consume", (long orderId, string userId, HttpContext ctx) =>
        {
            var o = OrderOf(orderId, userId);
            if (o == null)
                return Error(404, "Unknown order");
            store.ConsumePreOrder(o);
            return Results.Ok(store.Summary(o, Host(ctx)));
        });

        app.MapGet("/api/users/{userId}/paymentmethods", (string userId) =>
            store.Users.TryGetValue(userId, out var u) && u.PaymentMethod != null ? Results.Ok(u.PaymentMethod) : Results.NoContent());

        app.MapDelete("/api/users/{userId}/paymentmethods", (string userId) =>
        {
            if (store.Users.TryGetValue(userId, out var u))
                u.PaymentMethod = null;
            return Results.NoContent();
        });

        // The payment gateway's page: the form only submits the payment; it is paid when Payments.Approve says so.
        app.MapGet("/payment/{orderId:long}", (long orderId) =>
        {
            if (!store.Orders.TryGetValue(orderId, out var o))
                return Error(404, "Unknown order");
            var state = o.PaymentStatus == 2 ? "Paid" : o.PaymentClosed ? "Closed" : o.PaymentSubmitted ? "Submitted, awaiting approval" : "Awaiting payment";
            return Results.Content($"<html><body><h1>Pay {WebUtility.HtmlEncode(o.Location.Name)}</h1><p>Order {o.OrderId}: {o.TotalValue:0.00} SEK</p><p>{state}</p>" +
                $"<form action=\"/confirm\" method=\"get\"><input type=\"hidden\" name=\"orderId\" value=\"{o.OrderId}\"/>" +
                "<input name=\"card\" placeholder=\"Card number\"/><input name=\"expiry\" placeholder=\"MM/YY\"/><button>Pay</button></form>" +
                $"<p><a href=\"https://app.bankid.com/?autostarttoken={o.PaymentReference}\">Pay with BankID</a></p></body></html>", "text/html");
        });

        app.MapGet("/confirm", (long orderId, string card, string expiry) =>
        {
            if (!store.Orders.TryGetValue(orderId, out var o))
                return Error(404, "Unknown order");
            lock (store)
            {
                if (!o.PaymentClosed)
                    o.PaymentSubmitted = true;
                var digits = new string((card ?? "").Where(char.IsDigit).ToArray());
                if (digits.Length >= 12 && store.Users.TryGetValue(o.UserId, out var u))
                    u.PaymentMethod = new Dictionary<string, object>
                    {
                        ["payment_method_type"] = "card", ["status"] = "ACTIVE",
                        ["card"] = new Dictionary<string, string>
                        {
                            ["brand"] = digits[0] == '4' ? "VISA" : digits[0] == '5' ? "MASTERCARD" : "CARD",
                            ["masked_number"] = new string('*', digits.Length - 4) + digits[^4..], ["expiry_date"] = expiry
                        }
                    };
            }
            // the gateway then returns to the app's return address (BasketPage intercepts it)
            return Results.Content($"<html><body><p>Payment for order {o.OrderId} submitted.</p><p><a href=\"https://dev.cylevo.com/klarna/return?orderId={o.OrderId}" +
                $"&klarna_pgw_state={(o.PaymentStatus == 2 ? "success" : "failure")}\">Back to the shop</a></p></body></html>", "text/html");
        });

        app.MapGet("/Handlers/ReceiptHandler.ashx", (long orderid, string userId) =>
            OrderOf(orderid, userId) is { } o && (o.PaymentStatus == 2 || o.PaymentStatus == 4)
                ? Results.Text(store.Receipt(o), "text/plain") : Error(404, "No receipt"));

        app.MapGet("/Handlers/ImageHandler.ashx", (int id) =>
            seed.Locations.SelectMany(l => l.Catalogs).SelectMany(c => c.Category).SelectMany(c => c.SubCategory).SelectMany(s => s.Products).Any(p => p.PId == id && p.ImgVer > 0)
                ? Results.Bytes(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="), "image/png")
                : Error(404, "No image"));

        app.MapGet("/Pages/{name}", (string name) =>
            seed.Pages.TryGetValue(name, out var page) ? Results.Content($"<html><body>{page}</body></html>", "text/html") : Error(404, "No page"));

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    static TimeSpan HoursOf(string hhmm) => new(int.Parse(hhmm[..2]), int.Parse(hhmm[2..4]), 0);
}
