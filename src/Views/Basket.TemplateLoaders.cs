/*
 * Builds the visual tree for one basket row and for the sub-items nested inside it. Each row is a
 * ViewCell holding three parts: a header with the bound product name and price, a bindable list of
 * sub-items, and a footer with remove and change labels and minus and plus quantity images. The
 * tap commands are read from the BindingContext of the page element named "BasketViewPage", and
 * each tap passes the row's own item as its parameter. NormalProductTemplateLoader hands a
 * SubProductTemplateLoader an extended parent chain, and that loader asks the page for each
 * sub-item view. Both loaders need root set, and the outer one also needs parentValues set, before
 * LoadDataTemplate is called.
 */
using System;
using TELVETO.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    public partial class BasketPage : ContentPage
    {
        private sealed partial class NormalProductTemplateLoader
        {
            /// <summary>
            /// Chain of enclosing objects from the caller. It must be non-null before
            /// LoadDataTemplate runs, because its Length sizes the sub-item loader's array.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Page that supplies named elements, style resources and sub-product views.
            /// </summary>
            internal BasketPage root;

            /// <summary>
            /// Creates a new, unshared cell on every call, so the list can call it once per row it
            /// realizes.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var rowLayout = new StackLayout();
                // Each cell gets its own name scope, so every row can register "PName" without
                // clashing with other rows.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                var productName = new Label();
                ((INameScope)nameScope).RegisterName("PName", productName);
                // Uses the registered name as StyleId only when no StyleId was already set.
                if (productName.StyleId == null) productName.StyleId = "PName";

                // The page element is used as an explicit binding source so that command paths
                // like "BindingContext.AddOneToCart" go to the page's context, not to the row
                // item.
                var basketViewPage = root.FindByName<object>("BasketViewPage");

                rowLayout.Style = FindStyle("RowStrip");
                // Negative spacing pulls the header, item list and footer one unit into each
                // other.
                rowLayout.Spacing = -1;

                var headerLayout = new StackLayout();
                headerLayout.Orientation = StackOrientation.Horizontal;

                var nameLayout = new StackLayout();
                nameLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
                nameLayout.Orientation = StackOrientation.Horizontal;
                nameLayout.VerticalOptions = LayoutOptions.Center;

                productName.HorizontalOptions = LayoutOptions.StartAndExpand;
                productName.HorizontalTextAlignment = TextAlignment.Start;
                productName.LineBreakMode = LineBreakMode.TailTruncation;
                productName.Style = FindStyle("BasketProductDetails");
                productName.SetBinding(Label.TextProperty, new Binding("Name"));
                productName.VerticalTextAlignment = TextAlignment.End;
                nameLayout.Children.Add(productName);
                headerLayout.Children.Add(nameLayout);

                var priceLabel = new Label();
                priceLabel.HorizontalOptions = LayoutOptions.End;
                priceLabel.HorizontalTextAlignment = TextAlignment.End;
                priceLabel.LineBreakMode = LineBreakMode.TailTruncation;
                priceLabel.Style = FindStyle("RemoveStyle");
                // Appends ":-" to the price, so a Price of 120 shows as "120:-".
                priceLabel.SetBinding(Label.TextProperty, new Binding("Price", stringFormat: "{0}:-"));
                priceLabel.VerticalTextAlignment = TextAlignment.End;
                headerLayout.Children.Add(priceLabel);
                rowLayout.Children.Add(headerLayout);

                var itemsLayout = new StackLayout();
                // Binding "." makes the row item itself the ItemsSource, so the row item has to be
                // enumerable. Each element gets the item template set below.
                itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("."));
                itemsLayout.Spacing = -6;
                itemsLayout.Padding = new Thickness(8, 0, 0, 0);
                itemsLayout.BackgroundColor = Color.White;

                var itemsTemplate = new DataTemplate();
                var itemLoader = new SubProductTemplateLoader();
                // Puts four new ancestors in front of the inherited chain. With 2 inherited
                // entries, the array has 6 slots: 0 to 3 are set below and 4 to 5 are copied.
                var itemParents = new object[parentValues.Length + 4];
                Array.Copy(parentValues, 0, itemParents, 4, parentValues.Length);
                itemParents[0] = itemsTemplate;
                itemParents[1] = itemsLayout;
                itemParents[2] = rowLayout;
                itemParents[3] = cell;
                itemLoader.parentValues = itemParents;
                itemLoader.root = root;
                ((IDataTemplate)itemsTemplate).LoadTemplate = itemLoader.LoadDataTemplate;
                BindableLayout.SetItemTemplate(itemsLayout, itemsTemplate);
                rowLayout.Children.Add(itemsLayout);

                var footerLayout = new StackLayout();
                footerLayout.Orientation = StackOrientation.Horizontal;
                footerLayout.Padding = new Thickness(0, 16, 0, 0);

                var actionsLayout = new StackLayout();
                actionsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                actionsLayout.Orientation = StackOrientation.Horizontal;

                var removeLayout = new StackLayout();
                removeLayout.HorizontalOptions = LayoutOptions.End;
                removeLayout.VerticalOptions = LayoutOptions.Center;

                var removeLabel = new Label();
                removeLabel.Style = FindStyle("RemoveStyle");
                // The label text is resolved once, when the cell is built, so it does not follow
                // later language changes.
                removeLabel.Text = Translate("Text_basket_remove");
                var removeTap = new TapGestureRecognizer();
                // Removes the whole row item. The bound item itself is passed as the command
                // parameter.
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveItemFromCart", source: basketViewPage));
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                removeLabel.GestureRecognizers.Add(removeTap);
                removeLayout.Children.Add(removeLabel);
                actionsLayout.Children.Add(removeLayout);

                var changeLayout = new StackLayout();
                changeLayout.HorizontalOptions = LayoutOptions.End;

                var changeLabel = new Label();
                // Hidden by default. Its tap binding stays in place but cannot fire while the
                // label is invisible.
                changeLabel.IsVisible = false;
                changeLabel.Style = FindStyle("RemoveStyle");
                changeLabel.Text = Translate("Text_basket_change");
                var changeTap = new TapGestureRecognizer();
                changeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveItemFromCart", source: basketViewPage));
                changeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                changeLabel.GestureRecognizers.Add(changeTap);
                changeLayout.Children.Add(changeLabel);
                actionsLayout.Children.Add(changeLayout);
                footerLayout.Children.Add(actionsLayout);

                var quantityLayout = new StackLayout();
                quantityLayout.HorizontalOptions = LayoutOptions.End;
                quantityLayout.Orientation = StackOrientation.Horizontal;
                quantityLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                // A fixed width keeps the minus, count and plus controls in a column of the same
                // size on every row.
                quantityLayout.WidthRequest = 100;

                var reduceImage = new Image();
                reduceImage.HorizontalOptions = LayoutOptions.Start;
                reduceImage.Source = "reduceitem.png";
                reduceImage.Style = FindStyle("ImageIconStyle");
                reduceImage.VerticalOptions = LayoutOptions.CenterAndExpand;
                var reduceTap = new TapGestureRecognizer();
                // The minus image calls RemoveOneFromCart with the row item.
                reduceTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveOneFromCart", source: basketViewPage));
                reduceTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                reduceImage.GestureRecognizers.Add(reduceTap);
                quantityLayout.Children.Add(reduceImage);

                var quantityLabel = new Label();
                quantityLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                quantityLabel.HorizontalTextAlignment = TextAlignment.Center;
                quantityLabel.Style = FindStyle("CountStyle");
                quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity"));
                quantityLayout.Children.Add(quantityLabel);

                var addImage = new Image();
                addImage.HorizontalOptions = LayoutOptions.End;
                addImage.Source = "additem.png";
                addImage.Style = FindStyle("ImageIconStyle");
                addImage.VerticalOptions = LayoutOptions.CenterAndExpand;
                var addTap = new TapGestureRecognizer();
                // The plus image calls AddOneToCart with the row item.
                addTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AddOneToCart", source: basketViewPage));
                addTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                addImage.GestureRecognizers.Add(addTap);
                quantityLayout.Children.Add(addImage);

                footerLayout.Children.Add(quantityLayout);
                rowLayout.Children.Add(footerLayout);

                // The row layout becomes the cell's content only after all of its children are
                // attached.
                cell.View = rowLayout;
                return cell;
            }

            /// <summary>
            /// Looks in the page's resources first, then in the application's resources. Returns
            /// null when neither has the key, which leaves the default style in place. A key that
            /// holds a non-Style value throws InvalidCastException.
            /// </summary>
            private Style FindStyle(string key)
            {
                object value;
                if (root.Resources != null && root.Resources.TryGetValue(key, out value))
                    return (Style)value;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return (Style)value;
                return null;
            }

            private static string Translate(string key)
            {
                // Calls the markup extension directly with no service provider and casts the
                // result to string.
                return (string)new TranslateExtension { Text = key }.ProvideValue(null);
            }
        }

        private sealed partial class SubProductTemplateLoader
        {
            internal object[] parentValues;
            internal BasketPage root;

            internal object LoadDataTemplate()
            {
                // Every sub-item view comes from the page's CreateSubProductView, so root must be
                // set before the layout loads any item.
                return root.CreateSubProductView();
            }
        }
    }
}
