/*
 * Builds the row cell for one basket item in code, instead of in XAML. The row has a header with
 * the item's name, price and original price, a nested list of the item's options, and a footer
 * with remove and change actions and the quantity. LoadBasketItemTemplate has the parameterless
 * factory shape that DataTemplate takes. Labels bind to the row's own binding context, but the tap
 * commands bind to the view model of the element named BasketViewPage. LoadOptionTemplate supplies
 * the views for the nested options, and TranslateText resolves localized text once, while the cell
 * is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
	public partial class BasketPage : ContentPage
	{
		private object LoadBasketItemTemplate ()
		{
			var cell = new ViewCell ();
			// Spacing of -1 makes each stacked section overlap the one above by one unit, so no
			// seam shows between header, options and footer.
			var rowLayout = new StackLayout
			{
				Style = FindStyle ("RowStrip"),
				Spacing = -1d
			};

			var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

			var nameLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center
			};
			var nameLabel = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = FindStyle ("BasketProductDetails"),
				VerticalTextAlignment = TextAlignment.End
			};
			nameLabel.SetBinding (Label.TextProperty, new Binding ("Name"));
			nameLayout.Children.Add (nameLabel);
			headerLayout.Children.Add (nameLayout);

			var priceLabel = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				HorizontalTextAlignment = TextAlignment.End,
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = FindStyle ("RemoveStyle"),
				VerticalTextAlignment = TextAlignment.End
			};
			// For Price 199 this shows "199:-". The original price below, for OriginalPrice 249,
			// shows "(249:-)".
			priceLabel.SetBinding (Label.TextProperty, new Binding ("Price", stringFormat: "{0}:-"));
			headerLayout.Children.Add (priceLabel);

			var originalPriceLabel = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				HorizontalTextAlignment = TextAlignment.End,
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = FindStyle ("RemoveStyle"),
				VerticalTextAlignment = TextAlignment.End
			};
			originalPriceLabel.SetBinding (Label.TextProperty, new Binding ("OriginalPrice", stringFormat: "({0}:-)"));
			headerLayout.Children.Add (originalPriceLabel);
			rowLayout.Children.Add (headerLayout);

			var optionsLayout = new StackLayout
			{
				Spacing = -6d,
				Padding = new Thickness (8d, 0d, 0d, 0d),
				BackgroundColor = Color.White
			};
			// Binding "." sets the row item itself as ItemsSource. The item must be enumerable for
			// any options to appear, and each of its elements gets a view from LoadOptionTemplate.
			optionsLayout.SetBinding (BindableLayout.ItemsSourceProperty, new Binding ("."));
			BindableLayout.SetItemTemplate (optionsLayout, new DataTemplate (LoadOptionTemplate));
			rowLayout.Children.Add (optionsLayout);

			var footerLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness (0d, 16d, 0d, 0d)
			};

			var actionsLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Orientation = StackOrientation.Horizontal
			};

			var removeLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var removeLabel = new Label
			{
				Style = FindStyle ("RemoveStyle"),
				Text = TranslateText ("Text_basket_remove")
			};
			var removeTap = new TapGestureRecognizer ();
			// The command is taken from the page's BindingContext, not from the row, because rows
			// only see their own item. The row item is sent as the command parameter.
			removeTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.RemoveItemFromCart", source: this.FindByName<object> ("BasketViewPage")));
			removeTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
			removeLabel.GestureRecognizers.Add (removeTap);
			removeLayout.Children.Add (removeLabel);
			actionsLayout.Children.Add (removeLayout);

			var changeLayout = new StackLayout { HorizontalOptions = LayoutOptions.End };
			// Starts hidden. Its tap runs the same RemoveItemFromCart command with the same
			// parameter as the remove label.
			var changeLabel = new Label
			{
				IsVisible = false,
				Style = FindStyle ("RemoveStyle"),
				Text = TranslateText ("Text_basket_change")
			};
			var changeTap = new TapGestureRecognizer ();
			changeTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.RemoveItemFromCart", source: this.FindByName<object> ("BasketViewPage")));
			changeTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
			changeLabel.GestureRecognizers.Add (changeTap);
			changeLayout.Children.Add (changeLabel);
			actionsLayout.Children.Add (changeLayout);
			footerLayout.Children.Add (actionsLayout);

			var quantityLayout = new StackLayout { HorizontalOptions = LayoutOptions.End };
			var quantityLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Style = FindStyle ("CountStyle")
			};
			// For Quantity 3 this shows "X 3".
			quantityLabel.SetBinding (Label.TextProperty, new Binding ("Quantity", stringFormat: "X {0}"));
			quantityLayout.Children.Add (quantityLabel);
			footerLayout.Children.Add (quantityLayout);
			rowLayout.Children.Add (footerLayout);

			cell.View = rowLayout;
			return cell;
		}

		private object LoadOptionTemplate ()
		{
			// Wraps CreateSubProductView as a parameterless method, so it can be passed to the
			// DataTemplate constructor.
			return CreateSubProductView ();
		}

		private static string TranslateText (string key)
		{
			// ProvideValue gets a null service provider. The result is a plain string, not a
			// binding, so it keeps the language that was active when the cell was built.
			return (string)new Localization.TranslateExtension { Text = key }.ProvideValue (null);
		}
	}
}
