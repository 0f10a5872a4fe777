using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO.Localization
{
    /// <summary>
    /// {locale:Translate Key}: the text of the key in AppResources, or the key when it has none.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null key gives an empty text instead of reaching GetString.
            if (Text == null)
                return string.Empty;
            // Uses the same Culture as AppResources, so XAML and code show the same language; an
            // unknown key shows the key itself.
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }
    }
}
