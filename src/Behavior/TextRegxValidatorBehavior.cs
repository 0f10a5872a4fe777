/*
 * Colours an Entry's text red while the text fails to match a regular expression, and restores the
 * normal colour otherwise. OnAttachedTo subscribes to the entry's TextChanged event and
 * OnDetachingFrom unsubscribes, so every edit re-runs the check in OnTextChanged.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace TELVETO.Behavior
{
    /// <summary>
    /// Shows the entry's text in red while it does not match RegexPattern.
    /// </summary>
    public class TextRegxValidatorBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty RegexPatternProperty = BindableProperty.Create(nameof(RegexPattern), typeof(string), typeof(TextRegxValidatorBehavior), null, BindingMode.TwoWay);

        public string RegexPattern
        {
            get => (string)GetValue(RegexPatternProperty);
            set => SetValue(RegexPatternProperty, value);
        }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // An empty pattern or empty text counts as valid. The pattern may match anywhere
            // unless it is anchored, so "\d+" accepts "a1". Clearing the local colour lets a
            // style's colour show again. An invalid pattern makes Regex.IsMatch throw.
            if (string.IsNullOrEmpty(RegexPattern) || string.IsNullOrEmpty(e.NewTextValue) || Regex.IsMatch(e.NewTextValue, RegexPattern))
                entry.ClearValue(Entry.TextColorProperty);
            else
                entry.TextColor = Color.Red;
        }
    }
}
