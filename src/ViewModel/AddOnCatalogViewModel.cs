/*
 * Builds the add-on screen for one parent product and turns the product and its chosen add-ons
 * into a cart line. The constructor clears every child product's selection and shows the child
 * categories as collapsible groups. ProductPrice starts at the parent's price and moves as add-ons
 * are toggled. The accordion and checkout commands both capture parentOffer, so they work on the
 * same child offers that the constructor reset. Checkout writes to the cart and basket held by
 * DataHelperServices.Instance, then closes the modal page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MvvmHelpers;
using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    /// <summary>
    /// Add on catalog view model.
    /// </summary>
    public class AddOnCatalogViewModel : BaseViewModel
    {
        /// <summary>
        /// The displayed catalog.
        /// </summary>
        private ObservableObject _displayedCatalog = new ObservableObject();

        /// <summary>
        /// The display list.
        /// </summary>
        private ObservableCollection<ChildOfferGroup> displayList =
            new ObservableCollection<ChildOfferGroup>();

        /// <summary>
        /// The accordian function.
        /// </summary>
        private ICommand accordianFunction;

        /// <summary>
        /// The add to cart.
        /// </summary>
        private ICommand addToCart;

        /// <summary>
        /// The check out item.
        /// </summary>
        private ICommand checkOutItem;

        /// <summary>
        /// The price of the product.
        /// </summary>
        private double productPrice;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddOnCatalogViewModel"/> class.
        /// </summary>
        /// <param name="parentOffer">Parent offer.</param>
        public AddOnCatalogViewModel(Product parentOffer)
        {
            this.AddOnCatalogList = parentOffer;
            // The starting price is the offered price when IsDiscountedSale is true and the base
            // price otherwise. For example, with a base price of "100", an offered price of "80"
            // and a discounted sale, the price starts at 80.
            this.ProductPrice = parentOffer.IsDiscountedSale
                ? Convert.ToDouble(parentOffer.OfferedPrice)
                : Convert.ToDouble(parentOffer.BasePrice);

            // Every child product is cleared here because ProductPrice starts from the parent
            // price alone, and checkout collects whatever is still flagged AddedToCart.
            foreach (var childAllSelector in parentOffer.ChildOffers)
            {
                foreach (var childSelector in childAllSelector)
                {
                    childSelector.AddedToCart = false;
                }
            }

            foreach (var childs in parentOffer.ChildOffers)
            {
                // Each group carries only the category id and name. It starts collapsed and empty,
                // and the accordion command fills its items when it is expanded.
                this.SideOrderCatalog.Add(new ChildOfferGroup
                {
                    CategoryId = childs.CategoryId,
                    CategoryName = childs.CategoryName,
                    IsCollapsed = true
                });
            }

            this.accordianFunction = new Command(
                item =>
                {
                    var group = item as ChildOfferGroup;
                    // Expanding a group first empties and collapses every group, so at most one
                    // group lists its products at a time.
                    if (group.IsCollapsed)
                    {
                        foreach (var offer in this.SideOrderCatalog)
                        {
                            offer.Clear();
                            offer.IsCollapsed = true;
                        }

                        // Copies the products of the first child-offer collection with the same
                        // CategoryId into the tapped group.
                        foreach (var childProduct in parentOffer.ChildOffers.Where(
                            r => r.CategoryId == group.CategoryId).FirstOrDefault())
                        {
                            group.Add(childProduct);
                        }

                        group.IsCollapsed = false;
                    }
                    else
                    {
                        // Collapsing removes the group's items so that only its header remains in
                        // the list.
                        group.Clear();
                        group.IsCollapsed = true;
                    }
                });

            this.addToCart = new Command(
                product =>
                {
                    // The parameter is treated as the tapped ChildProduct. Each tap flips its flag
                    // and adds or subtracts its offered price. For example, a price of 80 and an
                    // add-on of "15" give 95 on the first tap and 80 again on the second.
                    var c = product as ChildProduct;
                    if (c.AddedToCart)
                    {
                        c.AddedToCart = false;
                        this.ProductPrice -= Convert.ToDouble(c.OfferedPrice);
                    }
                    else
                    {
                        c.AddedToCart = true;
                        this.ProductPrice += Convert.ToDouble(c.OfferedPrice);
                    }
                });

            this.checkOutItem = new Command(
                async product =>
                {
                    // The command parameter supplies the product data and child offers, while the
                    // captured parentOffer is the one whose AddedCount and AddedToCart are
                    // updated.
                    var p = product as Product;
                    parentOffer.AddedCount++;
                    parentOffer.AddedToCart = true;
                    // The cart line's Price and OriginalPrice both start at the offered price.
                    var cost = Convert.ToDouble(p.OfferedPrice);
                    var cartObject = new CartItem
                    {
                        ProductLocationId = p.PLId,
                        ProductId = p.PId,
                        Name = p.Name,
                        PPId = p.PPId,
                        IsReadilyAvailable = !p.IsReadilyAvailable,
                        PAId = p.PAId,
                        Quantity = 1,
                        Price = cost,
                        OriginalPrice = cost
                    };
                    // Every child product still flagged AddedToCart becomes an AddOnItem with a
                    // quantity of 1, linked to the parent through SelectedParent set to the
                    // parent's PLId.
                    foreach (var childs in p.ChildOffers)
                    {
                        foreach (var ch in childs.Where(l => l.AddedToCart))
                        {
                            var cartAddOnItem = new AddOnItem
                            {
                                ProductId = ch.ProductId,
                                Price = Convert.ToDouble(ch.OfferedPrice),
                                ProductLocationId = ch.ProductLocationId,
                                PPId = ch.CPPId,
                                SelectedParent = p.PLId,
                                Name = ch.Name,
                                Quantity = 1
                            };
                            cartObject.Add(cartAddOnItem);
                        }
                    }

                    // Special basket pricing is applied before the merge check, so it can affect
                    // the DiscountPercentage compared below.
                    cartObject = ShoppingHelperServices.CalculateSpecialPrice(
                        cartObject,
                        DataHelperServices.Instance.ActivatedSpecialBasket);
                    // A line that has add-ons is always added as a separate cart entry. A plain
                    // line merges into an existing entry with the same ProductLocationId, no
                    // add-ons and zero discount, and raises that entry's quantity. For example,
                    // checking out the same plain product twice gives one entry with quantity 2.
                    if (cartObject.Count > 0)
                    {
                        DataHelperServices.Instance.cart.Add(cartObject);
                    }
                    else
                    {
                        var existingCart =
                            DataHelperServices.Instance.cart.Where(
                                r => r.ProductLocationId == cartObject.ProductLocationId && r.Count == 0
                                                            && r.DiscountPercentage == 0d).FirstOrDefault();
                        if (existingCart != null)
                        {
                            existingCart.Quantity = existingCart.Quantity + 1;
                        }
                        else
                        {
                            DataHelperServices.Instance.cart.Add(cartObject);
                        }
                    }

                    // The basket count rises by one whether the line was merged or added.
                    DataHelperServices.Instance.Basket.BasketCount += 1;
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                });
        }

        /// <summary>
        /// Gets or sets the side order catalog.
        /// </summary>
        /// <value>The side order catalog.</value>
        public ObservableCollection<ChildOfferGroup> SideOrderCatalog
        {
            get => this.displayList;
            set => this.displayList = value;
        }
        
        /// <summary>
        /// Gets or sets the add on catalog list.
        /// </summary>
        /// <value>The add on catalog list.</value>
        public ObservableObject AddOnCatalogList
        {
            get => this._displayedCatalog;
            set => this._displayedCatalog = value;
        }

        /// <summary>
        /// Gets or sets the product price.
        /// </summary>
        /// <value>The product price.</value>
        public double ProductPrice
        {
            get => this.productPrice;
            // SetProperty raises the change notification, so a bound price label updates after
            // every add-on toggle.
            set => this.SetProperty(ref this.productPrice, value);
        }

        /// <summary>
        /// Gets the accordian command.
        /// </summary>
        /// <value>The accordian command.</value>
        public ICommand AccordianCommand => this.accordianFunction;

        /// <summary>
        /// Gets the add to cart.
        /// </summary>
        /// <value>The add to cart.</value>
        public ICommand AddToCart => this.addToCart;

        /// <summary>
        /// Gets the check out item.
        /// </summary>
        /// <value>The check out item.</value>
        public ICommand CheckOutItem => this.checkOutItem;
    }
}
