/*
 * Builds, in code, the row shown for one item: an image, a name and description, a price row, add
 * and remove cart buttons with a count, a sold-out badge and a separator. LoadDataTemplate creates
 * a fresh ViewCell on each call and binds every control to the cell's binding context, an item
 * whose property names appear in the bindings. Styles and colors come from FindResource, which
 * searches the objects in parentValues before the application resources. The cart commands come
 * from the element FindByName resolves as "ProductCatalogPage", whose BindingContext supplies
 * AddToCart, RemoveFromCart and IsGroupDisabled. parentValues must be filled before
 * LoadDataTemplate runs, because both lookups iterate it and throw KeyNotFoundException when
 * nothing matches.
 */
using System.Collections.Generic;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using TELVETO.ValueConverters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
        private sealed partial class ProductTemplate
        {
            /// <summary>
            /// Chain of objects that FindResource and FindByName search in array order. An earlier
            /// entry wins over a later one, so element resources found here override application
            /// resources with the same key. It is read on every lookup and must not be null when
            /// LoadDataTemplate runs.
            /// </summary>
            internal object[] parentValues;
            internal ProductCatalog root;

            /// <summary>
            /// Returns a new ViewCell on every call, so no controls are shared between rows.
            /// Bindings without a source resolve against the row's own BindingContext, while
            /// bindings with source: page read the catalog page's BindingContext instead.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Attaches a fresh NameScope to the cell, so each row has a scope of its own,
                // separate from the scopes FindByName searches through parentValues.
                NameScope.SetNameScope(cell, new NameScope());

                var container = new StackLayout();
                // FindResource result is cast here: a resource under this key that is not a Style
                // throws InvalidCastException, and a missing key throws KeyNotFoundException,
                // which aborts the whole cell build.
                container.Style = (Style)FindResource("ProductComponent");

                // The image requests a height of 60 units, while DownsampleHeight asks
                // FFImageLoading to decode it at 187. It is cached on disk, and the same bundled
                // file is shown while loading and on error.
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = new Color(0.29019609093666077, 0.29019609093666077, 0.29019609093666077, 1),
                    CacheType = CacheType.Disk,
                    DownsampleHeight = 187d,
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("NoImageLoaded.png"),
                    FadeAnimationEnabled = true,
                    HeightRequest = 60d,
                    HorizontalOptions = LayoutOptions.Start,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("NoImageLoaded.png"),
                    LoadingPriority = (LoadingPriority)int.MaxValue,
                    VerticalOptions = LayoutOptions.Start
                };
                // Source follows the item's ImageURL, and the placeholders set above cover the
                // time before it loads and any load failure.
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImageURL"));
                container.Children.Add(image);

                var details = new StackLayout
                {
                    Margin = new Thickness(0d, 0d, 0d, 10d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };

                var texts = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                nameLabel.Style = (Style)FindResource("ProductLabel");
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                texts.Children.Add(nameLabel);

                var descriptionLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                descriptionLabel.Style = (Style)FindResource("ProductLabelDescription");
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                texts.Children.Add(descriptionLabel);

                details.Children.Add(texts);

                var bottomRow = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.End
                };

                var discountedPrices = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                // The discounted layout is shown only while IsDiscountedSale is true, and it pairs
                // the offered price with the base price in parentheses.
                discountedPrices.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDiscountedSale"));

                var offeredPriceHolder = new StackLayout();
                var offeredPriceLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                offeredPriceLabel.Style = (Style)FindResource("ProductLabelPrice");
                // stringFormat appends a fixed suffix to the value, so an OfferedPrice of 49
                // renders as "49:-".
                offeredPriceLabel.SetBinding(Label.TextProperty, new Binding("OfferedPrice", stringFormat: "{0}:-"));
                offeredPriceLabel.TextColor = (Color)FindResource("TextColorForImageTemplate");
                offeredPriceHolder.Children.Add(offeredPriceLabel);
                discountedPrices.Children.Add(offeredPriceHolder);

                var basePriceHolder = new StackLayout();
                var strikedBasePriceLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                strikedBasePriceLabel.Style = (Style)FindResource("ProductLabelPrice");
                // Uses the same BasePrice as the regular row but wraps it in parentheses, so 59
                // renders as "(59):-" next to the offered price.
                strikedBasePriceLabel.SetBinding(Label.TextProperty, new Binding("BasePrice", stringFormat: "({0}):-"));
                strikedBasePriceLabel.TextColor = (Color)FindResource("TextColorForImageTemplate");
                basePriceHolder.Children.Add(strikedBasePriceLabel);
                discountedPrices.Children.Add(basePriceHolder);

                bottomRow.Children.Add(discountedPrices);

                var regularPrice = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                // Bound to the same IsDiscountedSale flag as discountedPrices, but through
                // InverseBooleanConverter, so one property drives both price layouts.
                regularPrice.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDiscountedSale", converter: new InverseBooleanConverter()));

                var basePriceLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                basePriceLabel.Style = (Style)FindResource("ProductLabelPrice");
                basePriceLabel.SetBinding(Label.TextProperty, new Binding("BasePrice", stringFormat: "{0}:-"));
                basePriceLabel.TextColor = (Color)FindResource("TextColorForImageTemplate");
                regularPrice.Children.Add(basePriceLabel);

                bottomRow.Children.Add(regularPrice);

                var cartArea = new StackLayout
                {
                    Margin = new Thickness(0d, 0d, 10d, 0d),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal
                };

                var cartButtons = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start
                };

                // Resolved once per cell, and the bindings with source: page read BindingContext
                // members from it, so the commands and IsGroupDisabled come from the page rather
                // than from the item. This throws if no entry in parentValues has this name in its
                // scope.
                var page = FindByName("ProductCatalogPage");

                var removeHolder = new StackLayout { HorizontalOptions = LayoutOptions.Start };
                // The holder also follows AddedToCart. Even when the trigger below sets the button
                // visible, nothing shows for an item whose AddedToCart is false, because a hidden
                // parent hides its children.
                removeHolder.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddedToCart"));

                var removeButton = new ImageButton
                {
                    HeightRequest = 33d,
                    HorizontalOptions = LayoutOptions.Start,
                    Source = ImageSource.FromFile("removeproduct.png"),
                    WidthRequest = 33d
                };
                removeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddedToCart"));
                removeButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.RemoveFromCart", source: page));
                // The binding path "." passes this row's whole item as the command parameter, so
                // the page's command receives the item to remove.
                removeButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                // The setter applies only while all four conditions hold at once: the item is not
                // service-closed, it is not unavailable, the page's group is not disabled, and
                // PAId passed through LongToBoolConverter yields True.
                var removeTrigger = new MultiTrigger(typeof(ImageButton));
                removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsServiceClosed"), Value = "False" });
                removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsNotAvailable"), Value = "False" });
                removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.IsGroupDisabled", source: page), Value = "False" });
                removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("PAId", converter: new LongToBoolConverter()), Value = "True" });
                // While the trigger is active it sets IsVisible to true. When any condition stops
                // matching, the setter is undone and the property falls back to its value from
                // outside the trigger.
                removeTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                removeButton.Triggers.Add(removeTrigger);

                removeHolder.Children.Add(removeButton);
                cartButtons.Children.Add(removeHolder);

                var countHolder = new StackLayout
                {
                    Padding = new Thickness(10d, 5d, 10d, 5d),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 40d
                };

                var countLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The count shows only for items already in the cart, and AddedCount supplies its
                // text.
                countLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddedToCart"));
                countLabel.Style = (Style)FindResource("ProductLabelAddToCart");
                countLabel.SetBinding(Label.TextProperty, new Binding("AddedCount"));
                countLabel.TextColor = (Color)FindResource("TextColorForImageTemplate");
                countLabel.VerticalOptions = LayoutOptions.Center;
                countLabel.VerticalTextAlignment = TextAlignment.Center;
                countHolder.Children.Add(countLabel);
                cartButtons.Children.Add(countHolder);

                var addHolder = new StackLayout { HorizontalOptions = LayoutOptions.End };

                // Starts hidden, and only the trigger below can show it. For example,
                // IsNotAvailable False, IsServiceClosed False, IsGroupDisabled False and PAId
                // converting to True make it visible, while any single mismatch keeps it hidden.
                var addButton = new ImageButton
                {
                    HeightRequest = 33d,
                    HorizontalOptions = LayoutOptions.End,
                    IsVisible = false
                };
                // Uses the same page binding as the remove button, with the row item passed as the
                // parameter through ".".
                addButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.AddToCart", source: page));
                addButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                addButton.Source = ImageSource.FromFile("addproduct.png");
                addButton.WidthRequest = 33d;

                // Has the same four conditions as the remove trigger in a different order. The
                // order does not matter because a MultiTrigger requires all of them.
                var addTrigger = new MultiTrigger(typeof(ImageButton));
                addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsNotAvailable"), Value = "False" });
                addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsServiceClosed"), Value = "False" });
                addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.IsGroupDisabled", source: page), Value = "False" });
                addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("PAId", converter: new LongToBoolConverter()), Value = "True" });
                addTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                addButton.Triggers.Add(addTrigger);

                addHolder.Children.Add(addButton);
                cartButtons.Children.Add(addHolder);

                cartArea.Children.Add(cartButtons);

                var soldOutHolder = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                // The sold-out block appears when IsNotAvailable is true, which fails one of the
                // add trigger's conditions, so an unavailable item shows this badge and keeps the
                // add button hidden.
                soldOutHolder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotAvailable"));

                var soldOutFrame = new Frame
                {
                    Padding = new Thickness(0d),
                    BackgroundColor = new Color(0.7882353067398071, 0.25882354378700256, 0.25882354378700256, 1),
                    CornerRadius = 22f,
                    HeightRequest = 44d,
                    WidthRequest = 130d
                };
                AbsoluteLayout.SetLayoutBounds(soldOutFrame, new Rectangle(1d, 0d, -1d, -1d));
                AbsoluteLayout.SetLayoutFlags(soldOutFrame, AbsoluteLayoutFlags.PositionProportional);

                var soldOutLabel = new Label
                {
                    Text = "Slut",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The label carries the same visibility binding as its holder, so either one alone
                // is enough to hide it.
                soldOutLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotAvailable"));
                soldOutFrame.Content = soldOutLabel;

                soldOutHolder.Children.Add(soldOutFrame);
                cartArea.Children.Add(soldOutHolder);

                bottomRow.Children.Add(cartArea);
                details.Children.Add(bottomRow);
                container.Children.Add(details);

                var separator = new BoxView
                {
                    HeightRequest = 2d,
                    Color = new Color(0.9450980424880981, 0.9450980424880981, 0.9450980424880981, 1)
                };
                // A thin separator closes each row after the details block.
                container.Children.Add(separator);

                cell.View = container;
                return cell;
            }

            /// <summary>
            /// Returns the first match, in parentValues order, from a VisualElement whose Resources
            /// dictionary is non-null and holds the key, and skips entries that are not
            /// VisualElements. It then falls back to Application.Current.Resources, so with an
            /// empty parentValues only the application resources are consulted.
            /// </summary>
            object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                // The null-conditional check lets a lookup run when no Application exists, in
                // which case a key missing from parentValues ends in the exception below.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return appResource;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Checks each BindableObject in parentValues for an attached NameScope and returns the
            /// first non-null match. Objects without a scope are skipped, and a null result is
            /// never returned, so a name registered nowhere throws.
            /// </summary>
            object FindByName(string name)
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
                throw new KeyNotFoundException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
