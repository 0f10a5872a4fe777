/*
 * Builds the order summary page in code: a title bar above an absolute layout that overlays the
 * order summary, an empty-order message and a centred busy indicator. The empty-order message
 * binds to the summary's own visibility, so it shows only while the summary is hidden. Texts,
 * visibility and commands come from bindings on the binding context. List headers and rows are
 * built by template loaders that call back into the page.
 */
using TELVETO.CustomViews;
using TELVETO.Localization;
using TELVETO.ValueConverters;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using iOS = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace TELVETO
{
    public partial class OrderSummaryPage : ContentPage
    {
        private OrderSummaryPage OrderSummaryViewPage;
        private StackLayout summaryStack;
        private StackLayout major;
        private Image successImage;
        private Image refundImage;

        /// <summary>
        /// Creates the named element fields and sets subDetailList, so it must run before any code
        /// that uses them.
        /// </summary>
        private void InitializeComponent()
        {
            var pageStack = new StackLayout();
            var contentLayout = new AbsoluteLayout();

            OrderSummaryViewPage = this;
            summaryStack = new StackLayout();
            major = new StackLayout();
            successImage = new Image();
            refundImage = new Image();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElementName(nameScope, "OrderSummaryViewPage", this);
            RegisterElementName(nameScope, "summaryStack", summaryStack);
            RegisterElementName(nameScope, "major", major);
            RegisterElementName(nameScope, "successImage", successImage);
            RegisterElementName(nameScope, "refundImage", refundImage);

            // Page resources: blinking animations for the result icons
            var flipAnimation = new StoryBoard { Target = successImage, RepeatForever = true };
            flipAnimation.Animations.Add(new FadeToAnimation { Duration = "1000", Opacity = 0.3 });
            flipAnimation.Animations.Add(new FadeToAnimation { Duration = "1000", Opacity = 1d, Delay = 500 });

            var refundFlipAnimation = new StoryBoard { Target = refundImage, RepeatForever = true };
            refundFlipAnimation.Animations.Add(new FadeToAnimation { Duration = "1000", Opacity = 0.3 });
            refundFlipAnimation.Animations.Add(new FadeToAnimation { Duration = "1000", Opacity = 1d, Delay = 500 });

            Resources = new ResourceDictionary
            {
                { "FlipAnimation", flipAnimation },
                { "RefundFlipAnimation", refundFlipAnimation }
            };

            BackgroundColor = (Color)GetStaticResource("NavigationBarBackGroundColor");
            SetValue(iOS.Page.UseSafeAreaProperty, true);

            var appearingTrigger = new EventTrigger { Event = "Appearing" };
            appearingTrigger.Actions.Add(new BeginAnimation { Animation = (AnimationBase)GetStaticResource("FlipAnimation") });
            appearingTrigger.Actions.Add(new BeginAnimation { Animation = (AnimationBase)GetStaticResource("RefundFlipAnimation") });
            Triggers.Add(appearingTrigger);

            pageStack.BackgroundColor = Color.FromRgb(249, 249, 249);
            pageStack.VerticalOptions = LayoutOptions.FillAndExpand;
            pageStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            pageStack.Spacing = -6d;

            pageStack.Children.Add(new ModalTitleView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            });

            contentLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            contentLayout.VerticalOptions = LayoutOptions.FillAndExpand;

            // Summary of a valid order
            AbsoluteLayout.SetLayoutBounds(summaryStack, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(summaryStack, AbsoluteLayoutFlags.All);
            summaryStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            summaryStack.SetBinding(VisualElement.IsVisibleProperty, "IsValidOrder");
            summaryStack.VerticalOptions = LayoutOptions.FillAndExpand;

            major.VerticalOptions = LayoutOptions.FillAndExpand;
            AbsoluteLayout.SetLayoutBounds(major, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(major, AbsoluteLayoutFlags.All);

            var imageStack = new StackLayout { Padding = new Thickness(0d, 15d, 0d, 15d) };
            AbsoluteLayout.SetLayoutBounds(imageStack, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(imageStack, AbsoluteLayoutFlags.All);

            successImage.HeightRequest = 85d;
            successImage.HorizontalOptions = LayoutOptions.Center;
            successImage.Source = "OrderSuccess.png";
            successImage.VerticalOptions = LayoutOptions.Center;
            successImage.WidthRequest = 85d;
            successImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRefunded", converter: new InverseBooleanConverter()));

            var successTrigger = new DataTrigger(typeof(Image)) { Binding = new Binding("IsSuccess"), Value = "True" };
            successTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"OrderSuccess.png" });
            successImage.Triggers.Add(successTrigger);

            var failureTrigger = new DataTrigger(typeof(Image)) { Binding = new Binding("IsSuccess"), Value = "False" };
            failureTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"OrderFailed.png" });
            successImage.Triggers.Add(failureTrigger);

            imageStack.Children.Add(successImage);

            refundImage.HeightRequest = 85d;
            refundImage.HorizontalOptions = LayoutOptions.Center;
            refundImage.Source = "OrderFailed.png";
            refundImage.VerticalOptions = LayoutOptions.Center;
            refundImage.WidthRequest = 85d;
            refundImage.SetBinding(VisualElement.IsVisibleProperty, "IsRefunded");

            var refundTrigger = new DataTrigger(typeof(Image)) { Binding = new Binding("IsRefunded"), Value = "True" };
            refundTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"OrderFailed.png" });
            refundImage.Triggers.Add(refundTrigger);

            imageStack.Children.Add(refundImage);
            major.Children.Add(imageStack);

            // Error messages
            var errorStack = new StackLayout { Padding = new Thickness(10d, 0d, 10d, 0d) };
            errorStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSuccess", converter: new InverseBooleanConverter()));

            var errorCategoryLabel = new Label { Style = (Style)GetStaticResource("ErrorCategory") };
            errorCategoryLabel.SetBinding(Label.TextProperty, "ErrorCategory");
            errorStack.Children.Add(errorCategoryLabel);

            var errorMessageLabel = new Label { Style = (Style)GetStaticResource("ErrorMessage") };
            errorMessageLabel.SetBinding(Label.TextProperty, "ErrorMessage");
            errorStack.Children.Add(errorMessageLabel);

            var resolutionLabel = new Label { Style = (Style)GetStaticResource("ErrorMessageNavigationAssistance") };
            resolutionLabel.SetBinding(Label.TextProperty, "ResolutionAssistance");
            var resolutionTap = new TapGestureRecognizer();
            resolutionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ResolutionAssists", source: this));
            resolutionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            resolutionLabel.GestureRecognizers.Add(resolutionTap);
            errorStack.Children.Add(resolutionLabel);

            major.Children.Add(errorStack);

            // Success messages
            var successStack = new StackLayout();
            successStack.SetBinding(VisualElement.IsVisibleProperty, "IsSuccess");

            successStack.Children.Add(new Label
            {
                Style = (Style)GetStaticResource("SuccessNote"),
                Text = Translate("Text_ordersummary_purchase_greet")
            });

            var orderInfoLabel = new Label { Style = (Style)GetStaticResource("SuccessNote") };
            orderInfoLabel.SetBinding(Label.TextProperty, "OrderInfo");
            orderInfoLabel.SetBinding(VisualElement.IsVisibleProperty, "IsFromPostBasket");
            successStack.Children.Add(orderInfoLabel);

            var orderInfo2Label = new Label { Style = (Style)GetStaticResource("SuccessNote2") };
            orderInfo2Label.SetBinding(Label.TextProperty, "OrderInfo2");
            orderInfo2Label.SetBinding(VisualElement.IsVisibleProperty, "ShowOrderInfoDetail");
            successStack.Children.Add(orderInfo2Label);

            var successNoteLabel = new Label { Style = (Style)GetStaticResource("SuccessNote") };
            successNoteLabel.SetBinding(Label.TextProperty, "OrderSuccessNote");
            successStack.Children.Add(successNoteLabel);

            var successNoteLargeLabel = new Label { Style = (Style)GetStaticResource("SuccessNoteLarge") };
            successNoteLargeLabel.SetBinding(Label.TextProperty, "OrderSuccessNoteLarge");
            successStack.Children.Add(successNoteLargeLabel);

            var refundLabel = new Label();
            refundLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRefunded");
            refundLabel.Style = (Style)GetStaticResource("SuccessNoteLarge");
            refundLabel.Text = Translate("Refund_Initiated");
            successStack.Children.Add(refundLabel);

            major.Children.Add(successStack);
            summaryStack.Children.Add(major);

            // Ordered products
            var productList = new ListView
            {
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsGroupingEnabled = true
            };
            productList.SetValue(iOS.ListView.GroupHeaderStyleProperty, iOS.GroupHeaderStyle.Plain);
            productList.SetBinding(VisualElement.IsVisibleProperty, "IsSuccess");
            productList.SetBinding(ListView.ItemsSourceProperty, "Products");
            productList.SeparatorColor = Color.Transparent;
            productList.SeparatorVisibility = SeparatorVisibility.Default;
            productList.VerticalOptions = LayoutOptions.FillAndExpand;

            var groupHeaderTemplate = new DataTemplate();
            ((IDataTemplate)groupHeaderTemplate).LoadTemplate = new GroupHeaderTemplateLoader
            {
                parentValues = new object[] { groupHeaderTemplate, productList, summaryStack, contentLayout, pageStack, this },
                root = this
            }.LoadDataTemplate;
            productList.GroupHeaderTemplate = groupHeaderTemplate;

            var itemTemplate = new DataTemplate();
            ((IDataTemplate)itemTemplate).LoadTemplate = new ItemTemplateLoader
            {
                parentValues = new object[] { itemTemplate, productList, summaryStack, contentLayout, pageStack, this },
                root = this
            }.LoadDataTemplate;
            productList.ItemTemplate = itemTemplate;
            subDetailList = productList;

            summaryStack.Children.Add(productList);

            // Preorder button
            var preorderStack = new StackLayout();
            preorderStack.SetBinding(VisualElement.IsVisibleProperty, "IsPreorder");
            preorderStack.BackgroundColor = Color.White;
            preorderStack.Padding = new Thickness(3d);
            preorderStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            preorderStack.VerticalOptions = LayoutOptions.End;

            var preorderButton = new Button
            {
                Text = Translate("Text_ordersummary_ConsumeOrder"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 47d
            };
            preorderButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.GetPreOrder", source: this));
            preorderButton.SetBinding(Button.CommandParameterProperty, new Binding("BindingContext.OrderId", source: this));
            preorderButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: new InverseBooleanConverter()));
            preorderStack.Children.Add(preorderButton);

            summaryStack.Children.Add(preorderStack);

            // Share receipt button
            var receiptStack = new StackLayout();
            receiptStack.SetBinding(VisualElement.IsVisibleProperty, "IsReceiptAvailable");
            receiptStack.BackgroundColor = Color.White;
            receiptStack.Padding = new Thickness(3d);
            receiptStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            receiptStack.VerticalOptions = LayoutOptions.End;

            var shareReceiptButton = new Button
            {
                Text = Translate("Share_Receipt"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 47d
            };
            shareReceiptButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ShareReceipt", source: this));
            shareReceiptButton.SetBinding(Button.CommandParameterProperty, new Binding("BindingContext.OrderId", source: this));
            receiptStack.Children.Add(shareReceiptButton);

            summaryStack.Children.Add(receiptStack);

            // Order, tip and total amounts
            var amountsStack = new StackLayout { Padding = new Thickness(10d, 3d, 10d, 3d) };
            amountsStack.SetBinding(VisualElement.IsVisibleProperty, "IsSuccess");
            amountsStack.Style = (Style)GetStaticResource("OrderPayComponentsContainer");
            amountsStack.VerticalOptions = LayoutOptions.End;

            var orderValueStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            orderValueStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("TipValue", converter: new DecimalToBoolConverter()));
            orderValueStack.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)GetStaticResource("OrderPayComponents"),
                Text = Translate("Text_ordersummary_ordervalue")
            });
            var orderValueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)GetStaticResource("OrderPayComponents")
            };
            orderValueLabel.SetBinding(Label.TextProperty, new Binding("OrderValue", stringFormat: "{0}:-"));
            orderValueStack.Children.Add(orderValueLabel);
            amountsStack.Children.Add(orderValueStack);

            var tipValueStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            tipValueStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("TipValue", converter: new DecimalToBoolConverter()));
            tipValueStack.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)GetStaticResource("OrderPayComponents"),
                Text = Translate("Text_ordersummary_tipvalue")
            });
            var tipValueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)GetStaticResource("OrderPayComponents")
            };
            tipValueLabel.SetBinding(Label.TextProperty, new Binding("TipValue", stringFormat: "{0}:-"));
            tipValueStack.Children.Add(tipValueLabel);
            amountsStack.Children.Add(tipValueStack);

            var totalValueStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            totalValueStack.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)GetStaticResource("OrderPayComponents"),
                Text = Translate("Text_ordersummary_totalvalue")
            });
            var totalValueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)GetStaticResource("OrderPayComponents")
            };
            totalValueLabel.SetBinding(Label.TextProperty, new Binding("TotalValue", stringFormat: "{0}:-"));
            totalValueStack.Children.Add(totalValueLabel);
            amountsStack.Children.Add(totalValueStack);

            summaryStack.Children.Add(amountsStack);

            // Footer with location and date
            var footerStack = new StackLayout
            {
                Padding = new Thickness(0d, 0d, 0d, 10d),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End
            };
            var footerLabel = new Label { Style = (Style)GetStaticResource("OrderedStampFooter") };
            footerLabel.SetBinding(Label.TextProperty, "LocationNameDateTime");
            footerStack.Children.Add(footerLabel);
            summaryStack.Children.Add(footerStack);

            contentLayout.Children.Add(summaryStack);

            // Shown when there is no valid order
            var emptyStack = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(emptyStack, new Rectangle(1d, 1d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(emptyStack, AbsoluteLayoutFlags.All);
            emptyStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            emptyStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", converter: new InverseBooleanConverter(), source: summaryStack));
            emptyStack.VerticalOptions = LayoutOptions.FillAndExpand;
            emptyStack.Children.Add(new Label
            {
                Style = (Style)GetStaticResource("CartMessage"),
                Text = Translate("Text_ordersummary_empty")
            });
            contentLayout.Children.Add(emptyStack);

            // Busy indicator
            var busyFrame = new Frame { HeightRequest = 45d };
            busyFrame.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            busyFrame.WidthRequest = 60d;
            AbsoluteLayout.SetLayoutBounds(busyFrame, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(busyFrame, AbsoluteLayoutFlags.PositionProportional);
            busyFrame.BackgroundColor = Color.Transparent;

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.Color = (Color)GetStaticResource("PartnerBrandColor");
            busyFrame.Content = busyIndicator;
            contentLayout.Children.Add(busyFrame);

            pageStack.Children.Add(contentLayout);
            Content = pageStack;
        }

        private static void RegisterElementName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // A StyleId that is already set is kept; only an unset one takes the registered name.
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        private object GetStaticResource(string key)
        {
            // A key found in the page resources wins; otherwise the application resources are
            // used, and their indexer throws if the key is absent there too.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        // Group header of the product list: the ordered product
        private sealed class GroupHeaderTemplateLoader
        {
            internal object[] parentValues;
            internal OrderSummaryPage root;

            internal object LoadDataTemplate()
            {
                return root.CreateOrderLineCell();
            }
        }

        // Rows of the product list: its add-ons
        private sealed class ItemTemplateLoader
        {
            internal object[] parentValues;
            internal OrderSummaryPage root;

            internal object LoadDataTemplate()
            {
                return root.CreateSubDetailCell();
            }
        }
    }
}
