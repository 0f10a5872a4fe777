/*
 * Sets up the order summary page, with the view model passed to the constructor as its binding
 * context. It also provides list rows that pair an item's name with its price. Each row's labels
 * take the shared "SubProductDetails" style, which FindStyle looks up first in the page's
 * resources and then in the application's.
 */
using TELVETO.ValueConverters;
using TELVETO.ViewModel;
using Xamarin.Forms;

namespace TELVETO
{
    public partial class OrderSummaryPage : ContentPage
    {
        private OrderSummaryViewModel _viewModel;
        private ListView subDetailList;
        public OrderSummaryPage(OrderSummaryViewModel vm)
        {
            InitializeComponent();
            _viewModel = vm;
            // Bindings on the page resolve against the view model from this point on.
            this.BindingContext = _viewModel;
            RemoveRedundentViews(vm.ProductImage);

        }

        /// <summary>
        /// The casts assume that the list's item template produces a ViewCell whose View is a
        /// Layout&lt;View&gt;; any other shape throws InvalidCastException.
        /// </summary>
        private void RemoveRedundentViews(ImageSource imgSource)
        {
            DataTemplate gridTemplate = subDetailList.ItemTemplate;
            if (((Layout<View>)((ViewCell)gridTemplate.CreateContent()).View).Children.Count == 1)
            {
                for (int i = 0; i < ((Layout<View>)((ViewCell)gridTemplate.CreateContent()).View).Children.Count; i++)
                {
                    View view = ((Layout<View>)((ViewCell)gridTemplate.CreateContent()).View).Children[i];
                    // The exact type comparison skips subclasses of Image, and a null imgSource
                    // leaves every image unchanged.
                    if (view.GetType() == typeof(Image) && imgSource != null)
                    {
                        Image img = (Image)view;
                        img.Source = imgSource;
                    }
                    else if (view == null)
                    {
                        ((Layout<View>)((ViewCell)gridTemplate.CreateContent()).View).Children.Remove(view);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one row with the name on the left, truncated at the tail, and the price pushed to
        /// the right. Both bind to the cell's BindingContext, which is the list item.
        /// </summary>
        private ViewCell CreateSubDetailCell()
        {
            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = FindStyle("SubProductDetails")
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var priceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Style = FindStyle("SubProductDetails")
            };
            // For a Price of 120, the label reads "120:-".
            priceLabel.SetBinding(Label.TextProperty, "Price", stringFormat: "{0}:-");

            var rowLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            rowLayout.Children.Add(nameLabel);
            rowLayout.Children.Add(priceLabel);

            // Adds 15 units of horizontal padding on a white background.
            var outerLayout = new StackLayout
            {
                Padding = new Thickness(15, 0, 15, 0),
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal
            };
            outerLayout.Children.Add(rowLayout);

            return new ViewCell { View = outerLayout };
        }

        /// <summary>
        /// Page resources take precedence over application resources. A missing key or a non-Style
        /// value yields null, so the label keeps its default appearance.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
