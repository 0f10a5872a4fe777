/*
 * Models a menu as nested levels: Category derives from BaseCollection<Subcategory>, Subcategory
 * from BaseCollection<Product>, and a Product holds ChildOfferGroup entries in ChildOffers, each
 * of which derives from BaseCollection<ChildProduct>. State flags such as active, collapsed, cart
 * and sale go through SetProperty, so listeners are notified when the value actually changes.
 * Identifiers, names and prices are plain auto-properties and raise nothing when reassigned.
 * Availability records carry the same type, day and validity fields that Category also holds
 * directly, so a category has both its own window and a list of them.
 */
using MvvmHelpers;

namespace TELVETO.Model
{
    public class Category : BaseCollection<Subcategory>
    {
        bool isActive;
        bool isGroupDisabled;

        public int CategoryId { get; set; }
        public string CategoryName { get; set; }

        public bool IsActive
        {
            get => isActive;
            set => SetProperty(ref isActive, value);
        }

        public bool IsGroupDisabled
        {
            get => isGroupDisabled;
            set => SetProperty(ref isGroupDisabled, value);
        }
        public int AvailabilityType { get; set; }
        /// <summary>
        /// The spelling AvailabileOn matches Availability.AvailabileOn, and these values stay raw
        /// strings that nothing here parses.
        /// </summary>
        public string AvailabileOn { get; set; }
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }

        /// <summary>
        /// The collection starts empty, so a category can be added to without a null check unless a
        /// caller assigns null through the setter.
        /// </summary>
        ObservableRangeCollection<Availability> availabilities = new ObservableRangeCollection<Availability>();
        public ObservableRangeCollection<Availability> Availabilities
        {
            get=> availabilities;
            set => SetProperty(ref availabilities, value);
        }
    }

    public class Subcategory : BaseCollection<Product>
    {
        bool isCollapsed;

        public int SubCategoryId { get; set; }
        public string SubCategoryName { get; set; }

        public bool IsCollapsed
        {
            get => isCollapsed;
            set => SetProperty(ref isCollapsed, value);
        }
    }

    public class Product : ObservableObject
    {
        /// <summary>
        /// These fields back the notifying properties below; a setter that assigns an equal value
        /// raises no PropertyChanged.
        /// </summary>
        bool addedToCart, isNotAvailable, isDiscountedSale, isSpecialSale, isServiceClosed;
        int addedCount;
        /// <summary>
        /// Nullable, so null stands apart from 0, and SetProperty compares the nullable values when
        /// deciding whether to notify.
        /// </summary>
        long? _pAId;

        public int PId { get; set; }

        public int PLId { get; set; }

        public long PPId { get; set; }

        public string Name { get; set; }

        public string ImageURL { get; set; }

        public string BasePrice { get; set; }

        public string OfferedPrice { get; set; }

        public string Description { get; set; }

        public string ProductDisabled { get; set; }

        public bool IsDiscountedSale
        {
            get => isDiscountedSale;
            set => SetProperty(ref isDiscountedSale, value);
        }

        public long? PAId
        {
            get => _pAId;
            set => SetProperty(ref _pAId, value);
        }

        public bool IsNotAvailable
        {
            get => isNotAvailable;
            set => SetProperty(ref isNotAvailable, value);
        }

        /// <summary>
        /// This is a plain auto-property, unlike its neighbours, so changing it after binding
        /// raises no notification.
        /// </summary>
        public bool IsReadilyAvailable { get; set; }

        /// <summary>
        /// Unlike Category.Availabilities, both this backing field and the one for
        /// OfferAvailability start as null, so code must assign a collection before adding to it.
        /// </summary>
        ObservableRangeCollection<ChildOfferGroup> childOffer;
        public ObservableRangeCollection<ChildOfferGroup> ChildOffers
        {
            get => childOffer;
            set => SetProperty(ref childOffer, value);
        }

        ObservableRangeCollection<Availability> availability;
        public ObservableRangeCollection<Availability> OfferAvailability
        {
            get => availability;
            set => SetProperty(ref availability, value);
        }

        public bool AddedToCart
        {
            get => addedToCart;
            set => SetProperty(ref addedToCart, value);
        }

        public int AddedCount
        {
            get => addedCount;
            set => SetProperty(ref addedCount, value);
        }

        public bool IsSpecialSale
        {
            get => isSpecialSale;
            set => SetProperty(ref isSpecialSale, value);
        }

        public bool IsServiceClosed
        {
            set => SetProperty(ref isServiceClosed, value);
            get => isServiceClosed;
        }
    }

    public class ChildOfferGroup : BaseCollection<ChildProduct>
    {
        bool isCollapsed;

        public string CategoryName { get; set; }
        public int CategoryId { get; set; }

        public bool IsCollapsed
        {
            get => isCollapsed;
            set => SetProperty(ref isCollapsed, value);
        }
    }

    public class ChildProduct : ObservableObject
    {
        bool addedToCart;

        public int ProductLocationId { get; set; }
        public int ProductId { get; set; }
        public string Name { get; set; }
        public string Price { get; set; }
        public string OfferedPrice { get; set; }
        public int ParentId { get; set; }
        public long CPPId { get; set; }

        public bool AddedToCart
        {
            get => addedToCart;
            set => SetProperty(ref addedToCart, value);
        }
    }

    /// <summary>
    /// Derives from ObservableObject but has only plain auto-properties, so none of its values
    /// notify on change.
    /// </summary>
    public class Availability : ObservableObject
    {
        public int AvailabilityType { get; set; }

        public string AvailabileOn { get; set; }

        public string ValidFrom { get; set; }

        public string ValidTo { get; set; }

        public long Id { get; set; }
    }
}
