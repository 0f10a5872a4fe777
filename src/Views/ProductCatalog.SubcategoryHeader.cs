/*
 * Builds the row template for a collapsible subcategory header and looks up named styles. Each row
 * binds to an item exposing SubCategoryName and IsCollapsed. A tap hands that item to
 * AccordianCommand on the page's binding context, and IsCollapsed decides which of two arrows is
 * visible. GetStyle checks page resources before application resources.
 */
using Xamarin.Forms;
using TELVETO.CustomViews;
using TELVETO.ValueConverters;

namespace TELVETO
{
	public partial class ProductCatalog : ContentPage
	{
		//Header row of a collapsible subcategory in the catalog
		private DataTemplate CreateSubcategoryHeaderTemplate()
		{
			return new DataTemplate(() =>
			{
				var headerLayout = new AbsoluteLayout
				{
					BackgroundColor = Color.White
				};

				// Tapping the header opens or closes the subcategory
				var headerTap = new TapGestureRecognizer();
				// Using the page as source makes the path resolve against the page rather than the
				// row item, so the command lives on the page's BindingContext.
				headerTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AccordianCommand", source: this));
				// The "." path passes the whole row item, telling the command which subcategory
				// was tapped.
				headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				headerLayout.GestureRecognizers.Add(headerTap);

				var subCategoryLabel = new Label
				{
					HorizontalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.Center,
					Style = GetStyle("SubCategoryLabel"),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				// With all flags proportional, (0, 0, 1, 1) makes the label fill the whole row.
				AbsoluteLayout.SetLayoutBounds(subCategoryLabel, new Rectangle(0, 0, 1, 1));
				AbsoluteLayout.SetLayoutFlags(subCategoryLabel, AbsoluteLayoutFlags.All);
				subCategoryLabel.SetBinding(Label.TextProperty, "SubCategoryName");
				headerLayout.Children.Add(subCategoryLabel);

				// Arrow shown while the subcategory is closed
				var arrowDown = new CustomImageView
				{
					Margin = new Thickness(0, 0, 20, 0),
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				// X of 1 pins the box to the right edge; on a 400-wide row a width of 0.1 gives 40
				// units at x = (400 - 40) * 1 = 360.
				AbsoluteLayout.SetLayoutBounds(arrowDown, new Rectangle(1, 0, 0.1, 1));
				AbsoluteLayout.SetLayoutFlags(arrowDown, AbsoluteLayoutFlags.All);
				arrowDown.SetBinding(VisualElement.IsVisibleProperty, "IsCollapsed");
				arrowDown.SetValue(Image.SourceProperty, ImageSource.FromFile("SubGroupArrowDown.png"));
				headerLayout.Children.Add(arrowDown);

				// Arrow shown while the subcategory is open
				var arrowUp = new CustomImageView
				{
					Margin = new Thickness(0, 0, 20, 0),
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				AbsoluteLayout.SetLayoutBounds(arrowUp, new Rectangle(1, 0, 0.2, 1));
				AbsoluteLayout.SetLayoutFlags(arrowUp, AbsoluteLayoutFlags.All);
				// The inverted binding means exactly one of the two arrows shows for any
				// IsCollapsed value.
				arrowUp.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCollapsed", converter: new InverseBooleanConverter()));
				arrowUp.SetValue(Image.SourceProperty, ImageSource.FromFile("SubGroupArrowUp.png"));
				headerLayout.Children.Add(arrowUp);

				var divider = new BoxView
				{
					Color = Color.FromHex("#F1F1F1")
				};
				// Y of 1 pins the divider to the bottom; 0.03 of the 54 row height is about 1.6
				// units.
				AbsoluteLayout.SetLayoutBounds(divider, new Rectangle(0, 1, 1, 0.03));
				AbsoluteLayout.SetLayoutFlags(divider, AbsoluteLayoutFlags.All);
				headerLayout.Children.Add(divider);

				return new ViewCell
				{
					Height = 54,
					View = headerLayout
				};
			});
		}

		private Style GetStyle(string key)
		{
			object style;
			// Page resources win over application resources for the same key, and a non-Style
			// value under the key yields null.
			if (Resources != null && Resources.TryGetValue(key, out style))
				return style as Style;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out style))
				return style as Style;
			return null;
		}
	}
}
