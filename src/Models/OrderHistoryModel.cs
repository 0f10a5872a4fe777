using System.Collections.Generic;
using MvvmHelpers;
using TELVETO.Model;
namespace TELVETO
{
    /// <summary>
    /// Data Model to get the Order History of the customer.
    /// </summary>
    public class OrderHistoryModel:ObservableObject
    {
        /// <summary>
        /// Auto-property and plain List, so assigning or changing it raises no change notification.
        /// </summary>
        public List<OrderSummaryModel> OrderHistory { get; set; }
    }
}
