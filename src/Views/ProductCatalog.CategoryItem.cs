/*
 * Builds, in code, the view for one category entry in the catalog: a label showing the category
 * name over a thin underline bar, both colored by data triggers on the item's IsActive value. The
 * container, label and bar each get their own tap recognizer, bound to a command on the page's
 * binding context, with the tapped item passed as the parameter. Resource lookups check the page's
 * resources first, then the application's, and throw if neither has the key.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
        private View CreateCategoryItemView()
        {
            // The negative spacing pulls the underline bar up against the label text.
            var stackLayout = new StackLayout
            {
                Margin = new Thickness(5d, 0d, 5d, 0d),
                Spacing = -6.0
            };
            stackLayout.GestureRecognizers.Add(CreateCategoryTapGesture());

            var label = new Label
            {
                Style = (Style)FindPageResource("CategoryLabel"),
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, "CategoryName");

            // There is one trigger per IsActive state; each sets the text color from its own
            // resource.
            var labelActiveTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsActive"),
                Value = "True"
            };
            labelActiveTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = FindPageResource("CategoryLableActiveColor")
            });
            label.Triggers.Add(labelActiveTrigger);

            var labelInactiveTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsActive"),
                Value = "False"
            };
            labelInactiveTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = FindPageResource("CategoryLableInActiveColor")
            });
            label.Triggers.Add(labelInactiveTrigger);

            label.GestureRecognizers.Add(CreateCategoryTapGesture());
            stackLayout.Children.Add(label);

            // The bar starts transparent, so an inactive item shows no underline; only the active
            // trigger gives it a color.
            var boxView = new BoxView
            {
                HeightRequest = 5.0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Color = Color.Transparent
            };

            var boxActiveTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("IsActive"),
                Value = "True"
            };
            boxActiveTrigger.Setters.Add(new Setter
            {
                Property = BoxView.ColorProperty,
                Value = FindPageResource("CategoryLableActiveColor")
            });
            boxActiveTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.HeightRequestProperty,
                Value = 5.0
            });
            boxView.Triggers.Add(boxActiveTrigger);

            // Each child gets a tap recognizer as well as the container, so a tap on the label or
            // the bar also fires the command.
            boxView.GestureRecognizers.Add(CreateCategoryTapGesture());
            stackLayout.Children.Add(boxView);

            return stackLayout;
        }

        private TapGestureRecognizer CreateCategoryTapGesture()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The command comes from the element named "ProductCatalogPage", not from the item,
            // because the item's own binding context is the category.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.CatagoryNavigated", source: FindByName("ProductCatalogPage")));
            // "." binds to the item's binding context, so the command receives the tapped
            // category.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            return tapGestureRecognizer;
        }

        private object FindPageResource(string key)
        {
            // Page resources are checked first, so a page-level key takes precedence over an
            // application-level one.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // A missing key throws, so the error shows up while the view is being built.
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }
    }
}
