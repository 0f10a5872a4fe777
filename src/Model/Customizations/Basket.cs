/*
 * Holds one checkout's state: table or pickup time, delivery time, service charge, tip, discount,
 * item count and totals. Every value is stored as given, and no property derives one value from
 * another, so callers must keep related values consistent themselves. Examples are TipPercentage
 * against TIPValue, or BasketCount against the cart. Amounts mix types: OrderTotalCents, TIPValue
 * and BasketDiscountPercent are decimal, BasketTotal is double and TipPercentage is int.
 */
using System;
using MvvmHelpers;

namespace TELVETO.Model
{
    public class Basket : ObservableObject
    {
        #region Fields
        private string pickUptime, tableNo;
        private int tipPercentage, basketCount;
        private decimal tipValue, orderTotalCents, basketdiscountpercent;
        /// <summary>
        /// Nullable, so "no service charge set" (null) is kept apart from a charge of 0.
        /// </summary>
        private decimal? serviceCharge;
        private double basketTotal;
        private bool isTakeAway;
        private SpecialBasketModel activatedSpecialBasket;
        #endregion

        public string TableNo
        {
            get => tableNo;
            set => SetProperty(ref tableNo, value);
        }

        /// <summary>
        /// This plain auto-property raises no notification and holds default(DateTime), which is
        /// DateTime.MinValue, until it is set.
        /// </summary>
        public DateTime DeliveryTime
        {
            get; set;
        }

        public decimal? ServiceCharge
        {
            get => serviceCharge;
            set => SetProperty(ref serviceCharge, value);
        }

        public int TipPercentage
        {
            get => tipPercentage;
            set => SetProperty(ref tipPercentage, value);
        }

        public SpecialBasketModel ActivatedSpecialBasket {
            get => activatedSpecialBasket;
            set => SetProperty(ref activatedSpecialBasket, value);
        }

        public decimal OrderTotalCents
        {
            get => orderTotalCents;
            set => SetProperty(ref orderTotalCents, value);
        }

        /// <summary>
        /// Unlike most members, OrderType and PartnerId are plain and do not notify.
        /// </summary>
        public int OrderType { get; set; }

        public bool IsTakeAway
        {
            get => isTakeAway;
            set => SetProperty(ref isTakeAway, value);
        }

        public int PartnerId { get; set; }

        public decimal TIPValue
        {
            get => tipValue;
            set => SetProperty(ref tipValue, value);
        }

        public double BasketTotal {
            get => basketTotal;
            set => SetProperty(ref basketTotal, value);
        }

        public string PickUpTime {
            get => pickUptime;
            set => SetProperty(ref pickUptime, value);
        }

        public int BasketCount
        {
            get => basketCount;
            set => SetProperty(ref basketCount, value);
        }

        public decimal BasketDiscountPercent
        {
            get => basketdiscountpercent;
            set => SetProperty(ref basketdiscountpercent, value);
        }
    }
}
