/*
 * Builds the per-item view for a product list as a vertical stack of image, text, price and cart
 * controls, each bound to a Product's properties. Bindings and data triggers switch which controls
 * are visible, depending on whether the product is discounted, in the cart or unavailable. The
 * cart buttons take their commands from the page's own BindingContext and pass the item itself as
 * the parameter.
 */
namespace TELVETO
{
	using Xamarin.Forms;
	using TELVETO.Model;

	public partial class ProductCatalog : ContentPage
	{
		private DataTemplate CreateProductItemTemplate()
		{
			// The factory lambda runs once for each realized item, so every item gets its own
			// control tree; bindings without an explicit source resolve against that item's
			// BindingContext.
			return new DataTemplate(() =>
			{
				var productImage = new Image { Aspect = Aspect.AspectFit, HeightRequest = 150 };
				productImage.SetBinding(Image.SourceProperty, nameof(Product.ImageURL));

				var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
				nameLabel.SetBinding(Label.TextProperty, nameof(Product.Name));

				var descriptionLabel = new Label { FontSize = 12 };
				descriptionLabel.SetBinding(Label.TextProperty, nameof(Product.Description));

				var discountLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
				discountLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(Product.IsDiscountedSale));

				var offeredPriceLabel = new Label { FontAttributes = FontAttributes.Bold };
				offeredPriceLabel.SetBinding(Label.TextProperty, nameof(Product.OfferedPrice));

				var struckBasePriceLabel = new Label { TextDecorations = TextDecorations.Strikethrough };
				struckBasePriceLabel.SetBinding(Label.TextProperty, nameof(Product.BasePrice));

				discountLayout.Children.Add(offeredPriceLabel);
				discountLayout.Children.Add(struckBasePriceLabel);

				var basePriceLabel = new Label { FontAttributes = FontAttributes.Bold };
				// While IsDiscountedSale is true this trigger hides the plain base price, and the
				// discount row above becomes visible, so only one price presentation shows; when
				// the value turns false the setter reverts and the plain price returns.
				var discountTrigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding(nameof(Product.IsDiscountedSale)),
					Value = true
				};
				discountTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
				basePriceLabel.Triggers.Add(discountTrigger);
				basePriceLabel.SetBinding(Label.TextProperty, nameof(Product.BasePrice));

				var addToCartButton = new Button { Text = "Add to cart" };
				// The button hides once AddedToCart is true, while the "In cart" label and the
				// quantity row become visible, so the two states never show together.
				var addedTrigger = new DataTrigger(typeof(Button))
				{
					Binding = new Binding(nameof(Product.AddedToCart)),
					Value = true
				};
				addedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
				addToCartButton.Triggers.Add(addedTrigger);

				var addedLabel = new Label { Text = "In cart" };
				addedLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(Product.AddedToCart));

				// Binding to the page as source makes the path read the page's BindingContext, not
				// the item's; the "." parameter hands the bound Product itself to the command.
				addToCartButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.AddToCart", source: this));
				addToCartButton.SetBinding(Button.CommandParameterProperty, ".");

				var quantityLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
				quantityLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(Product.AddedToCart));

				var addedCountLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
				addedCountLabel.SetBinding(Label.TextProperty, nameof(Product.AddedCount));

				var removeButton = new Button { Text = "-" };
				// Removing works like adding, with the same page-level source and the item as
				// parameter.
				removeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.RemoveFromCart", source: this));
				removeButton.SetBinding(Button.CommandParameterProperty, ".");

				quantityLayout.Children.Add(removeButton);
				quantityLayout.Children.Add(addedCountLabel);

				var soldOutLabel = new Label { Text = "Sold out", TextColor = Color.Red };
				soldOutLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(Product.IsNotAvailable));

				// While IsNotAvailable is true the image fades to 0.5 opacity and "Sold out"
				// appears; both revert when the value becomes false.
				var notAvailableTrigger = new DataTrigger(typeof(Image))
				{
					Binding = new Binding(nameof(Product.IsNotAvailable)),
					Value = true
				};
				notAvailableTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });
				productImage.Triggers.Add(notAvailableTrigger);

				// Children are added in display order, top to bottom.
				var layout = new StackLayout { Padding = 8 };
				layout.Children.Add(productImage);
				layout.Children.Add(nameLabel);
				layout.Children.Add(descriptionLabel);
				layout.Children.Add(discountLayout);
				layout.Children.Add(basePriceLabel);
				layout.Children.Add(addToCartButton);
				layout.Children.Add(addedLabel);
				layout.Children.Add(quantityLayout);
				layout.Children.Add(soldOutLabel);

				return layout;
			});
		}
	}
}
