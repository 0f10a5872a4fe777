/*
 * Shows the basket and payment screen and watches its embedded web view so that payment returns
 * and identity-app links are handled in native code. The constructor sets a new BasketViewModel as
 * binding context, passes it the web view and hooks two navigation handlers. Navigating reacts to
 * confirm URLs, payment-return URLs and BankID-style links, and Navigated marks the payment
 * complete once a confirm page has loaded. Back presses move through the web view's history first.
 * Leaving the page either closes an open payment pane or unsubscribes the view model from the
 * payment message.
 */
using TELVETO.Services;
using TELVETO.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketPage : ContentPage
    {
        public BasketPage()
        {
            // The view model is created before InitializeComponent, so it already exists when the
            // XAML is built. Every handler below casts BindingContext back to BasketViewModel and
            // depends on it staying that type.
            BindingContext = new BasketViewModel();
            InitializeComponent();
            LoadCartTemplates();
            this.Title = TranslateText("Text_menu_basket");


            (BindingContext as BasketViewModel).custWebView = customwebwindow;

            // Custom WebView

            customwebwindow.Navigating += async (sender, e) =>
            {
                System.Console.WriteLine("start " + e.Url);
                // Both sides are lowered, so the match ignores case. Contains also matches a
                // confirm URL that has a query string or further path after "/confirm". At this
                // stage the match only hides the close control.
                string confirmURL = DataHelperServices.Instance.Host + "/confirm";
                if (e.Url.ToLower().Contains(confirmURL.ToLower()))
                {
                    (this.BindingContext as BasketViewModel).HideClose = true;
                }
                // URLs on this fixed host are treated as the payment step returning. Busy is
                // shown, the payment pane is hidden and the purchase is processed. Navigation is
                // not cancelled here, so the checks below still run on the same URL.
                if (e.Url.StartsWith("https://dev.cylevo.com")) {

                    bool iPassSuccess = false;
                    // Only a query containing exactly this state pair counts as success. Any other
                    // return, including one with no state at all, passes false to ProcessPurchase.
                    if (e.Url.Contains("klarna_pgw_state=success"))
                    {
                        iPassSuccess = true;
                    }
                    (this.BindingContext as BasketViewModel).IsBusy = true;
                    (this.BindingContext as BasketViewModel).DisplayPaymentPane = false;
                    await (this.BindingContext as BasketViewModel).ProcessPurchase(iPassSuccess);
                    (this.BindingContext as BasketViewModel).IsBusy = false;
                }

                // The partner id picks the custom scheme name that the identity app redirects back
                // to. An id outside 1 to 6 leaves it empty, which yields a redirect of
                // "://?softlaunch".
                string restaurantName = string.Empty;
                switch (DataHelperServices.Instance.PartnerId)
                {
                    case 1:
                        restaurantName = "fredospizza";
                        break;
                    case 2:
                        restaurantName = "peldedex";
                        break;
                    case 3:
                        restaurantName = "sydevo";
                        break;
                    case 4:
                        restaurantName = "tortetixs";
                        break;
                    case 5:
                        restaurantName = "tornenia";
                        break;
                    case 6:
                        restaurantName = "garlarel";
                        break;
                }

                if (e.Url.StartsWith("https://app.bankid.com"))
                {
                    string launchURL = string.Empty;
                    if (e.Url.Split('?').Length > 1)
                    {
                        string[] redirectUrls = e.Url.Split('?')[1].Split('&');
                        for (int i = 0; i < redirectUrls.Length; i++)
                        {
                            if (redirectUrls[i].StartsWith("autostarttoken="))
                            {
                                string autoStart = redirectUrls[i];
                                launchURL = string.Format("bankid:///?autostarttoken={0}&redirect={1}", autoStart.Replace("autostarttoken=", ""), string.Format("{0}://?softlaunch", restaurantName));
                                Console.WriteLine("\nStartsWith: https://app.bankid.com, URL : {0}, launchURL:{1}", e.Url, launchURL);
                                Device.OpenUri(new Uri(launchURL));
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                    // When there is no query or no token parameter, the app is still opened,
                    // carrying only the redirect back to this app.
                    if (launchURL == string.Empty)
                    {
                        launchURL = string.Format("bankid:///?redirect={0}", string.Format("{0}://?softlaunch", restaurantName));
                        Console.WriteLine("\nStartsWith: https://app.bankid.com, URL : {0}, launchURL:{1}", e.Url, launchURL);
                        Device.OpenUri(new Uri(launchURL));
                        e.Cancel = true;

                        return;
                    }
                }
                if (!e.Url.StartsWith("https://"))
                {
                    string launchURL = string.Empty;
                    // This is the same rewrite as the https branch, applied when the page
                    // navigates straight to the scheme. The link is rebuilt rather than passed
                    // through, so its redirect always names this app's scheme.
                    if (e.Url.StartsWith("bankid:///"))
                    {
                        if (e.Url.Split('?').Length > 1)
                        {

                            string[] redirectUrls = e.Url.Split('?')[1].Split('&');
                            for (int i = 0; i < redirectUrls.Length; i++)
                            {
                                if (redirectUrls[i].StartsWith("autostarttoken="))
                                {
                                    string autoStart = redirectUrls[i];
                                    launchURL = string.Format("bankid:///?autostarttoken={0}&redirect={1}", autoStart.Replace("autostarttoken=", ""), string.Format("{0}://?softlaunch", restaurantName));
                                    Console.WriteLine("\nStartsWith: bankid:///, URL : {0}, launchURL:{1}", e.Url, launchURL);
                                    Device.OpenUri(new Uri(launchURL));
                                    e.Cancel = true;
                                    return;
                                }
                            }
                        }
                        if (launchURL == string.Empty)
                        {
                            launchURL = string.Format("bankid:///?redirect={0}", string.Format("{0}://?softlaunch", restaurantName));
                            Console.WriteLine("\nStartsWith: bankid:///, URL : {0}, launchURL:{1}", e.Url, launchURL);
                            Device.OpenUri(new Uri(launchURL));
                            e.Cancel = true;

                            return;
                        }
                    }
                    Console.WriteLine("\n!StartsWith: {0}, launchURL:{1}", e.Url, launchURL);
                    if (e.Url.StartsWith("intent:"))
                    {
                        if (e.Url.Split('?').Length > 1)
                        {

                            string[] redirectUrls = e.Url.Split('?')[1].Split('&');
                            for (int i = 0; i < redirectUrls.Length; i++)
                            {
                                if (redirectUrls[i].StartsWith("autostarttoken="))
                                {
                                    string autoStart = redirectUrls[i];
                                    launchURL = string.Format("bankid:///?autostarttoken={0}&redirect={1}", autoStart.Replace("autostarttoken=", ""), string.Format("{0}://?softlaunch", restaurantName));
                                    Console.WriteLine("\nStartsWith: intent://, URL : {0}, launchURL:{1}", e.Url, launchURL);
                                    Device.OpenUri(new Uri(launchURL));
                                    e.Cancel = true;
                                    return;
                                }
                            }
                        }
                        if (launchURL == string.Empty)
                        {
                            launchURL = string.Format("bankid:///?redirect={0}", string.Format("{0}://?softlaunch", restaurantName));
                            Console.WriteLine("\nStartsWith: intent://, URL : {0}, launchURL:{1}", e.Url, launchURL);
                            Device.OpenUri(new Uri(launchURL));
                            // Nothing follows in the handler, so no return is needed after
                            // cancelling.
                            e.Cancel = true;

                        }
                    }
                }
            };

            // Navigated fires after a page has loaded. The same case-insensitive confirm match
            // here sets IsPaymentCompleted, whereas Navigating only hid the close control.
            customwebwindow.Navigated += async (sender, e) =>
            {
                string confirmURL = DataHelperServices.Instance.Host + "/confirm";
                if (e.Url.ToLower().Contains(confirmURL.ToLower()))
                {
                    (this.BindingContext as BasketViewModel).IsPaymentCompleted = true;
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Cleanup runs only when the web view has no back history. If the payment pane is
            // open, the close command runs instead and the subscriptions are left in place.
            // base.OnDisappearing is called only on the other branch.
            if (!customwebwindow.CanGoBack)
            {
                var vm = (BasketViewModel)BindingContext;
                if (vm.DisplayPaymentPane == true)
                {
                    if (vm.ClosePayment.CanExecute(null))
                        vm.ClosePayment.Execute(null);
                }
                else
                {
                    base.OnDisappearing();

                    // The view model is removed for both sender types, App and BasketViewModel.
                    // The subscriber passed here must be the same view model instance that
                    // subscribed.
                    MessagingCenter.Unsubscribe<App>((BasketViewModel)BindingContext, "PaymentSuccessfullyCompleted");
                    MessagingCenter.Unsubscribe<BasketViewModel>((BasketViewModel)BindingContext, "PaymentSuccessfullyCompleted");
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // A hardware back press first steps back through the web view's history and returns
            // true to consume the press. Only when there is no history does the page's default
            // back handling run.
            if (customwebwindow.CanGoBack)
            {
                customwebwindow.GoBack();
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
