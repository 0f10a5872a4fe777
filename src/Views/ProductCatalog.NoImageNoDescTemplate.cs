/*
 * Builds in code the list cell for a product shown without image or description: a title row with
 * a deal marker and the name, a price row that shows either the offered and old base price or the
 * plain base price, add and remove buttons with a count, and a sold-out badge. FindStaticResource
 * searches the resource dictionaries in parentValues before the application's own resources.
 * Commands come from the page that FindReference finds by name, so parentValues must be filled
 * before LoadDataTemplate runs. Each call creates a new ViewCell whose bindings resolve against
 * the product item.
 */
using TELVETO.ValueConverters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
        private sealed partial class NoImageNoDescTemplateLoader
        {
            /// <summary>
            /// Objects searched in array order, first match wins, by both resource and name
            /// lookups.
            /// </summary>
            internal object[] parentValues;
            internal ProductCatalog root;

            internal object LoadDataTemplate()
            {
                // Every cell gets its own view tree, because a ViewCell cannot share views with
                // another cell.
                var cellLayout = new StackLayout
                {
                    Style = (Style)FindStaticResource("ProductComponentNoImages")
                };

                var header = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                var titleRow = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                var dealImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Source = "DealHighlighter.png",
                    VerticalOptions = LayoutOptions.Center
                };
                // The deal marker appears only for products that have IsSpecialSale set.
                dealImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSpecialSale"));
                titleRow.Children.Add(dealImage);
                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Style)FindStaticResource("ProductLabel")
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                titleRow.Children.Add(nameLabel);
                header.Children.Add(titleRow);
                cellLayout.Children.Add(header);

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
                // Shown for discounted products; the regular price row below binds the same flag
                // through the inverse converter, so exactly one of the two rows is visible.
                discountedPrices.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDiscountedSale"));
                var offeredPriceHolder = new StackLayout();
                var offeredPriceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)FindStaticResource("ProductLabelPrice")
                };
                // An offered price of 49 is shown as "49:-".
                offeredPriceLabel.SetBinding(Label.TextProperty, new Binding("OfferedPrice", stringFormat: "{0}:-"));
                offeredPriceLabel.TextColor = (Color)FindStaticResource("TextColorForImageTemplate");
                offeredPriceHolder.Children.Add(offeredPriceLabel);
                discountedPrices.Children.Add(offeredPriceHolder);
                var basePriceHolder = new StackLayout();
                var oldBasePriceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)FindStaticResource("ProductLabelPrice")
                };
                // The old base price is wrapped in parentheses, so a base price of 59 reads
                // "(59):-" next to the offered price.
                oldBasePriceLabel.SetBinding(Label.TextProperty, new Binding("BasePrice", stringFormat: "({0}):-"));
                oldBasePriceLabel.TextColor = (Color)FindStaticResource("TextColorForImageTemplate");
                basePriceHolder.Children.Add(oldBasePriceLabel);
                discountedPrices.Children.Add(basePriceHolder);
                bottomRow.Children.Add(discountedPrices);

                var regularPrice = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                // Null or any non-bool value for IsDiscountedSale also shows this row, because the
                // inverse converter turns it into true.
                regularPrice.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDiscountedSale", converter: new InverseBooleanConverter()));
                var basePriceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)FindStaticResource("ProductLabelPrice")
                };
                basePriceLabel.SetBinding(Label.TextProperty, new Binding("BasePrice", stringFormat: "{0}:-"));
                basePriceLabel.TextColor = (Color)FindStaticResource("TextColorForImageTemplate");
                regularPrice.Children.Add(basePriceLabel);
                bottomRow.Children.Add(regularPrice);

                var cartArea = new StackLayout
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                var cartButtons = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start
                };

                var removeHolder = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start
                };
                // The holder hides the remove button until the product is in the cart, whatever
                // the trigger below decides.
                removeHolder.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddedToCart"));
                // Hidden by default; only the trigger below makes it visible.
                var removeButton = new ImageButton
                {
                    HeightRequest = 33,
                    Visual = VisualMarker.Material,
                    HorizontalOptions = LayoutOptions.Start,
                    IsVisible = false,
                    Source = "removeproduct.png",
                    WidthRequest = 33
                };
                // The cell's own binding context is the product, so the command is reached through
                // the page found by name and its BindingContext.
                removeButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.RemoveFromCart", source: FindReference("ProductCatalogPage")));
                // "." passes the product item itself as the command parameter.
                removeButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                // A MultiTrigger applies its setter only while every condition holds at once: the
                // product is available, the service is open, the page's group is not disabled, and
                // PAId is set.
                var removeTrigger = new MultiTrigger(typeof(ImageButton));
                removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsNotAvailable"), Value = "False" });
                removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsServiceClosed"), Value = "False" });
                removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.IsGroupDisabled", source: FindReference("ProductCatalogPage")), Value = "False" });
                // LongToBoolConverter yields true whenever PAId is not null, so a product without
                // a current availability keeps the button hidden.
                removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("PAId", converter: new LongToBoolConverter()), Value = "True" });
                removeTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                removeButton.Triggers.Add(removeTrigger);
                removeHolder.Children.Add(removeButton);
                cartButtons.Children.Add(removeHolder);

                var countHolder = new StackLayout
                {
                    Padding = new Thickness(10, 5, 10, 5),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 40
                };
                var countLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindStaticResource("ProductLabelAddToCart")
                };
                // The count shows only when the product is in the cart; the fixed 40-unit holder
                // keeps the add and remove buttons in place when it is hidden.
                countLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddedToCart"));
                countLabel.SetBinding(Label.TextProperty, new Binding("AddedCount"));
                countLabel.TextColor = (Color)FindStaticResource("TextColorForImageTemplate");
                countLabel.VerticalOptions = LayoutOptions.Center;
                countLabel.VerticalTextAlignment = TextAlignment.Center;
                countHolder.Children.Add(countLabel);
                cartButtons.Children.Add(countHolder);

                var addHolder = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End
                };
                // Uses the same four conditions as the remove button but is not wrapped in an
                // AddedToCart holder, so it can show before anything has been added.
                var addButton = new ImageButton
                {
                    HeightRequest = 33,
                    Visual = VisualMarker.Material,
                    HorizontalOptions = LayoutOptions.End,
                    IsVisible = false,
                    Source = "addproduct.png",
                    WidthRequest = 33
                };
                addButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.AddToCart", source: FindReference("ProductCatalogPage")));
                addButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                var addTrigger = new MultiTrigger(typeof(ImageButton));
                addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsServiceClosed"), Value = "False" });
                addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsNotAvailable"), Value = "False" });
                addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.IsGroupDisabled", source: FindReference("ProductCatalogPage")), Value = "False" });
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
                // The sold-out badge follows IsNotAvailable; the add and remove triggers require
                // that flag to be false, so the badge and the buttons do not show at the same
                // time.
                soldOutHolder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotAvailable"));
                var soldOutFrame = new Frame
                {
                    Padding = new Thickness(0),
                    BackgroundColor = new Color(0.7882353067398071, 0.25882354378700256, 0.25882354378700256, 1.0),
                    CornerRadius = 22f,
                    HeightRequest = 44,
                    WidthRequest = 130
                };
                AbsoluteLayout.SetLayoutBounds(soldOutFrame, new Rectangle(1, 0, -1, -1));
                AbsoluteLayout.SetLayoutFlags(soldOutFrame, AbsoluteLayoutFlags.PositionProportional);
                var soldOutLabel = new Label
                {
                    Text = "Slut",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                soldOutLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotAvailable"));
                soldOutFrame.Content = soldOutLabel;
                soldOutHolder.Children.Add(soldOutFrame);
                cartArea.Children.Add(soldOutHolder);
                bottomRow.Children.Add(cartArea);
                cellLayout.Children.Add(bottomRow);

                // Negative side margins let the divider extend 14 units past the left and right
                // edges of the cell layout.
                var separator = new BoxView
                {
                    Margin = new Thickness(-14, 10, -14, 0),
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    Color = new Color(0.9450980424880981, 0.9450980424880981, 0.9450980424880981, 1.0)
                };
                cellLayout.Children.Add(separator);

                return new ViewCell
                {
                    View = cellLayout
                };
            }

            /// <summary>
            /// Searches the objects in parentValues first, then falls back to the application's
            /// resources, whose indexer throws KeyNotFoundException if the key is missing there as
            /// well.
            /// </summary>
            private object FindStaticResource(string key)
            {
                foreach (var value in parentValues)
                {
                    // Checking IsResourcesCreated first avoids reading Resources on an element
                    // that has none, which would create an empty dictionary.
                    if (value is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                return Application.Current.Resources[key];
            }

            /// <summary>
            /// Returns the first object with that name from the first name scope in parentValues
            /// that knows it, or null when no scope has it.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope)
                    {
                        var found = scope.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
