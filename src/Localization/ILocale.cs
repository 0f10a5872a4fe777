using System.Globalization;

namespace TELVETO.Localization
{
    /// <summary>
    /// Gives the culture of the device (DependencyService).
    /// </summary>
    public interface ILocale
    {
        /// <summary>
        /// Locale registers itself with DependencyService; App resolves it at startup.
        /// </summary>
        CultureInfo GetCurrentCultureInfo();
    }
}
