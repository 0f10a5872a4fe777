namespace TELVETO.Services
{
    public static class OrderingStoreServices
    {
        /// <summary>
        /// Service.ServiceTypeId: eat-in (1) and pre-order (5) are served now, take-away (2) and delivery (3) at the chosen time.
        /// </summary>
        public enum ServiceType
        {
            /// <summary>
            /// These numbers are compared with the stored ServiceTypeId, so keep them as they are.
            /// No member has the value 4.
            /// </summary>
            PickUp = 1,
            WaiterService = 2,
            NormalService = 3,
            DT = 5
        }
    }

    public static class DiscountServices
    {
        /// <summary>
        /// ProductAvailability.AT
        /// </summary>
        public enum DiscountSchedule
        {
            /// <summary>
            /// These numbers are compared with ProductAvailability.AT, so keep them as they are.
            /// </summary>
            Daily = 1,
            Weekly = 2
        }
    }

    public static class SpecialBaksetService
    {
        /// <summary>
        /// SpecialBasketModel.RuleType, as RuleType in ShoppingHelperServices.
        /// </summary>
        public enum SpecialBasketRulesEngine
        {
            /// <summary>
            /// Keep these numbers in step with RuleType, as the summary says. No member here has
            /// the value 1.
            /// </summary>
            BuySumOfProductsFromZCategoryPromotion = 2,
            BuyXProductGetYProduct = 3,
            BuyXProductGetYDiscountOnProduct = 4
        }
    }

    public static class RestEndPoints
    {
        /// <summary>
        /// Hosted page for adding a payment card.
        /// </summary>
        public static string PaymentServices => DataHelperServices.Instance.Host + "/payment";
    }
}
