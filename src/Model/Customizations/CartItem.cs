/*
 * Models cart lines: a CartItem derives from BaseCollection<AddOnItem> for its add-ons. Quantity,
 * Price and DiscountPercentage notify on change, while OriginalPrice is plain. Nothing here
 * computes Price from OriginalPrice and DiscountPercentage, so callers set all three.
 */
namespace TELVETO.Model
{
    public class CartItem : BaseCollection<AddOnItem>
    {
        private int quantity;
        private double price;
        private double discountpercentage;

        public int ProductLocationId { get; set; }

        public long PPId { get; set; }

        /// <summary>
        /// Nullable, mirroring Product.PAId, so an item without that value carries null rather than
        /// 0.
        /// </summary>
        public long? PAId { get; set; }

        public string Name { get; set; }

        public int ProductId { get; set; }

        public int Quantity
        {
            get => quantity;
            set => SetProperty(ref quantity, value);
        }

        public bool IsReadilyAvailable { get; set; }

        public int SelectedParent { set; get; }
        public double Price
        {
            set => SetProperty(ref price, value);
            get => price;
        }

        /// <summary>
        /// This is not notifying and is never read by the setters here, so updating it does not
        /// change Price.
        /// </summary>
        public double OriginalPrice { set; get; }

        public double DiscountPercentage
        {
            set => SetProperty(ref discountpercentage, value);
            get => discountpercentage;
        }
    }

    public class AddOnItem : MvvmHelpers.ObservableObject
    {
        private int quantity;

        public int ProductLocationId { get; set; }

        public long PPId { get; set; }

        public string Name { get; set; }

        public int ProductId { get; set; }

        public int Quantity
        {
            get => quantity;
            set => SetProperty(ref quantity, value);
        }

        public int SelectedParent { set; get; }

        /// <summary>
        /// AddOnItem.Price is a plain property, unlike CartItem.Price, so changing it raises no
        /// notification.
        /// </summary>
        public double Price { set; get; }
    }
}
