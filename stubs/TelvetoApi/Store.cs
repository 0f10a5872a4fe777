// Stand-in for the partner's REST server: the seed (locations, catalogues, deals, terms) and the state kept in memory
// (users, orders, payments), with the pricing of a posted basket.
using System.Globalization;
using System.Text.Json.Serialization;

namespace TelvetoApi;

#region Seed
public class Seed
{
    public Partner Partner { get; set; }
    public List<Term> Terms { get; set; } = new();
    public Dictionary<string, string> Pages { get; set; } = new();
    public List<Location> Locations { get; set; } = new();
}

public class Partner { public int Id { get; set; } public string ApiKey { get; set; } public string AuthKey { get; set; } }

public class Term { public int Id { get; set; } public int TypeId { get; set; } public string Name { get; set; } }

public class Location
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string ZipCode { get; set; }
    public string Latitude { get; set; }
    public string Longitude { get; set; }
    public string Email { get; set; }
    public string Telephone { get; set; }
    public string OpeningTimes { get; set; }
    public bool Active { get; set; }
    public List<Service> Services { get; set; } = new();
    public List<Catalog> Catalogs { get; set; } = new();
    public List<Deal> Deals { get; set; } = new();
}

public class Service
{
    public int Id { get; set; }
    public string DisplayName { get; set; }
    public int ServiceTypeId { get; set; }
    public int PreparationTime { get; set; }
    public bool IsOpen { get; set; }
    public Configuration Configuration { get; set; }
}

public class Configuration
{
    public OperationHour OperationHours { get; set; }
    public List<string> Tables { get; set; } = new();
    public int? ServiceCharge { get; set; }
    public int DefaultTIP { get; set; }
    public List<string> HolidaySchedule { get; set; } = new();
    public List<string> AvailabilityZone { get; set; } = new();
    public PreOrderHours PreOrder { get; set; }
    public TimeSpan DeliveryTime { get; set; }
}

public class OperationHour
{
    public string Opening { get; set; }
    public string Closing { get; set; }
    public int PreparationTime { get; set; }
    public List<PlanStep> PreparationPlan { get; set; } = new();
}

public class PlanStep { public int MaxCount { get; set; } public int Time { get; set; } }

public class PreOrderHours { public TimeSpan OpeningTime { get; set; } public TimeSpan ClosingTime { get; set; } public int WaitTime { get; set; } }

public class Catalog { public List<int> Services { get; set; } = new(); public List<CatalogCategory> Category { get; set; } = new(); }

public class CatalogCategory
{
    public int CategoryId { get; set; }
    public string CategoryName { get; set; }
    public List<Avail> CategoryAvailability { get; set; } = new();
    public List<CatalogSubCategory> SubCategory { get; set; } = new();
}

public class CatalogSubCategory { public int SubCategoryId { get; set; } public string SubCategoryName { get; set; } public List<Product> Products { get; set; } = new(); }

public class Product
{
    public int PLId { get; set; }
    public int PId { get; set; }
    public long PPId { get; set; }
    public string Name { get; set; }
    public decimal BP { get; set; }
    public int ImgVer { get; set; }
    public string Desc { get; set; }
    public bool IStk { get; set; }
    public bool PrepTime { get; set; }
    public List<Avail> PA { get; set; } = new();
    public List<AddOnGroup> CProds { get; set; }
}

/// <summary>Time window of a category, or of a product's sale at price AP (the app sells a product only inside one): AT 1 daily, 2 on the weekdays in AO; only the times of VF/VT count.</summary>
public class Avail
{
    public int AT { get; set; }
    public string AO { get; set; }
    public string VF { get; set; }
    public string VT { get; set; }
    public long ID { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public decimal? AP { get; set; }

    public bool IsValidAt(DateTime t)
    {
        if (AT == 2 && !Days(AO).Contains(t.DayOfWeek.ToString().ToLowerInvariant()))
            return false;
        return t.TimeOfDay >= Parse(VF).TimeOfDay && t.TimeOfDay <= Parse(VT).TimeOfDay;
    }

    internal static DateTime Parse(string s) => DateTime.ParseExact(s, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    internal static string[] Days(string s) => (s ?? "").Split(',').Select(d => d.Trim().ToLowerInvariant()).ToArray();
}

public class AddOnGroup { public int CCId { get; set; } public string CCName { get; set; } public List<AddOn> Items { get; set; } = new(); }

public class AddOn { public string CName { get; set; } public int CPId { get; set; } public int CPLId { get; set; } public long CPPId { get; set; } public decimal CBP { get; set; } }

public class Deal
{
    public long Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string X { get; set; }
    public string Y { get; set; }
    public int RuleId { get; set; }
    public int NotifyType { get; set; }
    public string Category { get; set; }
    public long? CampaignTransactionId { get; set; }
    public List<DealAvailability> Availability { get; set; } = new();

    /// <summary>Type 1: every day from ValidFrom to ValidTo within their times; type 2: the same on the weekdays in AvailabileOn.</summary>
    public bool IsValidAt(DateTime t) => Availability.Any(a =>
    {
        DateTime from = Avail.Parse(a.ValidFrom), to = Avail.Parse(a.ValidTo);
        return t.Date >= from.Date && t.Date <= to.Date && t.TimeOfDay >= from.TimeOfDay && t.TimeOfDay <= to.TimeOfDay
            && (a.AvailabilityType != 2 || Avail.Days(a.AvailabileOn).Contains(t.DayOfWeek.ToString().ToLowerInvariant()));
    });
}

public class DealAvailability
{
    public long Id { get; set; }
    public int AvailabilityType { get; set; }
    public string AvailabileOn { get; set; }
    public string ValidFrom { get; set; }
    public string ValidTo { get; set; }
}
#endregion

#region Requests
public class UserIn { public string UserId { get; set; } public string DeviceSerial { get; set; } public string PushToken { get; set; } public string Phone { get; set; } }

public class TermIn { public int Id { get; set; } public bool IsAccept { get; set; } public DateTime? AcceptedOn { get; set; } }

public class PersonalIn
{
    public string Gender { get; set; }
    public DateTime? BirthDay { get; set; }
    public DateTime? NameDay { get; set; }
    public DateTime? WeddingDay { get; set; }
    public List<TermIn> UserTerms { get; set; } = new();
}

public class AddressIn
{
    public string Name { get; set; }
    public string StreetName { get; set; }
    public string DoorCode { get; set; }
    public string FloorNo { get; set; }
    public string ZIPCode { get; set; }
    public string HomePhone { get; set; }
}

public class BasketIn
{
    public string UserId { get; set; }
    public int ServiceId { get; set; }
    public DateTime? DeliveryTime { get; set; }
    public string TableNo { get; set; }
    public string ZIPCode { get; set; }
    public AddressIn DeliveryAddress { get; set; }
    public string DeliveryNote { get; set; }
    public string OrderNote { get; set; }
    public int TipPercentage { get; set; }
    public long? SpecialBasketId { get; set; }
    public long? DeviceOrderId { get; set; }
    public List<ItemIn> Items { get; set; } = new();
}

public class ItemIn { public int ProductLocationId { get; set; } public long? PAId { get; set; } public int Quantity { get; set; } public List<AddOnIn> AddOns { get; set; } = new(); }

public class AddOnIn { public int ProductLocationId { get; set; } public int Quantity { get; set; } }
#endregion

#region State
public class User
{
    public string UserId, DeviceSerial, PushToken, Phone, Gender;
    public DateTime? BirthDay, NameDay, WeddingDay;
    public Dictionary<int, DateTime> AcceptedTerms = new();
    public object PaymentMethod;
}

public class Line
{
    public long Id { get; set; }
    public int PLId;
    public string Name { get; set; }
    public int Quantity { get; set; }
    public decimal Price { get; set; }
    public decimal DiscountedPercentage { get; set; }
    public bool IsFailed { get; set; }
    public long? SelectedParentId { get; set; }
    [JsonIgnore]
    public decimal Value => Math.Round(Price * (100 - DiscountedPercentage) / 100, 2) * Quantity;
}

public class Order
{
    public long OrderId;
    public string UserId, PaymentReference, DominoOrderNr, TableNr, OrderNote, DeliveryNote;
    public Location Location;
    public Service Service;
    public DateTime OrderedDateTime;
    public DateTime? DeliveryTime;
    public AddressIn DeliveryAddress;
    public decimal OrderValue, TipValue, ServiceCharge;
    public int OrderStatus = 100, PaymentStatus = 1;
    public bool PaymentSubmitted, PaymentClosed;
    public long? DeviceOrderId;
    public List<Line> Lines = new();
    public decimal TotalValue => OrderValue + TipValue + ServiceCharge;
}
#endregion

public class Store
{
    public readonly Seed Seed;
    public readonly Dictionary<string, User> Users = new();
    public readonly Dictionary<long, Order> Orders = new();
    long nextOrderId = 1000, nextLineId = 1;
    int nextKitchenNr = 1;

    public Store(Seed seed) => Seed = seed;

    public (Location, Service) FindService(int serviceId) =>
        Seed.Locations.SelectMany(l => l.Services.Select(s => (l, s))).FirstOrDefault(x => x.s.Id == serviceId);

    public static Catalog CatalogOf(Location l, Service s) => l.Catalogs.FirstOrDefault(c => c.Services.Contains(s.Id));

    public User Register(UserIn u)
    {
        lock (this)
        {
            var id = string.IsNullOrWhiteSpace(u.UserId) ? Guid.NewGuid().ToString("N") : u.UserId;
            if (!Users.TryGetValue(id, out var user))
                Users[id] = user = new User { UserId = id };
            user.DeviceSerial = u.DeviceSerial ?? user.DeviceSerial;
            user.PushToken = u.PushToken ?? user.PushToken;
            user.Phone = string.IsNullOrWhiteSpace(u.Phone) ? user.Phone : u.Phone;
            return user;
        }
    }

    public void UpdateDetails(User user, PersonalIn p)
    {
        lock (this)
        {
            user.Gender = p.Gender;
            user.BirthDay = p.BirthDay;
            user.NameDay = p.NameDay;
            user.WeddingDay = p.WeddingDay;
            foreach (var t in p.UserTerms.Where(t => t != null && Seed.Terms.Any(s => s.Id == t.Id)))
            {
                if (!t.IsAccept)
                    user.AcceptedTerms.Remove(t.Id);
                else if (!user.AcceptedTerms.ContainsKey(t.Id))
                    user.AcceptedTerms[t.Id] = t.AcceptedOn ?? Clock.Now;
            }
        }
    }

    /// <summary>Prices the basket from the catalogue (discount, add-ons, deal, tip, service charge) and stores the order awaiting payment.</summary>
    public Order PlaceOrder(BasketIn b, out string error)
    {
        lock (this)
            return Place(b, out error);
    }

    Order Place(BasketIn b, out string error)
    {
        error = null;
        var now = Clock.Now;
        var (location, service) = FindService(b.ServiceId);
        var catalog = service == null ? null : CatalogOf(location, service);
        var products = catalog?.Category.SelectMany(c => c.SubCategory).SelectMany(s => s.Products).ToList();
        if (b.UserId == null || !Users.ContainsKey(b.UserId)) error = "Unknown user";
        else if (catalog == null || !location.Active || !service.IsOpen) error = "The service is not open for orders";
        else if (b.Items.Count == 0 || b.Items.Any(i => i.Quantity < 1)) error = "The basket is empty";
        else if (service.ServiceTypeId == 1 && service.Configuration.Tables.Count > 0 && !service.Configuration.Tables.Contains(b.TableNo ?? ""))
            error = "Unknown table " + b.TableNo;
        else if (service.ServiceTypeId == 3 && !service.Configuration.AvailabilityZone.Contains(b.ZIPCode ?? ""))
            error = "No delivery to " + b.ZIPCode;
        if (error != null)
            return null;

        var order = new Order
        {
            UserId = b.UserId, Location = location, Service = service, OrderedDateTime = now, DeliveryTime = b.DeliveryTime,
            TableNr = service.ServiceTypeId == 1 ? b.TableNo : null, DeliveryAddress = service.ServiceTypeId == 3 ? b.DeliveryAddress : null,
            DeliveryNote = b.DeliveryNote, OrderNote = b.OrderNote, DeviceOrderId = b.DeviceOrderId,
            ServiceCharge = service.Configuration.ServiceCharge ?? 0, PaymentReference = Guid.NewGuid().ToString("N")
        };
        var mains = new List<Line>();
        foreach (var item in b.Items)
        {
            var p = products.FirstOrDefault(x => x.PLId == item.ProductLocationId);
            if (p == null || !p.IStk)
            {
                error = p == null ? "Unknown product " + item.ProductLocationId : p.Name + " is not available";
                return null;
            }
            var discount = p.PA.FirstOrDefault(a => a.ID == item.PAId && a.AP.HasValue && (a.IsValidAt(now) || (b.DeliveryTime.HasValue && a.IsValidAt(b.DeliveryTime.Value))));
            var line = new Line { Id = nextLineId++, PLId = p.PLId, Name = p.Name, Quantity = item.Quantity, Price = discount?.AP ?? p.BP };
            mains.Add(line);
            order.Lines.Add(line);
            foreach (var a in item.AddOns)
            {
                var addOn = p.CProds?.SelectMany(g => g.Items).FirstOrDefault(x => x.CPLId == a.ProductLocationId);
                if (addOn == null)
                {
                    error = "Unknown add-on " + a.ProductLocationId + " for " + p.Name;
                    return null;
                }
                order.Lines.Add(new Line { Id = nextLineId++, PLId = addOn.CPLId, Name = addOn.CName, Quantity = Math.Max(a.Quantity, 1), Price = addOn.CBP, SelectedParentId = line.Id });
            }
        }
        var deal = location.Deals.FirstOrDefault(d => d.Id == b.SpecialBasketId);
        if (deal != null && deal.IsValidAt(now))
            ApplyDeal(deal, mains, order.Lines);
        order.OrderValue = order.Lines.Sum(l => l.Value);
        order.TipValue = Convert.ToDecimal(Math.Round((double)order.OrderValue * b.TipPercentage / 100.0));
        order.OrderId = nextOrderId++;
        Orders[order.OrderId] = order;
        return order;
    }

    /// <summary>The deal rules as the app applies them: 2 = Y% off the X products, 3 = of X buy Y[0] different pay Y[1]
    /// (the cheapest lines free), 4 = product Y free when the rest reaches X; 1 changes no price.</summary>
    static void ApplyDeal(Deal deal, List<Line> mains, List<Line> all)
    {
        if (string.IsNullOrWhiteSpace(deal.X))
            return;
        switch (deal.RuleId)
        {
            case 2:
                {
                    var eligible = deal.X.Split(',').Select(int.Parse).ToList();
                    foreach (var l in mains.Where(l => eligible.Contains(l.PLId)))
                        l.DiscountedPercentage = decimal.Parse(deal.Y, CultureInfo.InvariantCulture);
                    break;
                }
            case 3:
                {
                    var eligible = deal.X.Split(',').Select(int.Parse).ToList();
                    var counts = deal.Y.Split(',').Select(int.Parse).ToList();
                    var lines = mains.Where(l => eligible.Contains(l.PLId)).ToList();
                    if (lines.Select(l => l.PLId).Distinct().Count() >= counts[0])
                        foreach (var l in lines.OrderBy(l => l.Price).Take(counts[0] - counts[1]))
                            l.DiscountedPercentage = 100;
                    break;
                }
            case 4:
                {
                    int freePLId = int.Parse(deal.Y);
                    var free = mains.FirstOrDefault(l => l.PLId == freePLId);
                    var rest = all.Where(l => l != free && l.SelectedParentId != free?.Id).Sum(l => l.Value);
                    if (free != null && rest >= decimal.Parse(deal.X, CultureInfo.InvariantCulture))
                        free.DiscountedPercentage = 100;
                    break;
                }
        }
    }

    public bool Approve(long orderId)
    {
        lock (this)
        {
            if (!Orders.TryGetValue(orderId, out var o) || o.PaymentStatus != 1 || o.PaymentClosed)
                return false;
            o.PaymentStatus = 2;
            o.OrderStatus = o.Service.ServiceTypeId == 5 ? 100 : 101;
            o.DominoOrderNr = (nextKitchenNr++).ToString();
            return true;
        }
    }

    /// <summary>Closes the payment window: an unpaid order is rejected (payment tried, gateway refused: 0) or cancelled (never tried: -1).</summary>
    public void ClosePayment(Order o)
    {
        lock (this)
        {
            if (o.PaymentStatus == 1)
            {
                o.PaymentStatus = o.PaymentSubmitted ? 0 : -1;
                o.OrderStatus = o.PaymentSubmitted ? 102 : 120;
            }
            o.PaymentClosed = true;
        }
    }

    /// <summary>Consumes a paid pre-order between the pre-order opening and the service's closing time of its day.</summary>
    public void ConsumePreOrder(Order o)
    {
        var pre = o.Service.Configuration.PreOrder;
        var closing = o.Service.Configuration.OperationHours.Closing;
        var day = o.OrderedDateTime.Date;
        var now = Clock.Now;
        lock (this)
        {
            if (o.Service.ServiceTypeId == 5 && o.OrderStatus == 100 && o.PaymentStatus == 2 && pre != null
                && now >= day + pre.OpeningTime && now <= day.AddHours(int.Parse(closing[..2])).AddMinutes(int.Parse(closing[2..4])))
                o.OrderStatus = 101;
        }
    }

    public object Summary(Order o, string host) => new
    {
        o.OrderId, o.DominoOrderNr, o.TableNr, o.OrderValue, o.TipValue, o.TotalValue, o.ServiceCharge,
        o.OrderedDateTime, o.DeliveryTime, PartnerLocation = o.Location.Name, PartnerLocationId = o.Location.Id,
        ServiceTypeId = o.Service.Id, OrderType = o.Service.ServiceTypeId, o.OrderStatus, o.PaymentStatus,
        FailedProductsMessage = "", o.DeviceOrderId, o.PaymentReference,
        AuthenticationUrl = o.PaymentStatus == 1 && !o.PaymentClosed ? $"{host}/payment/{o.OrderId}" : null,
        Products = o.Lines
    };

    public string Receipt(Order o)
    {
        var text = new System.Text.StringBuilder();
        text.AppendLine(o.Location.Name).AppendLine(o.Location.Address).AppendLine();
        text.AppendLine($"Order {o.OrderId}  {o.Service.DisplayName}  {o.OrderedDateTime:yyyy-MM-dd HH:mm}");
        if (o.DominoOrderNr != null) text.AppendLine("Order number " + o.DominoOrderNr);
        if (o.TableNr != null) text.AppendLine("Table " + o.TableNr);
        if (o.DeliveryTime.HasValue) text.AppendLine($"Time {o.DeliveryTime:yyyy-MM-dd HH:mm}");
        text.AppendLine();
        foreach (var l in o.Lines)
            text.AppendLine($"{(l.SelectedParentId.HasValue ? "  + " : "")}{l.Quantity} x {l.Name}{(l.DiscountedPercentage > 0 ? $" (-{l.DiscountedPercentage:0.##}%)" : "")}  {l.Value:0.00}");
        text.AppendLine().AppendLine($"Order value  {o.OrderValue:0.00}").AppendLine($"Tip  {o.TipValue:0.00}");
        if (o.ServiceCharge > 0) text.AppendLine($"Service charge  {o.ServiceCharge:0.00}");
        text.AppendLine($"Total  {o.TotalValue:0.00}").AppendLine(o.PaymentStatus == 4 ? "Refunded" : "Paid");
        return text.ToString();
    }
}
