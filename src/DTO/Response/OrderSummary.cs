/*
 * Carries one order as the server sends it. LoadOrderSummary returns these objects as they are,
 * while LoadSummary copies each field into an OrderSummaryModel and regroups the flat Products
 * list into products with their add-ons. No property has a JSON attribute, so Json.NET matches
 * each property to the server's field of the same name, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace TELVETO.DTO.Response
{
    /// <summary>
    /// An order as the server reports it; add-ons are products whose SelectedParentId is their product's Id
    /// </summary>
    public class OrderSummary
    {
        public long OrderId { get; set; }

        public string DominoOrderNr { get; set; }

        public string TableNr { get; set; }

        public decimal OrderValue { get; set; }

        public decimal TipValue { get; set; }

        public decimal TotalValue { get; set; }

        public decimal ServiceCharge { get; set; }

        /// <summary>
        /// Nullable, so a missing or null time stays null rather than becoming DateTime.MinValue.
        /// </summary>
        public DateTime? OrderedDateTime { get; set; }

        public DateTime? DeliveryTime { get; set; }

        public string PartnerLocation { get; set; }

        public int PartnerLocationId { get; set; }

        public int ServiceTypeId { get; set; }

        public long OrderType { get; set; }

        public int OrderStatus { get; set; }

        public int PaymentStatus { get; set; }

        public string FailedProductsMessage { get; set; }

        public long? DeviceOrderId { get; set; }

        public string PaymentReference { get; set; }

        public string AuthenticationUrl { get; set; }

        /// <summary>
        /// Flat list holding top-level products and add-ons together. LoadSummary reads it without
        /// a null check, so an order with no Products field makes that call throw.
        /// </summary>
        public List<OrderedProduct> Products { get; set; }
    }

    public class OrderedProduct
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int Quantity { get; set; }

        public decimal Price { get; set; }

        public decimal DiscountedPercentage { get; set; }

        public bool IsFailed { get; set; }

        /// <summary>
        /// Null marks a top-level product.
        /// </summary>
        public long? SelectedParentId { get; set; }
    }
}
