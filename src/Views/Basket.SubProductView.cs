/*
 * Builds the row layout for sub-products on the basket page: each row is a horizontal stack with
 * the bound Name on the left and the bound Price on the right.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
	public partial class BasketPage : ContentPage
	{
		/// <summary>
		/// A new template is created each time this property is read, and it calls
		/// CreateSubProductView for every row it builds.
		/// </summary>
		private DataTemplate SubProductTemplate => new DataTemplate (CreateSubProductView);

		private object CreateSubProductView ()
		{
			// A Spacing of -6 overlaps neighbouring children by six units instead of separating
			// them.
			var layout = new StackLayout
			{
				Padding = new Thickness (0, 10, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = -6,
				Orientation = StackOrientation.Horizontal
			};

			// The name expands into the spare width and is truncated at the tail, so long names
			// leave room for the price.
			var nameLabel = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = FindStyle ("SubProductDetails")
			};
			nameLabel.SetBinding (Label.TextProperty, "Name");
			nameLabel.VerticalTextAlignment = TextAlignment.Start;
			layout.Children.Add (nameLabel);

			var priceLabel = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				HorizontalTextAlignment = TextAlignment.End,
				Style = FindStyle ("SubProductDetails")
			};
			// The "{0}" format renders Price with its default string conversion.
			priceLabel.SetBinding (Label.TextProperty, "Price", stringFormat: "{0}");
			priceLabel.VerticalTextAlignment = TextAlignment.Start;
			layout.Children.Add (priceLabel);

			return layout;
		}
	}
}
