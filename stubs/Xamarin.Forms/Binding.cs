// Stand-in for Xamarin.Forms: Binding and the engine that follows a path through INotifyPropertyChanged objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        /// <summary>
        /// A null or blank path is accepted here and binds to the source itself, because PathParts
        /// returns no parts for it. The Xamarin.Forms Binding constructor throws for a null or
        /// whitespace path.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    // a source known by name only until the page's names are all registered (x:Reference)
    internal interface IDeferredSource { object Resolve(); }

    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        public readonly BindingBase Binding;
        readonly List<Action> _unsubscribe = new List<Action>();
        object _leafOwner; string _leafPart; bool _pushing, _detached;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            _target = target; _property = property; Binding = binding;
        }

        public BindingMode RealMode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        public void Detach() { _detached = true; Unsubscribe(); }

        void Unsubscribe() { foreach (var u in _unsubscribe) u(); _unsubscribe.Clear(); }

        object SourceObject()
        {
            var b = Binding as Binding;
            object src = b?.Source ?? _target.BindingContext;
            if (b?.Source != null && src is IDeferredSource d) src = d.Resolve();
            return src;
        }

        public void Apply()
        {
            if (_detached) return;
            Unsubscribe();
            var b = (Binding)Binding;
            var mode = RealMode;
            object source = SourceObject();
            bool ok = Walk(source, b.Path, mode != BindingMode.OneTime, out var value);
            if (mode == BindingMode.OneWayToSource) { PushToSource(_target.GetValue(_property)); return; }
            object result;
            if (!ok) result = Binding.FallbackValue ?? _property.DefaultValue;
            else if (!TryConvertToTarget(value, out result)) return;
            try { _target.SetValueFromBinding(_property, result); }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is ArgumentException) { }
        }

        bool TryConvertToTarget(object value, out object result)
        {
            var b = (Binding)Binding;
            result = value;
            try
            {
                if (b.Converter != null) result = b.Converter.Convert(result, _property.ReturnType, b.ConverterParameter, CultureInfo.CurrentUICulture);
                if (Binding.StringFormat != null && result != null) result = string.Format(Binding.StringFormat, result);
                result = TypeConversion.ConvertTo(result, _property.ReturnType);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException) { return false; }
        }

        // resolves the path from source; subscribes to every INotifyPropertyChanged along it
        bool Walk(object source, string path, bool subscribe, out object value)
        {
            value = null; _leafOwner = null; _leafPart = null;
            var parts = PathParts(path);
            object current = source;
            if (current == null) return false;
            if (parts.Count == 0) { value = current; return true; }
            for (int i = 0; i < parts.Count; i++)
            {
                if (current == null) return false;
                string part = parts[i];
                if (subscribe) Subscribe(current, part);
                if (i == parts.Count - 1) { _leafOwner = current; _leafPart = part; }
                if (!TryGetPart(current, part, out current)) return false;
            }
            value = current;
            return true;
        }

        void Subscribe(object obj, string part)
        {
            if (obj is INotifyPropertyChanged npc)
            {
                string name = part.StartsWith("[") ? "Item" : part;
                PropertyChangedEventHandler h = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name == "Item" && e.PropertyName.StartsWith("Item")))
                        Device.OnMainThread(Apply);
                };
                npc.PropertyChanged += h;
                _unsubscribe.Add(() => npc.PropertyChanged -= h);
            }
        }

        internal static List<string> PathParts(string path)
        {
            var parts = new List<string>();
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".") return parts;
            foreach (var raw in path.Trim().Split('.'))
            {
                string p = raw.Trim();
                int br = p.IndexOf('[');
                if (br > 0) { parts.Add(p.Substring(0, br)); p = p.Substring(br); }
                while (p.StartsWith("["))
                {
                    int end = p.IndexOf(']');
                    parts.Add(p.Substring(0, end + 1)); p = p.Substring(end + 1);
                }
                if (p.Length > 0) parts.Add(p);
            }
            return parts;
        }

        internal static PropertyInfo FindProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static PropertyInfo FindIndexer(Type t)
            => t.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.GetIndexParameters().Length == 1);

        internal static bool TryGetPart(object obj, string part, out object value)
        {
            value = null;
            if (part.StartsWith("["))
            {
                string idx = part.Substring(1, part.Length - 2);
                if (obj is IList list && int.TryParse(idx, out int i)) { if (i < 0 || i >= list.Count) return false; value = list[i]; return true; }
                if (obj is IDictionary dict) { if (!dict.Contains(idx)) return false; value = dict[idx]; return true; }
                var ix = FindIndexer(obj.GetType());
                if (ix == null) return false;
                try { value = ix.GetValue(obj, new[] { TypeConversion.ConvertTo(idx, ix.GetIndexParameters()[0].ParameterType) }); return true; }
                catch (TargetInvocationException) { return false; }
            }
            var pi = FindProperty(obj.GetType(), part);
            if (pi == null || !pi.CanRead) return false;
            value = pi.GetValue(obj);
            return true;
        }

        public void PushToSource(object value)
        {
            var mode = RealMode;
            if (_detached || _pushing || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)) return;
            if (_leafOwner == null)
            {
                if (mode != BindingMode.OneWayToSource) return;
                Walk(SourceObject(), ((Binding)Binding).Path, false, out _);
                if (_leafOwner == null) return;
            }
            var b = (Binding)Binding;
            _pushing = true;
            try
            {
                if (_leafPart.StartsWith("["))
                {
                    string idx = _leafPart.Substring(1, _leafPart.Length - 2);
                    if (_leafOwner is IList list && int.TryParse(idx, out int i)) list[i] = Back(value, typeof(object), b);
                    else if (_leafOwner is IDictionary dict) dict[idx] = Back(value, typeof(object), b);
                    return;
                }
                var pi = FindProperty(_leafOwner.GetType(), _leafPart);
                if (pi == null || !pi.CanWrite) return;
                object v = Back(value, pi.PropertyType, b);
                pi.SetValue(_leafOwner, TypeConversion.ConvertTo(v, pi.PropertyType));
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException) { }
            finally { _pushing = false; }
        }

        static object Back(object value, Type type, Binding b)
            => b.Converter != null ? b.Converter.ConvertBack(value, type, b.ConverterParameter, CultureInfo.CurrentUICulture) : value;

        // evaluates a binding once against an item (Picker.ItemDisplayBinding)
        internal static object Evaluate(BindingBase binding, object item)
        {
            var b = binding as Binding;
            if (b == null) return item;
            object current = b.Source ?? item;
            foreach (var part in PathParts(b.Path))
                if (current == null || !TryGetPart(current, part, out current)) return b.FallbackValue;
            if (b.Converter != null) current = b.Converter.Convert(current, typeof(object), b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (b.StringFormat != null && current != null) current = string.Format(b.StringFormat, current);
            return current;
        }
    }
}
