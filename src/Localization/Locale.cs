using System.Globalization;
using Xamarin.Forms;

[assembly: Dependency(typeof(TELVETO.Localization.Locale))]
namespace TELVETO.Localization
{
    /// <summary>
    /// The device culture, English when the device has none.
    /// </summary>
    public class Locale : ILocale
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var culture = CultureInfo.CurrentUICulture;
            // The invariant culture has an empty Name, so it falls back to "en".
            return string.IsNullOrEmpty(culture.Name) ? new CultureInfo("en") : culture;
        }
    }
}
