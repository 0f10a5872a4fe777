/*
 * Models a placed order as nested lines: OrderSummaryModel derives from
 * BaseCollection<ProductSummaryModel>, which derives from BaseCollection<ChildSummaryModel>. All
 * properties are plain auto-properties, so none raises change notification after it is set. The
 * empty constructors do no setup.
 */
using System;
using MvvmHelpers;

namespace TELVETO.Model
{
    public class OrderSummaryModel : BaseCollection<ProductSummaryModel>
    {
        public OrderSummaryModel()
        {
        }

        public long OrderId { get; set; }

        public string DominoOrderNr { get; set; }

        public string TableNr { get; set; }

        public decimal OrderValue { get; set; }

        public decimal TotalValue { get; set; }

        public decimal TipValue { get; set; }

        /// <summary>
        /// Both timestamps are nullable, so an order can lack either without a placeholder date.
        /// </summary>
        public DateTime? OrderedDateTime { get; set; }

        public DateTime? DeliveryDateTime { get; set; }

        /// <summary>
        /// ServiceCharge is a string here, while Basket.ServiceCharge is decimal?, so moving
        /// between them needs conversion.
        /// </summary>
        public string ServiceCharge { get; set; }

        public string PartnerLocation { get; set; }

        public int PartnerLocationId { get; set; }

        public int ServiceTypeId { get; set; }

        /// <summary>
        /// OrderType is long here but int in Basket.
        /// </summary>
        public long OrderType { get; set; }

        public string ErrorMessage { get; set; }

        public string LocationNameDateTime { get; set; }

        public string FirstProduct { get; set; }

        public bool IsMyOrder { get; set; }

        public int PaymentStatus { get; set; }

        public bool OrderCompleted { get; set; }

        public int OrderStatus { get; set; }

        public string AuthenticationUrl { get; set; }

        public string PaymentReference { get; set; }

        public string FailedProductsMessage { get; set; }

        public bool IsPostBasket { get; set; }

        /// <summary>
        /// Nullable, so null means no device-side id was assigned.
        /// </summary>
        public long? DeviceOrderId { get; set; }        
    }

    public class ProductSummaryModel : BaseCollection<ChildSummaryModel>
    {
        public ProductSummaryModel()
        {
        }

        public long Id { get; set; }

        public string Name { get; set; }

        public int Quantity { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// Decimal here, while CartItem.DiscountPercentage is double.
        /// </summary>
        public decimal DiscountedPercentage { get; set; }

        public bool IsFailed { get; set; }

        public int ParentId { get; set; }

        /// <summary>
        /// A nullable long, unlike the int SelectedParent on CartItem and AddOnItem.
        /// </summary>
        public long? SelectedParentId { get; set; }
    }

    public class ChildSummaryModel : ObservableObject
    {
        public ChildSummaryModel()
        {
        }

        public long Id { get; set; }

        public string Name { get; set; }

        public int Quantity { get; set; }

        public decimal Price { get; set; }

        public decimal DiscountedPercentage { get; set; }

        public bool IsFailed { get; set; }

        public long? SelectedParentId { get; set; }
    }
}
