/*
 * Builds the list cell for one product in code: an image, the name, an optional description, price
 * rows and add/remove cart buttons, each bound to the product that becomes the cell's
 * BindingContext. LoadDataTemplate builds the whole tree, and each call makes new controls,
 * converters, triggers and its own name scope. Styles and colors come from FindResource, which
 * walks the elements in parentValues before falling back to application resources. The page that
 * holds the cart commands is found through FindNamedElement. parentValues must be set before
 * LoadDataTemplate runs, because both lookups loop over it and a null array throws.
 */
using TELVETO.ViewModel;
using TELVETO.Model;
using TELVETO.ValueConverters;
using FFImageLoading.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
        private sealed partial class ImageTemplateLoader
        {
            /// <summary>
            /// Elements searched in array order by FindNamedElement and FindResource; the first
            /// match wins.
            /// </summary>
            internal object[] parentValues;
            internal ProductCatalog root;

            /// <summary>
            /// Runs once for each cell the list creates and returns a ViewCell whose View is
            /// productLayout, with no state kept between calls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // A separate name scope per cell lets every cell register "layoutdescription"
                // without the names colliding.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                // The product is the cell's BindingContext, so page-level values (the cart
                // commands and IsGroupDisabled) are bound through this element's BindingContext
                // instead; it is null if no name scope in parentValues knows the name.
                var catalogPage = FindNamedElement("ProductCatalogPage");

                var productLayout = new StackLayout
                {
                    Style = (Style)FindResource("ProductComponent")
                };

                // The same placeholder serves while loading and on error, and the image is cached
                // on disk with a fixed height of 187.
                var productImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.FromHex("#4A4A4A"),
                    CacheType = FFImageLoading.Cache.CacheType.Disk,
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("NoImageLoaded.png"),
                    FadeAnimationEnabled = true,
                    HeightRequest = 187,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("NoImageLoaded.png"),
                    LoadingPriority = FFImageLoading.Work.LoadingPriority.Highest,
                    VerticalOptions = LayoutOptions.Start
                };
                productImage.SetBinding(CachedImage.SourceProperty, new Binding("ImageURL"));
                productLayout.Children.Add(productImage);

                var detailsLayout = new StackLayout
                {
                    Margin = new Thickness(0, 14, 0, 10),
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };

                var nameLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLayout.Children.Add(new Image
                {
                    HorizontalOptions = LayoutOptions.Start,
                    IsVisible = false,
                    Source = "DealHighlighter.png",
                    VerticalOptions = LayoutOptions.Center
                });
                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Style)FindResource("ProductLabel")
                };
                // The Name label wraps words, so long names grow the row's height instead of being
                // cut off.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLayout.Children.Add(nameLabel);
                detailsLayout.Children.Add(nameLayout);

                var descriptionLayout = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The name lets other code look the layout up in this cell's scope, and StyleId
                // mirrors it unless it was already set.
                nameScope.RegisterName("layoutdescription", descriptionLayout);
                if (descriptionLayout.StyleId == null)
                    descriptionLayout.StyleId = "layoutdescription";
                // Visibility depends on Description through StringNullOrEmptyBoolConverter, and
                // the trigger on priceLayout below reads the visibility this produces.
                descriptionLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Description", converter: new StringNullOrEmptyBoolConverter()));
                var descriptionLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Style)FindResource("ProductLabelDescription")
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                descriptionLayout.Children.Add(descriptionLabel);
                detailsLayout.Children.Add(descriptionLayout);

                var priceLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.End
                };
                // Its source is descriptionLayout itself, so it follows the converted visibility,
                // not Description directly. While the layout is hidden, the price row switches
                // from End to FillAndExpand, and it reverts to End when the description shows
                // again.
                var noDescriptionTrigger = new MultiTrigger(typeof(StackLayout));
                noDescriptionTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("IsVisible", source: descriptionLayout),
                    Value = "False"
                });
                noDescriptionTrigger.Setters.Add(new Setter
                {
                    Property = View.VerticalOptionsProperty,
                    Value = LayoutOptions.FillAndExpand
                });
                priceLayout.Triggers.Add(noDescriptionTrigger);

                var discountLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                // The discount row shows only when IsDiscountedSale is true.
                discountLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDiscountedSale"));
                var offeredPriceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)FindResource("ProductLabelPrice")
                };
                // With OfferedPrice 79 the label reads "79:-", and the BasePrice label below turns
                // 99 into "(99):-", so the old price sits after the sale price.
                offeredPriceLabel.SetBinding(Label.TextProperty, new Binding("OfferedPrice", stringFormat: "{0}:-"));
                // Each price label sits in its own StackLayout inside the horizontal row.
                discountLayout.Children.Add(new StackLayout { Children = { offeredPriceLabel } });
                var originalPriceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)FindResource("ProductLabelPrice")
                };
                originalPriceLabel.SetBinding(Label.TextProperty, new Binding("BasePrice", stringFormat: "({0}):-"));
                discountLayout.Children.Add(new StackLayout { Children = { originalPriceLabel } });
                priceLayout.Children.Add(discountLayout);

                var regularPriceLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                // The regular row is bound to the same flag through InverseBooleanConverter, so it
                // sits in the same spot as the discount row.
                regularPriceLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDiscountedSale", converter: new InverseBooleanConverter()));
                var basePriceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)FindResource("ProductLabelPrice")
                };
                // With no discount, BasePrice 99 shows as "99:-".
                basePriceLabel.SetBinding(Label.TextProperty, new Binding("BasePrice", stringFormat: "{0}:-"));
                // A value set directly on the label takes precedence over the ProductLabelPrice
                // style, so this color wins over any TextColor the style sets.
                basePriceLabel.TextColor = (Color)FindResource("TextColorForImageTemplate");
                regularPriceLayout.Children.Add(basePriceLabel);
                priceLayout.Children.Add(regularPriceLayout);

                var cartOuterLayout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                var cartLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start
                };

                var removeLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start
                };
                // The whole remove column, not only the button, is hidden until the product is in
                // the cart.
                removeLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddedToCart"));
                var removeButton = new ImageButton
                {
                    HeightRequest = 33,
                    HorizontalOptions = LayoutOptions.Start,
                    Source = "removeproduct.png",
                    WidthRequest = 33
                };
                removeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddedToCart"));
                // The command comes from the page's BindingContext, and "." passes the product
                // itself as the parameter, so the handler knows which item to remove.
                removeButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.RemoveFromCart", source: catalogPage));
                removeButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                // The trigger can set IsVisible to true only while the cart-change conditions in
                // CreateCartButtonTrigger all hold.
                removeButton.Triggers.Add(CreateCartButtonTrigger(catalogPage));
                removeLayout.Children.Add(removeButton);
                cartLayout.Children.Add(removeLayout);

                // A fixed width of 40 keeps the buttons in place as the count changes between one
                // and several digits.
                var countLayout = new StackLayout
                {
                    Padding = new Thickness(10, 5, 10, 5),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 40
                };
                var countLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindResource("ProductLabelAddToCart"),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddedToCart"));
                // AddedCount is shown only while AddedToCart is true.
                countLabel.SetBinding(Label.TextProperty, new Binding("AddedCount"));
                countLayout.Children.Add(countLabel);
                cartLayout.Children.Add(countLayout);

                var addLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End
                };
                // The add button starts hidden, and nothing but the trigger below shows it. When
                // any trigger condition stops holding, the button drops back to false.
                var addButton = new ImageButton
                {
                    HeightRequest = 33,
                    HorizontalOptions = LayoutOptions.End,
                    IsVisible = false,
                    Source = "addproduct.png",
                    WidthRequest = 33
                };
                // The command comes from the page's BindingContext.AddToCart, and the product is
                // passed as its parameter.
                addButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.AddToCart", source: catalogPage));
                addButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                addButton.Triggers.Add(CreateCartButtonTrigger(catalogPage));
                addLayout.Children.Add(addButton);
                cartLayout.Children.Add(addLayout);

                cartOuterLayout.Children.Add(cartLayout);
                priceLayout.Children.Add(cartOuterLayout);
                detailsLayout.Children.Add(priceLayout);
                productLayout.Children.Add(detailsLayout);

                // A one-unit separator whose negative side margins of 14 stretch it 14 units past
                // each side of productLayout.
                productLayout.Children.Add(new BoxView
                {
                    Margin = new Thickness(-14, 0, -14, 0),
                    HeightRequest = 1,
                    Color = Color.FromHex("#F1F1F1")
                });

                // View is assigned only after the whole tree is built.
                cell.View = productLayout;
                return cell;
            }

            /// <summary>
            /// Builds a new trigger on each call, once for the remove button and once for the add
            /// button. It sets IsVisible to true only while all four conditions hold: the product's
            /// IsServiceClosed and IsNotAvailable are false, the page's IsGroupDisabled is false,
            /// and PAId run through LongToBoolConverter gives true.
            /// </summary>
            private static MultiTrigger CreateCartButtonTrigger(object catalogPage)
            {
                var trigger = new MultiTrigger(typeof(ImageButton));
                trigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsServiceClosed"), Value = "False" });
                trigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsNotAvailable"), Value = "False" });
                // Only this condition reads from the page. The other three resolve against the
                // button's BindingContext, which is the product it inherits from the cell.
                trigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.IsGroupDisabled", source: catalogPage), Value = "False" });
                trigger.Conditions.Add(new BindingCondition { Binding = new Binding("PAId", converter: new LongToBoolConverter()), Value = "True" });
                trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                return trigger;
            }

            /// <summary>
            /// Checks each BindableObject in parentValues that has a name scope and returns the
            /// first non-null match. It returns null when none has the name, and callers then use
            /// that null as a binding source.
            /// </summary>
            private object FindNamedElement(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// Looks only in each VisualElement's own Resources, in array order, before turning to
            /// Application.Current.Resources. Callers cast the result, so a resource of the wrong
            /// type throws at the cast.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                return Application.Current.Resources[key];
            }
        }
    }
}
