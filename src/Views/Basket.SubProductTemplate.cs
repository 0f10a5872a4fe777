/*
 * Builds a data template for a sub-product row: a horizontal stack with a left-aligned,
 * tail-truncated name and a right-aligned price. Both labels get their style from a lookup that
 * checks page resources before application resources and throws when neither has the key.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace TELVETO
{
    /// <summary>
    /// Class BasketPage.
    /// Implements the <see cref="ContentPage" />
    /// </summary>
    /// <seealso cref="ContentPage" />
    public partial class BasketPage : ContentPage
    {
        #region Templates

        /// <summary>
        /// Creates the template for a single sub-product row (name and price).
        /// </summary>
        private DataTemplate CreateSubProductTemplate()
        {
            // The factory lambda runs for each rendered item, so every row gets its own labels.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = FindStyle("SubProductDetails"),
                    VerticalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var priceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = FindStyle("SubProductDetails"),
                    VerticalTextAlignment = TextAlignment.Start
                };
                // The price gets a trailing ":-", so a Price of 49 shows as "49:-".
                priceLabel.SetBinding(Label.TextProperty, "Price", stringFormat: "{0}:-");

                // Because the name label uses StartAndExpand, it takes the spare width and pushes
                // the price to the right edge.
                return new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 10, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    Children = { nameLabel, priceLabel }
                };
            });
        }

        /// <summary>
        /// Looks up a style by key in the page resources, then in the application resources.
        /// </summary>
        private Style FindStyle(string key)
        {
            // Page resources are checked first, so a page style with the same key overrides the
            // application one.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
            {
                // The cast throws InvalidCastException if the key maps to a resource that isn't a
                // Style.
                return (Style)pageValue;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return (Style)appValue;
            }

            // A missing key throws instead of returning null, so the error appears when a row is
            // built.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        #endregion
    }
}
