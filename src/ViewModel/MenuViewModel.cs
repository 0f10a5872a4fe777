/*
 * Backs the menu page: it exposes the running version as text and a set of commands that push
 * pages onto the main page's navigation stack or pop back from it. All commands are created once
 * in the constructor and read through getter-only properties, so bound views always get the same
 * instances. The settings and policies commands build a fresh SubMenuModel on each run and hand it
 * to SubMenuView. The close command restores the navigation bar colour before popping the current
 * page.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MvvmHelpers;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    public class MenuViewModel : BaseViewModel
    {
        #region Private Properties

        /// <summary>
        /// Starts empty so bindings read a non-null string until the constructor sets the version.
        /// </summary>
        private string appVersion = string.Empty;
        private ICommand navigateToMyOrders;
        private ICommand navigateToContact;
        private ICommand navigateToSettings;
        private ICommand navigateToPolicies;
        private ICommand closeModal;
        private ICommand navigateToOpeningHours;

        #endregion Private Properties

        #region Public Properties

        public string AppVersion
        {
            get { return appVersion; }
            set { SetProperty(ref appVersion, value); }
        }

        public ICommand CloseModal { get => closeModal; }

        public ICommand NavigateToMyOrders { get => navigateToMyOrders; }

        public ICommand NavigateToContact { get => navigateToContact; }

        public ICommand NavigateToOpeningHours { get => navigateToOpeningHours; }

        public ICommand NavigateToSettings { get => navigateToSettings; }

        public ICommand NavigateToPolicies { get => navigateToPolicies; }

        #endregion Public Properties

        #region Constructor/Destructor

        public MenuViewModel()
        {
            //Current Application Version
            AppVersion = DataHelperServices.Instance.InstanceVersion.ToString("f");

            //Page Navigation Commands
            navigateToMyOrders = new Command(async () =>
            {
                // Each tap creates a new page instance, so that page keeps no state between
                // visits.
                await Application.Current.MainPage.Navigation.PushAsync(new OrderHistoryPage());
            });

            navigateToContact = new Command(() =>
            {
                // Unlike the My Orders command, this push is not awaited, so the command returns
                // before the navigation finishes.
                Application.Current.MainPage.Navigation.PushAsync(new ContactView());
            });

            navigateToOpeningHours = new Command(() =>
            {
                Application.Current.MainPage.Navigation.PushAsync(new OpeningHoursView());
            });

            navigateToSettings = new Command(async () =>
            {
                // The submenu is rebuilt on every tap, so the login check below reflects the user
                // state at that moment. The personal settings entry is visible only when a user id
                // exists. When App.AppUserData is null, the ?. operator yields null, which hides
                // that entry as well.
                SubMenuModel subMenu = new SubMenuModel()
                {
                    MenuHeader = AppResources.Text_mainmenu_settings,
                    NavigationDict = new ObservableCollection<PageNavigation>()
                    {
                        new PageNavigation()
                        {
                            // TargetPage and TargetParameter are plain strings handed to
                            // SubMenuView. Nothing in this class resolves them to pages.
                            MenuName = AppResources.Text_submenu_paymentsettings,
                            TargetPage = "KlarnaPage",
                            TargetParameter = "1",
                            IsVisible = true,
                        },
                        new PageNavigation()
                        {
                            MenuName = AppResources.Text_submenu_personalsettings,
                            TargetPage = "PersonalService",
                            TargetParameter = "2",
                            IsVisible = App.AppUserData?.UserId != null,
                        },
                    },
                };

                await Application.Current.MainPage.Navigation.PushAsync(new SubMenuView(subMenu));
            });

            navigateToPolicies = new Command(async () =>
            {
                // Both policy entries name the same target page and differ only in their
                // TargetParameter value, "3" or "4".
                SubMenuModel subMenu = new SubMenuModel()
                {
                    MenuHeader = AppResources.Text_mainmenu_terms,
                    NavigationDict = new ObservableCollection<PageNavigation>()
                    {
                        new PageNavigation()
                        {
                            MenuName = AppResources.Text_submenu_termsandcondition,
                            TargetPage = "ExternalPagesView",
                            TargetParameter = "3",
                            IsVisible = true,
                        },
                        new PageNavigation()
                        {
                            MenuName = AppResources.Text_submenu_privacypolicy,
                            TargetPage = "ExternalPagesView",
                            TargetParameter = "4",
                            IsVisible = true,
                        },
                    },
                };

                await Application.Current.MainPage.Navigation.PushAsync(new SubMenuView(subMenu));
            });

            // The cast assumes MainPage is a NavigationPage and throws InvalidCastException
            // otherwise. The PartnerBrandColor resource must hold a Color for the unboxing to
            // work. The bar colour is set before PopAsync, so the page underneath appears with the
            // brand colour already applied.
            closeModal = new Command(async () =>
            {
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = (Color)Application.Current.Resources["PartnerBrandColor"];
                await Application.Current.MainPage.Navigation.PopAsync();
            });
        }

        #endregion Constructor/Destructor
    }
}
