using System.Globalization;
using System.Threading;

namespace TELVETO.Localization
{
    /// <summary>
    /// Sets the defaults for threads created later and the current thread too, because the defaults
    /// do not change a thread that already exists.
    /// </summary>
    public static class L10n
    {
        /// <summary>
        /// Makes the culture the one of the app's threads.
        /// </summary>
        public static void SetLocale(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
