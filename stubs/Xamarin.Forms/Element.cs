// Stand-in for Xamarin.Forms: the element tree (parents, BindingContext inheritance), VisualElement, View, resources and name scopes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        Element _parent;
        internal readonly List<Element> LogicalChildrenInternal = new List<Element>();

        public string StyleId { get; set; }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                _parent = value;
                SetInheritedBindingContext(value?.BindingContext);
                OnParentSet();
                ResolveDynamicResources();
                OnPropertyChanged(nameof(Parent));
            }
        }

        protected virtual void OnParentSet() { }

        internal void AddLogicalChild(Element child)
        {
            if (child == null) return;
            if (!LogicalChildrenInternal.Contains(child)) LogicalChildrenInternal.Add(child);
            child.Parent = this;
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null || !LogicalChildrenInternal.Remove(child)) return;
            if (child.Parent == this) child.Parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildrenInternal.ToArray()) child.SetInheritedBindingContext(BindingContext);
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// In this stub, FindByName returns null when no element up the parent chain carries a name
        /// scope. Xamarin.Forms throws an InvalidOperationException in that case.
        /// </summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (NameScope.GetNameScope(e) is INameScope scope) return scope.FindByName(name);
            return null;
        }

        // the children the console platform shows, in order
        internal virtual IEnumerable<Element> VisualChildren => LogicalChildrenInternal;
    }

    public abstract class NavigableElement : Element
    {
        public static readonly BindableProperty StyleProperty = BindableProperty.Create("Style", typeof(Style), typeof(NavigableElement), null,
            propertyChanged: (b, o, n) => { ((Style)o)?.UnApply(b); ((Style)n)?.Apply(b); });

        NavigationProxy _navigation;
        public INavigation Navigation => _navigation ?? (_navigation = new NavigationProxy(this));
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; set; }
    }

    public interface IVisual { }
    public static class VisualMarker
    {
        sealed class Marker : IVisual { }
        public static IVisual Default { get; } = new Marker();
        public static IVisual Material { get; } = new Marker();
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : NavigableElement, IResourcesProvider
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
        /// <summary>
        /// This stub stores Opacity exactly as given. Xamarin.Forms clamps it to the range 0 to 1.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create("Scale", typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create("TranslationX", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create("TranslationY", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create("MinimumWidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create("MinimumHeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create("InputTransparent", typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty VisualProperty = BindableProperty.Create("Visual", typeof(IVisual), typeof(VisualElement), VisualMarker.Default);

        ResourceDictionary _resources;
        TriggerCollection _triggers;
        BehaviorCollection _behaviors;

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public IVisual Visual { get => (IVisual)GetValue(VisualProperty); set => SetValue(VisualProperty, value); }
        /// <summary>
        /// In this stub, Width and Height always read -1 because no layout pass ever sets them. In
        /// Xamarin.Forms they start at -1 and then take the size that layout assigns.
        /// </summary>
        public double Width => -1;
        public double Height => -1;

        public event EventHandler<FocusEventArgs> Focused;

        bool IResourcesProvider.IsResourcesCreated => _resources != null;
        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set { _resources = value; OnPropertyChanged(); BindableObject.OnResourcesChanged(); }
        }
        internal ResourceDictionary ResourcesOrNull => _resources;

        public IList<TriggerBase> Triggers => _triggers ?? (_triggers = new TriggerCollection(this));
        public IList<Behavior> Behaviors => _behaviors ?? (_behaviors = new BehaviorCollection(this));

        /// <summary>
        /// Here Focus marks the element focused at once and always returns true. Xamarin.Forms
        /// instead sends a focus request to the platform and returns false when no handler grants
        /// it.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            SetValueFromPlatform(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValueFromPlatform(IsFocusedProperty, false);
        }

        internal void SetValueFromPlatform(BindableProperty p, object value) => SetLocal(p, value);

        // what the user can do with this element on the console
        internal bool IsInteractive => IsVisible && IsEnabled && !InputTransparent;
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));

        ElementCollection<IGestureRecognizer> _gestures;

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures ?? (_gestures = new ElementCollection<IGestureRecognizer>(this));

        internal IEnumerable<TapGestureRecognizer> TapRecognizers => _gestures?.OfType<TapGestureRecognizer>() ?? Enumerable.Empty<TapGestureRecognizer>();

        internal override IEnumerable<Element> VisualChildren => LogicalChildrenInternal.Where(e => !(e is IGestureRecognizer));
    }

    // a list whose items become logical children of the owner
    internal class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Element _owner;
        public ElementCollection(Element owner) { _owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _owner.AddLogicalChild(item as Element); }
        protected override void SetItem(int index, T item) { _owner.RemoveLogicalChild(this[index] as Element); base.SetItem(index, item); _owner.AddLogicalChild(item as Element); }
        protected override void RemoveItem(int index) { var old = this[index]; base.RemoveItem(index); _owner.RemoveLogicalChild(old as Element); }
        protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); foreach (var e in old) _owner.RemoveLogicalChild(e as Element); }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set { _inner[key] = value; BindableObject.OnResourcesChanged(); }
        }

        public void Add(string key, object value) { _inner.Add(key, value); BindableObject.OnResourcesChanged(); }
        public void Add(Style style) => Add(style.TargetType.FullName, style);
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) { bool r = _inner.Remove(key); if (r) BindableObject.OnResourcesChanged(); return r; }

        /// <summary>
        /// This lookup reads only this dictionary's own entries. The stub has no
        /// MergedDictionaries, which Xamarin.Forms also searches.
        /// </summary>
        public bool TryGetValue(string key, out object value)
        {
            return _inner.TryGetValue(key, out value);
        }

        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public int Count => _inner.Count;
        public bool IsReadOnly => false;
        public void Clear() { _inner.Clear(); BindableObject.OnResourcesChanged(); }
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, index);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal static class ResourceLookup
    {
        // element -> its parents -> Application.Current
        public static bool TryFind(BindableObject start, string key, out object value)
        {
            for (var e = start as Element; e != null; e = e.Parent)
            {
                var rd = e is VisualElement ve ? ve.ResourcesOrNull : (e as Application)?.ResourcesOrNull;
                if (rd != null && rd.TryGetValue(key, out value)) return true;
            }
            var app = Application.Current;
            if (app?.ResourcesOrNull != null && app.ResourcesOrNull.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null) bindable.SetValue(NameScopeProperty, value);
        }

        public object FindByName(string name) => _names.TryGetValue(name, out var v) ? v : null;
        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            _names[name] = scopedElement;
        }
        public void UnregisterName(string name) => _names.Remove(name);
    }
}
