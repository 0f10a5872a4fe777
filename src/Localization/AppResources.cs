/*
 * Gives the app's localized texts by key. Every static property looks up its key through one
 * shared ResourceManager, which reads the TELVETO.Localization.AppResources resources embedded in
 * this assembly, in the culture held in Culture. TranslateExtension uses the same manager and the
 * same Culture, so XAML and code get the same text for a key. No property caches its value. Each
 * read asks the manager again, so a change to Culture affects the next read.
 */
using System.Globalization;
using System.Resources;

namespace TELVETO.Localization
{
    /// <summary>
    /// Strongly typed access to the strings of AppResources.resx.
    /// </summary>
    public class AppResources
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs. After that it is kept for the life of
        /// the process.
        /// </summary>
        static ResourceManager resourceMan;

        /// <summary>
        /// Every property below and TranslateExtension go through this getter. The base name passed
        /// here must equal the name of the embedded resources, or lookups fail.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                // Creating the manager loads nothing yet. Resources are read on the first
                // GetString call, which throws MissingManifestResourceException if no resources of
                // this base name exist for the culture or its neutral fallback.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("TELVETO.Localization.AppResources", typeof(AppResources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// When this is null, GetString uses the thread's CurrentUICulture, which L10n.SetLocale
        /// sets. A culture without its own resources falls back through its parent cultures to the
        /// neutral resources. For example, de-AT tries de-AT, then de, then neutral.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property returns null when its key exists in none of the resources in that fallback
        /// chain. Unlike TranslateExtension, it does not fall back to the key itself, so callers
        /// receive null.
        /// </summary>
        public static string AfterAutoCloseMessage => ResourceManager.GetString("AfterAutoCloseMessage", Culture);
        public static string AfterPreOrderMessage => ResourceManager.GetString("AfterPreOrderMessage", Culture);
        public static string ConsumeOrderInfo => ResourceManager.GetString("ConsumeOrderInfo", Culture);
        public static string ConsumeOrderInfo2 => ResourceManager.GetString("ConsumeOrderInfo2", Culture);
        /// <summary>
        /// The string passed to GetString must match the resx key, not the property name. Here both
        /// are spelled the same for every property, so code and {locale:Translate Key} use one name
        /// for each text.
        /// </summary>
        public static string Error_Configuration_Error => ResourceManager.GetString("Error_Configuration_Error", Culture);
        public static string Error_Invalid_Product_Configuration => ResourceManager.GetString("Error_Invalid_Product_Configuration", Culture);
        public static string Error_Order_Cancelled => ResourceManager.GetString("Error_Order_Cancelled", Culture);
        public static string Error_Order_Cancelled_Message => ResourceManager.GetString("Error_Order_Cancelled_Message", Culture);
        /// <summary>
        /// These two keys are lower-case after the prefix, unlike the others. Lookups are
        /// case-sensitive by default, so the string must keep the resx key's exact case.
        /// </summary>
        public static string Error_domino_connection_error => ResourceManager.GetString("Error_domino_connection_error", Culture);
        public static string Error_domino_issue => ResourceManager.GetString("Error_domino_issue", Culture);
        public static string Error_klarna_credit_card_expired => ResourceManager.GetString("Error_klarna_credit_card_expired", Culture);
        public static string Error_klarna_credit_card_limit_exceeded => ResourceManager.GetString("Error_klarna_credit_card_limit_exceeded", Culture);
        public static string Error_klarna_credit_card_lost_or_stolen => ResourceManager.GetString("Error_klarna_credit_card_lost_or_stolen", Culture);
        public static string Error_klarna_credit_card_restricted => ResourceManager.GetString("Error_klarna_credit_card_restricted", Culture);
        public static string Error_klarna_invoice_rejected => ResourceManager.GetString("Error_klarna_invoice_rejected", Culture);
        public static string Error_order_refunded => ResourceManager.GetString("Error_order_refunded", Culture);
        public static string Error_ordering_headerTitle => ResourceManager.GetString("Error_ordering_headerTitle", Culture);
        public static string Error_ordering_productsnotavailable => ResourceManager.GetString("Error_ordering_productsnotavailable", Culture);
        public static string Error_ordering_productsnotavailableheader => ResourceManager.GetString("Error_ordering_productsnotavailableheader", Culture);
        public static string Error_payment_error => ResourceManager.GetString("Error_payment_error", Culture);
        public static string Error_payment_failed => ResourceManager.GetString("Error_payment_failed", Culture);
        /// <summary>
        /// Returned exactly as stored. Any number inserted into these texts must be added by the
        /// caller.
        /// </summary>
        public static string Hours => ResourceManager.GetString("Hours", Culture);
        public static string HoursMinutes => ResourceManager.GetString("HoursMinutes", Culture);
        public static string MinutesText => ResourceManager.GetString("MinutesText", Culture);
        public static string MoreProductName => ResourceManager.GetString("MoreProductName", Culture);
        public static string NoInternetMsg => ResourceManager.GetString("NoInternetMsg", Culture);
        public static string NoInternetTitle => ResourceManager.GetString("NoInternetTitle", Culture);
        public static string Text_Holiday => ResourceManager.GetString("Text_Holiday", Culture);
        public static string Text_ServiceTimeExceed => ResourceManager.GetString("Text_ServiceTimeExceed", Culture);
        /// <summary>
        /// Text keys use the pattern Text_screen_item, and the error keys use Error_; GetString
        /// sees each as a plain string.
        /// </summary>
        public static string Text_address_invalidaddress => ResourceManager.GetString("Text_address_invalidaddress", Culture);
        public static string Text_address_messageok => ResourceManager.GetString("Text_address_messageok", Culture);
        public static string Text_basket_largeorder => ResourceManager.GetString("Text_basket_largeorder", Culture);
        public static string Text_basket_timechange => ResourceManager.GetString("Text_basket_timechange", Culture);
        public static string Text_mainmenu_settings => ResourceManager.GetString("Text_mainmenu_settings", Culture);
        public static string Text_mainmenu_terms => ResourceManager.GetString("Text_mainmenu_terms", Culture);
        public static string Text_ordersummary_homedelivery => ResourceManager.GetString("Text_ordersummary_homedelivery", Culture);
        public static string Text_ordersummary_navigatelink => ResourceManager.GetString("Text_ordersummary_navigatelink", Culture);
        public static string Text_ordersummary_prepno => ResourceManager.GetString("Text_ordersummary_prepno", Culture);
        public static string Text_ordersummary_tableno => ResourceManager.GetString("Text_ordersummary_tableno", Culture);
        public static string Text_ordersummary_takeaway => ResourceManager.GetString("Text_ordersummary_takeaway", Culture);
        public static string Text_ordersummary_title => ResourceManager.GetString("Text_ordersummary_title", Culture);
        /// <summary>
        /// Three banner texts with one stem. Each key is looked up on its own, and one that is
        /// missing does not borrow another's text.
        /// </summary>
        public static string Text_productcatalog_categorybanner => ResourceManager.GetString("Text_productcatalog_categorybanner", Culture);
        public static string Text_productcatalog_categorybanner_today => ResourceManager.GetString("Text_productcatalog_categorybanner_today", Culture);
        public static string Text_productcatalog_categorybanner_weekly => ResourceManager.GetString("Text_productcatalog_categorybanner_weekly", Culture);
        public static string Text_servicedate_screendescription => ResourceManager.GetString("Text_servicedate_screendescription", Culture);
        public static string Text_servicetime_serviceavailability => ResourceManager.GetString("Text_servicetime_serviceavailability", Culture);
        /// <summary>
        /// Submenu texts follow the same rule as the rest: null when the key is not found for the
        /// culture chain.
        /// </summary>
        public static string Text_submenu_paymentsettings => ResourceManager.GetString("Text_submenu_paymentsettings", Culture);
        public static string Text_submenu_personalsettings => ResourceManager.GetString("Text_submenu_personalsettings", Culture);
        public static string Text_submenu_privacypolicy => ResourceManager.GetString("Text_submenu_privacypolicy", Culture);
        public static string Text_submenu_termsandcondition => ResourceManager.GetString("Text_submenu_termsandcondition", Culture);
    }
}
