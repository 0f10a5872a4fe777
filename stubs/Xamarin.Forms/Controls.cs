// Stand-in for Xamarin.Forms: the controls (Label, Button, Image, Entry, Picker, pickers, Switch, WebView, gestures) and what a user does to them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Label), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Label), FontAttributes.None);
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(Label), default(Font),
            propertyChanged: (b, o, n) => { var l = (Label)b; var f = (Font)n; l.FontSize = f.FontSize; l.FontAttributes = f.FontAttributes; });
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create("LineBreakMode", typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Label), default(Thickness));
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Create("TextDecorations", typeof(TextDecorations), typeof(Label), TextDecorations.None);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Font Font { get => (Font)GetValue(FontProperty); set => SetValue(FontProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
    }

    // Button and ImageButton: Command with CanExecute folded into IsEnabled, Clicked
    internal sealed class CommandState
    {
        readonly VisualElement _owner; ICommand _command;
        public CommandState(VisualElement owner) { _owner = owner; }
        public void Set(ICommand command, object parameter)
        {
            if (_command != null) _command.CanExecuteChanged -= Changed;
            _command = command;
            if (_command != null) _command.CanExecuteChanged += Changed;
            Update(parameter);
        }
        void Changed(object s, EventArgs e) => Update(_owner is Button b ? b.CommandParameter : (_owner as ImageButton)?.CommandParameter);
        public void Update(object parameter)
        {
            if (_command != null && !_command.CanExecute(parameter)) _owner.SetTriggerValue(VisualElement.IsEnabledProperty, this, false);
            else _owner.ClearTriggerValue(VisualElement.IsEnabledProperty, this);
        }
        // a tap on the console: Command (if it can execute), then Clicked
        public bool Click(object parameter, Action clicked)
        {
            if (!_owner.IsEnabled) return false;
            if (_command != null && _command.CanExecute(parameter)) _command.Execute(parameter);
            clicked();
            return true;
        }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Button), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(Button), null,
            propertyChanged: (b, o, n) => ((Button)b)._state.Set((ICommand)n, ((Button)b).CommandParameter));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(Button), null,
            propertyChanged: (b, o, n) => ((Button)b)._state.Update(n));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Button), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Button), FontAttributes.None);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(double), typeof(Button), -1d);
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(int), typeof(Button), 5);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(int), typeof(Button), -1);
        public static readonly BindableProperty ImageProperty = BindableProperty.Create("Image", typeof(FileImageSource), typeof(Button), null);
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(ImageSource), typeof(Button), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Button), default(Thickness));

        readonly CommandState _state;
        public Button() { _state = new CommandState(this); }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        [Obsolete] public int BorderRadius { get => (int)GetValue(BorderRadiusProperty); set => SetValue(BorderRadiusProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        [Obsolete] public FileImageSource Image { get => (FileImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public event EventHandler Clicked;

        internal bool SendClicked() => _state.Click(CommandParameter, () => Clicked?.Invoke(this, EventArgs.Empty));
    }

    /// <summary>
    /// ImageButton here has only Source, Command, CommandParameter and Clicked. The Xamarin.Forms
    /// ImageButton also has Aspect, BorderColor, BorderWidth, CornerRadius, Padding and the Pressed
    /// and Released events, and none of these exist on this stub.
    /// </summary>
    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(ImageButton), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(ImageButton), null,
            propertyChanged: (b, o, n) => ((ImageButton)b)._state.Set((ICommand)n, ((ImageButton)b).CommandParameter));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(ImageButton), null,
            propertyChanged: (b, o, n) => ((ImageButton)b)._state.Update(n));

        readonly CommandState _state;
        public ImageButton() { _state = new CommandState(this); }

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Clicked;

        internal bool SendClicked() => _state.Click(CommandParameter, () => Clicked?.Invoke(this, EventArgs.Empty));
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image), null);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create("Aspect", typeof(Aspect), typeof(Image), Aspect.AspectFit);
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(BoxView), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create("IsRunning", typeof(bool), typeof(ActivityIndicator), false);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(ActivityIndicator), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(InputView), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(InputView), Keyboard.Default);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(int), typeof(InputView), int.MaxValue);

        internal InputView() { }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;

        // typing on the console: focus, text (cut to MaxLength) through the property (and so its bindings), unfocus, Completed
        internal bool TypeText(string text)
        {
            if (!IsEnabled) return false;
            Focus();
            if (text != null && text.Length > MaxLength) text = text.Substring(0, MaxLength);
            SetValueFromPlatform(TextProperty, text);
            Unfocus();
            (this as Entry)?.SendCompleted();
            return true;
        }
    }

    /// <summary>
    /// Entry here adds only Completed. The Xamarin.Forms Entry also has IsPassword, ReturnType,
    /// ReturnCommand, HorizontalTextAlignment and more, and this stub lacks them.
    /// </summary>
    public class Entry : InputView
    {
        public event EventHandler Completed;
        internal void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// This Editor adds nothing to InputView. The Xamarin.Forms Editor has AutoSize and its own
    /// Completed event. TypeText raises Completed only for an Entry, so typing into this Editor
    /// never signals completion.
    /// </summary>
    public class Editor : InputView { }

    /// <summary>
    /// Unlike the Xamarin.Forms Picker, this one has no SelectedIndexChanged event and no
    /// TextColor. A handler that waits for that event never runs here, even though SelectedIndex
    /// and SelectedItem still change.
    /// </summary>
    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Picker), null);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(Picker), null,
            propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            coerceValue: (b, v) => ((Picker)b).CoerceIndex((int)v), propertyChanged: (b, o, n) => ((Picker)b).OnIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).OnItemChanged(n));

        readonly ObservableCollection<string> _items = new ObservableCollection<string>();
        BindingBase _display;
        bool _syncing;

        public Picker() { _items.CollectionChanged += (s, e) => { if (ItemsSource == null) SelectedIndex = CoerceIndex(SelectedIndex); }; }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public IList<string> Items => _items;
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public BindingBase ItemDisplayBinding { get => _display; set { _display = value; RebuildItems(); } }

        int Count => ItemsSource?.Count ?? _items.Count;
        int CoerceIndex(int i) => Math.Min(Math.Max(i, -1), Count - 1);

        void OnItemsSourceChanged(IList oldList, IList newList)
        {
            if (oldList is INotifyCollectionChanged o) o.CollectionChanged -= SourceChanged;
            if (newList is INotifyCollectionChanged n) n.CollectionChanged += SourceChanged;
            RebuildItems();
        }

        void SourceChanged(object s, NotifyCollectionChangedEventArgs e) => RebuildItems();

        void RebuildItems()
        {
            if (ItemsSource == null) return;
            _syncing = true;
            _items.Clear();
            foreach (var item in ItemsSource) _items.Add(DisplayOf(item));
            _syncing = false;
            int idx = SelectedItem != null ? ItemsSource.IndexOf(SelectedItem) : -1;
            if (idx >= 0 || SelectedItem != null) SetValueFromPlatform(SelectedIndexProperty, idx);
            else SetValueFromPlatform(SelectedIndexProperty, CoerceIndex(SelectedIndex));
        }

        internal string DisplayOf(object item) => (_display != null ? BindingExpression.Evaluate(_display, item) : item)?.ToString() ?? "";

        void OnIndexChanged()
        {
            if (!_syncing)
            {
                _syncing = true;
                int i = SelectedIndex;
                object item = i < 0 ? null : ItemsSource != null ? ItemsSource[i] : _items[i];
                SetValueFromPlatform(SelectedItemProperty, item);
                _syncing = false;
            }
        }

        void OnItemChanged(object item)
        {
            if (_syncing) return;
            _syncing = true;
            int i = item == null ? -1 : ItemsSource != null ? ItemsSource.IndexOf(item) : _items.IndexOf(item as string);
            SetValueFromPlatform(SelectedIndexProperty, i);
            _syncing = false;
        }

        // the texts the user picks from, and picking one (by index) as the phone's wheel would
        internal IReadOnlyList<string> DisplayItems => _items.ToList();
        internal bool Pick(int index)
        {
            if (!IsEnabled || index < 0 || index >= Count) return false;
            SelectedIndex = index;
            return true;
        }
        internal bool Pick(string text)
        {
            int i = _items.IndexOf(text);
            if (i < 0) i = _items.ToList().FindIndex(x => x.Equals(text, StringComparison.OrdinalIgnoreCase));
            return Pick(i);
        }
    }

    /// <summary>
    /// This DatePicker has no DateSelected event. The Xamarin.Forms DatePicker raises DateSelected
    /// whenever Date changes, so code listening for it gets nothing from PickDate or from setting
    /// Date here.
    /// </summary>
    public class DatePicker : View
    {
        public static readonly BindableProperty FormatProperty = BindableProperty.Create("Format", typeof(string), typeof(DatePicker), "d");
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(DatePicker), default(DateTime), BindingMode.TwoWay,
            coerceValue: (b, v) => ((DatePicker)b).Clamp(((DateTime)v).Date),
            defaultValueCreator: b => DateTime.Today);
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create("MinimumDate", typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1),
            propertyChanged: (b, o, n) => b.CoerceValue(DateProperty));
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create("MaximumDate", typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31),
            propertyChanged: (b, o, n) => b.CoerceValue(DateProperty));

        DateTime Clamp(DateTime d) => d < MinimumDate ? MinimumDate : d > MaximumDate ? MaximumDate : d;

        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }

        internal bool PickDate(DateTime date)
        {
            if (!IsEnabled) return false;
            Focus();
            SetValueFromPlatform(DateProperty, date.Date);
            Unfocus();
            return true;
        }
    }

    public class TimePicker : View
    {
        public static readonly BindableProperty FormatProperty = BindableProperty.Create("Format", typeof(string), typeof(TimePicker), "t");
        public static readonly BindableProperty TimeProperty = BindableProperty.Create("Time", typeof(TimeSpan), typeof(TimePicker), TimeSpan.Zero, BindingMode.TwoWay,
            validateValue: (b, v) => ((TimeSpan)v).TotalHours < 24 && (TimeSpan)v >= TimeSpan.Zero);

        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }

        internal bool PickTime(TimeSpan time)
        {
            if (!IsEnabled) return false;
            Focus();
            SetValueFromPlatform(TimeProperty, time);
            Unfocus();
            return true;
        }
    }

    // WebView: sources, navigation events and a history for GoBack
    [TypeConverter(typeof(WebViewSourceTypeConverter))]
    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public class WebViewSourceTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => new UrlWebViewSource { Url = value };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create("Url", typeof(string), typeof(UrlWebViewSource), null);
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
        public override string ToString() => Url;
    }

    public enum WebNavigationEvent { Back = 1, Forward, NewPage, Refresh }
    public enum WebNavigationResult { Success = 1, Cancel, Timeout, Failure }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) { NavigationEvent = navigationEvent; Source = source; Url = url; }
        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url) { }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url) { Result = result; }
        public WebNavigationResult Result { get; }
    }

    /// <summary>
    /// This WebView keeps its own list of sources for going back. It has no GoForward,
    /// CanGoForward, Reload or JavaScript evaluation, all of which the Xamarin.Forms WebView
    /// offers. CanGoBack here comes from that list rather than being a bindable property set by the
    /// platform.
    /// </summary>
    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(WebViewSource), typeof(WebView), null,
            propertyChanged: (b, o, n) => ((WebView)b).OnSourceChanged((WebViewSource)n));

        readonly List<WebViewSource> _history = new List<WebViewSource>();
        bool _navigating;

        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool CanGoBack => _history.Count > 1;
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        static string UrlOf(WebViewSource s) => (s as UrlWebViewSource)?.Url;

        // the app loads a page: as on the phone, Navigating (may cancel) then Navigated
        void OnSourceChanged(WebViewSource source)
        {
            if (_navigating || source == null) return;
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, UrlOf(source));
            Navigating?.Invoke(this, args);
            if (args.Cancel) return;
            _history.Add(source);
            Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, UrlOf(source), WebNavigationResult.Success));
        }

        public void GoBack()
        {
            if (!CanGoBack) return;
            _history.RemoveAt(_history.Count - 1);
            var prev = _history[_history.Count - 1];
            _navigating = true;
            try { SetValueFromPlatform(SourceProperty, prev); } finally { _navigating = false; }
            Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.Back, prev, UrlOf(prev), WebNavigationResult.Success));
        }

        // the page inside navigates (a link, a redirect): Navigating (may cancel), then Source and Navigated
        internal bool NavigateTo(string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            Navigating?.Invoke(this, args);
            if (args.Cancel)
            {
                Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Cancel));
                return false;
            }
            _navigating = true;
            try { SetValueFromPlatform(SourceProperty, source); } finally { _navigating = false; }
            _history.Add(source);
            Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            return true;
        }

        internal string CurrentUrl => UrlOf(Source);
    }

    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create("NumberOfTapsRequired", typeof(int), typeof(TapGestureRecognizer), 1);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;

        /// <summary>
        /// One call runs Command and raises Tapped whatever NumberOfTapsRequired is. Xamarin.Forms
        /// fires only once that many taps have been made.
        /// </summary>
        internal void SendTapped(View sender)
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }
}
