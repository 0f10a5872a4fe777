// Stand-in for Xamarin.Forms: bindable properties, layered values (default < style < local < triggers) and dynamic resources.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public sealed class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal ValidateValueDelegate Validate;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultCreator;

        /// <summary>
        /// A null propertyName or declaringType is accepted here, and returnType is not checked for
        /// null before it is used. Xamarin.Forms throws ArgumentNullException for each of these.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (defaultBindingMode == BindingMode.Default) defaultBindingMode = BindingMode.OneWay;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null) defaultValue = TypeConversion.ConvertTo(defaultValue, returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode, Validate = validateValue, Changed = propertyChanged, Changing = propertyChanging,
                Coerce = coerceValue, DefaultCreator = defaultValueCreator,
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var p = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
            return p;
        }

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        internal sealed class Slot
        {
            public object Local, Style, Default, Effective;
            public bool HasLocal, HasStyle, HasDefault, HasEffective;
            public List<KeyValuePair<object, object>> Triggers;
            public BindingExpression Binding;
            public string DynamicKey;
        }

        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null);

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        object _inheritedContext;
        bool _updatingFromBinding;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty p, bool create)
        {
            if (!_slots.TryGetValue(p, out var s) && create)
            {
                _slots[p] = s = new Slot();
                s.Effective = DefaultOf(p, s); s.HasEffective = true;
            }
            return s;
        }

        object DefaultOf(BindableProperty p, Slot s)
        {
            if (p == BindingContextProperty) return _inheritedContext;
            if (p.DefaultCreator == null) return p.DefaultValue;
            if (s == null) s = GetSlot(p, true);
            if (!s.HasDefault) { s.Default = p.DefaultCreator(this); s.HasDefault = true; }
            return s.Default;
        }

        object Compute(BindableProperty p, Slot s)
        {
            if (s == null) return DefaultOf(p, null);
            if (s.Triggers != null && s.Triggers.Count > 0) return s.Triggers[s.Triggers.Count - 1].Value;
            if (s.HasLocal) return s.Local;
            if (s.HasStyle) return s.Style;
            return DefaultOf(p, s);
        }

        public object GetValue(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s != null && s.HasEffective) return s.Effective;
            return Compute(property, s);
        }

        internal bool IsSet(BindableProperty property) { var s = GetSlot(property, false); return s != null && (s.HasLocal || s.HasStyle || (s.Triggers?.Count > 0)); }

        void Recompute(BindableProperty p, Slot s)
        {
            object old = s.Effective;
            object now = Compute(p, s);
            if (p.Coerce != null) now = p.Coerce(this, now);
            if (Equals(old, now)) { s.Effective = now; return; }
            p.Changing?.Invoke(this, old, now);
            s.Effective = now;
            p.Changed?.Invoke(this, old, now);
            OnPropertyChanged(p.PropertyName);
            if (p == BindingContextProperty) ContextChanged();
            if (s.Binding != null && !_updatingFromBinding) s.Binding.PushToSource(now);
        }

        object Prepare(BindableProperty p, object value)
        {
            value = TypeConversion.ConvertTo(value, p.ReturnType);
            if (p.Validate != null && !p.Validate(this, value))
                throw new ArgumentException("Value was an invalid value for " + p.PropertyName, nameof(value));
            return value;
        }

        public void SetValue(BindableProperty property, object value)
        {
            var s = GetSlot(property, true);
            if (s.Binding != null)
            {
                var mode = s.Binding.RealMode;
                if (mode == BindingMode.OneWay || mode == BindingMode.OneTime) RemoveBinding(property);
            }
            s.DynamicKey = null;
            SetLocal(property, value);
        }

        internal void SetLocal(BindableProperty property, object value)
        {
            var s = GetSlot(property, true);
            s.Local = Prepare(property, value); s.HasLocal = true;
            Recompute(property, s);
        }

        internal void CoerceValue(BindableProperty property) { var s = GetSlot(property, false); if (s != null) Recompute(property, s); else if (property.Coerce != null) Recompute(property, GetSlot(property, true)); }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            bool was = _updatingFromBinding; _updatingFromBinding = true;
            try { SetLocal(property, value); } finally { _updatingFromBinding = was; }
        }

        public void ClearValue(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s == null || !s.HasLocal) return;
            s.HasLocal = false; s.Local = null;
            Recompute(property, s);
        }

        internal void SetStyleValue(BindableProperty p, object value) { var s = GetSlot(p, true); s.Style = Prepare(p, value); s.HasStyle = true; Recompute(p, s); }
        internal void ClearStyleValue(BindableProperty p) { var s = GetSlot(p, false); if (s == null || !s.HasStyle) return; s.HasStyle = false; s.Style = null; Recompute(p, s); }

        internal void SetTriggerValue(BindableProperty p, object owner, object value)
        {
            var s = GetSlot(p, true);
            if (s.Triggers == null) s.Triggers = new List<KeyValuePair<object, object>>();
            s.Triggers.RemoveAll(kv => kv.Key == owner);
            s.Triggers.Add(new KeyValuePair<object, object>(owner, Prepare(p, value)));
            Recompute(p, s);
        }

        internal void ClearTriggerValue(BindableProperty p, object owner)
        {
            var s = GetSlot(p, false);
            if (s?.Triggers == null || s.Triggers.RemoveAll(kv => kv.Key == owner) == 0) return;
            Recompute(p, s);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var s = GetSlot(targetProperty, true);
            s.Binding?.Detach();
            s.DynamicKey = null;
            s.Binding = new BindingExpression(this, targetProperty, binding);
            s.Binding.Apply();
        }

        internal void RemoveBinding(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s?.Binding == null) return;
            s.Binding.Detach(); s.Binding = null;
        }

        internal void SetInheritedBindingContext(object value)
        {
            var s = GetSlot(BindingContextProperty, true);
            _inheritedContext = value;
            if (!s.HasLocal) Recompute(BindingContextProperty, s);
        }

        void ContextChanged()
        {
            foreach (var kv in new List<KeyValuePair<BindableProperty, Slot>>(_slots))
                if (kv.Key != BindingContextProperty) kv.Value.Binding?.Apply();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() { }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // dynamic resources: re-resolved whenever a resource dictionary changes or the element moves
        static readonly List<WeakReference<BindableObject>> s_dynamicUsers = new List<WeakReference<BindableObject>>();

        internal void SetDynamicResource(BindableProperty property, string key)
        {
            var s = GetSlot(property, true);
            s.Binding?.Detach(); s.Binding = null;
            s.DynamicKey = key;
            lock (s_dynamicUsers) s_dynamicUsers.Add(new WeakReference<BindableObject>(this));
            ResolveDynamicResources();
        }

        internal void ResolveDynamicResources()
        {
            foreach (var kv in new List<KeyValuePair<BindableProperty, Slot>>(_slots))
                if (kv.Value.DynamicKey != null && ResourceLookup.TryFind(this, kv.Value.DynamicKey, out var v))
                    SetLocal(kv.Key, v);
        }

        internal static void OnResourcesChanged()
        {
            List<BindableObject> users = new List<BindableObject>();
            lock (s_dynamicUsers)
            {
                s_dynamicUsers.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in s_dynamicUsers) if (w.TryGetTarget(out var b) && !users.Contains(b)) users.Add(b);
            }
            foreach (var b in users) b.ResolveDynamicResources();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
