/*
 * Builds in code the list cell shown for each order line on the summary page: a white horizontal
 * row of three labels bound to the line's Quantity, Name and Price. The template property gives a
 * DataTemplate that calls the cell factory for each item. Row height and label styles are looked
 * up in page resources first, then in application resources.
 */
using TELVETO.Localization;
using TELVETO.ValueConverters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    public partial class OrderSummaryPage : ContentPage
    {
        /// <summary>
        /// Expression-bodied, so each read returns a new template object.
        /// </summary>
        private DataTemplate OrderLineTemplate => new DataTemplate(CreateOrderLineCell);

        private object FindStaticResource(string key)
        {
            // Page resources take precedence, so the page can override application-wide values; a
            // key found in neither dictionary makes the application indexer throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private ViewCell CreateOrderLineCell()
        {
            var cell = new ViewCell();
            cell.Height = (double)FindStaticResource("HeightViewCell");

            var row = new StackLayout
            {
                Padding = new Thickness(15, 0, 15, 0),
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal
            };

            var quantityLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)FindStaticResource("ProductDetails"),
                MinimumWidthRequest = 32
            };
            // A Quantity of 2 is shown as "2 X".
            quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity", stringFormat: "{0} X"));
            row.Children.Add(quantityLabel);

            // StartAndExpand lets the name take the space between the fixed-width quantity and
            // price, wrapping long names onto more lines.
            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)FindStaticResource("ProductDetails")
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            row.Children.Add(nameLabel);

            var priceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Style)FindStaticResource("ProductDetails"),
                MinimumWidthRequest = 75
            };
            // A Price of 120 is shown as "120:-".
            priceLabel.SetBinding(Label.TextProperty, new Binding("Price", stringFormat: "{0}:-"));
            row.Children.Add(priceLabel);

            cell.View = row;
            return cell;
        }
    }
}
