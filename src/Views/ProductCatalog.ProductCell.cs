/*
 * Builds the catalog page's product list cell in code and wires the page to the view model it is
 * given. The constructor stores that view model, loads the XAML, calls LoadTemplates and then
 * makes the view model the page's BindingContext. CreateProductCell looks up colors and styles
 * through GetTemplateResource and assembles nested stack layouts. Its labels, images and
 * visibility flags bind to the product item behind each cell. The add and remove buttons instead
 * bind their commands to the page's BindingContext and pass the product item itself as the command
 * parameter.
 */
using System.ComponentModel;
using TELVETO.Model;
using TELVETO.ValueConverters;
using TELVETO.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
        /// <summary>
        /// View model received by the constructor; it becomes the page's BindingContext, which the
        /// cell's add and remove commands reach through the page.
        /// </summary>
        private ProductCatalogViewModel viewModel;
        BasketViewModel cViewModel;
        private PersonalServiceViewModel prsonalAccountViewModel;

        public ProductCatalog(ProductCatalogViewModel viewModel)
        {
            this.viewModel = viewModel;

            // InitializeComponent has to run first because it loads the XAML, including the
            // page-level Resources that GetTemplateResource checks before falling back to the
            // application.
            InitializeComponent();
            LoadTemplates();
            // Set last, so BindingContext now holds this view model; cell bindings with the path
            // "BindingContext.…" and the page as source resolve their commands and IsGroupDisabled
            // against it.
            BindingContext = this.viewModel;
        }

        /// <summary>
        /// Page resources win over application resources with the same key. If neither defines the
        /// key, the application dictionary's indexer throws. Callers hard-cast the result, so an
        /// entry of the wrong type throws InvalidCastException.
        /// </summary>
        private object GetTemplateResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private ViewCell CreateProductCell()
        {
            // Looked up once per cell and shared by the offered, old, regular price and count
            // labels, so they all use the same color.
            var priceColor = (Color)GetTemplateResource("TextColorForImageTemplate");

            var root = new StackLayout
            {
                Style = (Style)GetTemplateResource("ProductComponentNoImages")
            };

            var header = new StackLayout
            {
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
                Source = ImageSource.FromFile("DealHighlighter.png"),
                VerticalOptions = LayoutOptions.Center
            };
            // The deal marker appears only for items whose IsSpecialSale is true.
            dealImage.SetBinding(VisualElement.IsVisibleProperty, "IsSpecialSale");
            titleRow.Children.Add(dealImage);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)GetTemplateResource("ProductLabel")
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            titleRow.Children.Add(nameLabel);

            header.Children.Add(titleRow);

            var descriptionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)GetTemplateResource("ProductLabelDescription")
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            header.Children.Add(descriptionLabel);

            root.Children.Add(header);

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
            // Shown only when IsDiscountedSale is true. The regular price group below binds the
            // same flag through InverseBooleanConverter, so for a boolean flag exactly one of the
            // two price groups is visible.
            discountedPrices.SetBinding(VisualElement.IsVisibleProperty, "IsDiscountedSale");

            var offeredPriceLayout = new StackLayout();
            var offeredPriceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)GetTemplateResource("ProductLabelPrice"),
                TextColor = priceColor
            };
            // Example: with OfferedPrice 79 the label reads "79:-", and next to it the old price
            // label reads "(99):-" for a BasePrice of 99.
            offeredPriceLabel.SetBinding(Label.TextProperty, new Binding("OfferedPrice", stringFormat: "{0}:-"));
            offeredPriceLayout.Children.Add(offeredPriceLabel);
            discountedPrices.Children.Add(offeredPriceLayout);

            var oldPriceLayout = new StackLayout();
            var oldPriceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)GetTemplateResource("ProductLabelPrice"),
                TextColor = priceColor
            };
            oldPriceLabel.SetBinding(Label.TextProperty, new Binding("BasePrice", stringFormat: "({0}):-"));
            oldPriceLayout.Children.Add(oldPriceLabel);
            discountedPrices.Children.Add(oldPriceLayout);

            bottomRow.Children.Add(discountedPrices);

            var regularPrice = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            // Inverse of the discounted group, so a non-discounted item with BasePrice 99 shows
            // only "99:-".
            regularPrice.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDiscountedSale", converter: new InverseBooleanConverter()));

            var basePriceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)GetTemplateResource("ProductLabelPrice"),
                TextColor = priceColor
            };
            basePriceLabel.SetBinding(Label.TextProperty, new Binding("BasePrice", stringFormat: "{0}:-"));
            regularPrice.Children.Add(basePriceLabel);

            bottomRow.Children.Add(regularPrice);

            // Right margin of 10 keeps the buttons and sold-out badge off the cell's right edge.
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

            var removeLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start
            };
            // The whole remove area, including the button, is hidden unless the item is in the
            // cart, whatever the button's own trigger sets.
            removeLayout.SetBinding(VisualElement.IsVisibleProperty, "AddedToCart");

            var removeButton = new ImageButton
            {
                HeightRequest = 33,
                HorizontalOptions = LayoutOptions.Start,
                Source = ImageSource.FromFile("removeproduct.png"),
                WidthRequest = 33
            };
            removeButton.SetBinding(VisualElement.IsVisibleProperty, "AddedToCart");
            // The cell's BindingContext is the product item, so the page is set as the binding
            // source to reach the view model's RemoveFromCart command. The "." parameter binding
            // then hands that command the product item.
            removeButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.RemoveFromCart", source: this));
            removeButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            // When all four conditions hold, this trigger sets the button visible. The conditions
            // are: service not closed, item available, the page view model's IsGroupDisabled
            // false, and PAId converting to true. Because the button sits inside removeLayout, it
            // still shows only when AddedToCart is also true.
            var removeTrigger = new MultiTrigger(typeof(ImageButton));
            removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsServiceClosed"), Value = false });
            removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsNotAvailable"), Value = false });
            removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.IsGroupDisabled", source: this), Value = false });
            removeTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("PAId", converter: new LongToBoolConverter()), Value = true });
            removeTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            removeButton.Triggers.Add(removeTrigger);

            removeLayout.Children.Add(removeButton);
            cartButtons.Children.Add(removeLayout);

            // Fixed width of 40 with horizontal padding of 10 keeps the count centered between the
            // remove and add buttons.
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
                Style = (Style)GetTemplateResource("ProductLabelAddToCart"),
                TextColor = priceColor,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            countLabel.SetBinding(VisualElement.IsVisibleProperty, "AddedToCart");
            // Displays AddedCount, but only while AddedToCart is true, so an item not in the cart
            // shows no number.
            countLabel.SetBinding(Label.TextProperty, "AddedCount");
            countLayout.Children.Add(countLabel);
            cartButtons.Children.Add(countLayout);

            var addLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End
            };

            // Starts hidden and has no visibility binding of its own, so only addTrigger below can
            // show it.
            var addButton = new ImageButton
            {
                HeightRequest = 33,
                HorizontalOptions = LayoutOptions.End,
                IsVisible = false,
                Source = ImageSource.FromFile("addproduct.png"),
                WidthRequest = 33
            };
            // Same pattern as the remove button: the command comes from the page's view model and
            // the parameter is the product item.
            addButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.AddToCart", source: this));
            addButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            // Same four conditions as the remove trigger, so the add button is shown exactly when
            // they all hold, independent of AddedToCart.
            var addTrigger = new MultiTrigger(typeof(ImageButton));
            addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsNotAvailable"), Value = false });
            addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsServiceClosed"), Value = false });
            addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.IsGroupDisabled", source: this), Value = false });
            addTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("PAId", converter: new LongToBoolConverter()), Value = true });
            addTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            addButton.Triggers.Add(addTrigger);

            addLayout.Children.Add(addButton);
            cartButtons.Children.Add(addLayout);

            cartArea.Children.Add(cartButtons);

            var soldOutLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            // The sold-out badge area appears only for items whose IsNotAvailable is true, the
            // same flag that suppresses both cart triggers.
            soldOutLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotAvailable");

            // A CornerRadius of 22 is half the 44 height request, giving the badge fully rounded
            // ends.
            var soldOutFrame = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.FromHex("#C94242"),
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
            // The label carries the same IsNotAvailable binding as its enclosing layout.
            soldOutLabel.SetBinding(VisualElement.IsVisibleProperty, "IsNotAvailable");
            soldOutFrame.Content = soldOutLabel;

            soldOutLayout.Children.Add(soldOutFrame);
            cartArea.Children.Add(soldOutLayout);

            bottomRow.Children.Add(cartArea);
            root.Children.Add(bottomRow);

            // Negative left and right margins of 14 let the one-unit separator line reach 14 units
            // past each side of the root layout's content area.
            var separator = new BoxView
            {
                Margin = new Thickness(-14, 10, -14, 0),
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                Color = Color.FromHex("#F1F1F1")
            };
            root.Children.Add(separator);

            // Each call builds a fresh control tree, so every cell gets its own controls and
            // bindings rather than sharing instances.
            return new ViewCell { View = root };
        }
    }
}
