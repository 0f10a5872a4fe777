// Stand-in for Xamarin.Forms: the runtime XAML loader (LoadFromXaml) that builds a page's tree from its embedded .xaml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, XamlLoader.FindXaml(callingType), callingType.Assembly);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.Load(view, xaml, view.GetType().Assembly);
            return view;
        }
    }

    internal sealed class XamlLoader
    {
        const string XF = "http://xamarin.com/schemas/2014/forms";
        const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly Dictionary<Assembly, Dictionary<string, string>> s_xamlByClass = new Dictionary<Assembly, Dictionary<string, string>>();

        /// <summary>
        /// This stub matches each .xaml resource to its type only by the x:Class attribute on the
        /// resource's root. It never reads the assembly's XamlResourceIdAttribute entries, which
        /// Xamarin.Forms uses to map a type to its resource.
        /// </summary>
        internal static string FindXaml(Type type)
        {
            Dictionary<string, string> map;
            lock (s_xamlByClass)
            {
                if (!s_xamlByClass.TryGetValue(type.Assembly, out map))
                {
                    map = new Dictionary<string, string>();
                    foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (var reader = new StreamReader(type.Assembly.GetManifestResourceStream(name)))
                        {
                            string text = reader.ReadToEnd();
                            var cls = XDocument.Parse(text).Root?.Attribute(XName.Get("Class", X2009))?.Value
                                      ?? XDocument.Parse(text).Root?.Attribute(XName.Get("Class", X2006))?.Value;
                            if (cls != null && !map.ContainsKey(cls)) map[cls] = text;
                        }
                    }
                    s_xamlByClass[type.Assembly] = map;
                }
            }
            if (map.TryGetValue(type.FullName, out var xaml)) return xaml;
            throw new XamlParseException($"No embedded XAML found for {type.FullName}");
        }

        internal static void Load(object root, string xaml, Assembly asm)
        {
            var doc = XDocument.Parse(xaml);
            var loader = new XamlLoader(root, asm);
            var scope = (root as BindableObject != null ? NameScope.GetNameScope((BindableObject)root) : null) ?? new NameScope();
            if (root is BindableObject b) NameScope.SetNameScope(b, scope);
            var ctx = new Ctx(loader, scope, new List<object>(), null);
            loader.Build(doc.Root, ctx, root);
            ctx.RunFixups();
        }

        readonly object _root;
        readonly Assembly _asm;
        XamlLoader(object root, Assembly asm) { _root = root; _asm = asm; }

        // a name scope and the objects being built around the current node (for resources and names)
        sealed class Ctx : IServiceProvider, IProvideValueTarget, IReferenceProvider, IXamlTypeResolver, IResourceProvider
        {
            public readonly XamlLoader Loader; public readonly INameScope Scope; public readonly List<object> Ancestors; public readonly Ctx Outer;
            public readonly List<Action> Fixups = new List<Action>();
            public XElement Element; public object Target; public object Property;
            public Ctx(XamlLoader loader, INameScope scope, List<object> ancestors, Ctx outer) { Loader = loader; Scope = scope; Ancestors = ancestors; Outer = outer; }

            public void RunFixups() { foreach (var f in Fixups.ToList()) f(); Fixups.Clear(); }
            public object GetService(Type t) => t.IsInstanceOfType(this) ? this : null;
            public object TargetObject => Target;
            public object TargetProperty => Property;
            public object FindByName(string name)
            {
                for (var c = this; c != null; c = c.Outer) { var o = c.Scope.FindByName(name); if (o != null) return o; }
                return null;
            }
            public Type Resolve(string qualifiedTypeName, IServiceProvider sp = null) => Loader.TypeFromName(qualifiedTypeName, Element);
            public bool TryGetResource(string key, out object value)
            {
                for (int i = Ancestors.Count - 1; i >= 0; i--)
                {
                    var a = Ancestors[i];
                    var rd = a as ResourceDictionary ?? (a as VisualElement)?.ResourcesOrNull ?? (a as Application)?.ResourcesOrNull;
                    if (rd != null && rd.TryGetValue(key, out value)) return true;
                }
                value = null;
                return false;
            }
        }

        sealed class DeferredReference : IDeferredSource
        {
            readonly Ctx _ctx; readonly string _name; object _found;
            public DeferredReference(Ctx ctx, string name) { _ctx = ctx; _name = name; }
            public object Resolve() => _found ?? (_found = _ctx.FindByName(_name));
        }

        // ---- types ----

        readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        static Assembly AssemblyNamed(string name)
        {
            if (name == "Xamarin.Forms.Core" || name == "Xamarin.Forms.Xaml") return typeof(XamlLoader).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(new AssemblyName(name));
        }

        Type FindType(string ns, string name)
        {
            string key = ns + "|" + name;
            if (_types.TryGetValue(key, out var t)) return t;
            if (ns == XF)
                t = new[] { "Xamarin.Forms.", "Xamarin.Forms.Xaml." }.Select(p => typeof(XamlLoader).Assembly.GetType(p + name)).FirstOrDefault(x => x != null);
            else if (ns == X2009 || ns == X2006)
            {
                // Only these names resolve in the x: namespace in this stub; x:Null, x:Static and
                // x:Array, which Xamarin.Forms provides, leave t null here. So {x:Null} fails in
                // Evaluate: "NullExtension" and then "Null" both make TypeOf throw a
                // XamlParseException instead of giving a value.
                switch (name)
                {
                    case "String": t = typeof(string); break;
                    case "Int32": t = typeof(int); break;
                    case "Int64": t = typeof(long); break;
                    case "Boolean": t = typeof(bool); break;
                    case "Double": t = typeof(double); break;
                    case "Single": t = typeof(float); break;
                    case "Decimal": t = typeof(decimal); break;
                    case "Char": t = typeof(char); break;
                    case "TimeSpan": t = typeof(TimeSpan); break;
                    case "DateTime": t = typeof(DateTime); break;
                    case "Uri": t = typeof(Uri); break;
                    case "Object": t = typeof(object); break;
                    case "TypeExtension": case "Type": t = typeof(TypeExtension); break;
                    case "ReferenceExtension": case "Reference": t = typeof(ReferenceExtension); break;
                }
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns.Substring("clr-namespace:".Length).Split(';');
                string clrNs = parts[0].Trim();
                var asmPart = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="));
                var asm = asmPart != null ? AssemblyNamed(asmPart.Substring("assembly=".Length)) : _asm;
                t = asm.GetType(clrNs + "." + name);
            }
            _types[key] = t;
            return t;
        }

        Type TypeOf(XName name, int typeArgs = 0)
        {
            string local = typeArgs > 0 ? name.LocalName + "`" + typeArgs : name.LocalName;
            return FindType(name.NamespaceName, local) ?? throw new XamlParseException($"Type {name.LocalName} not found in xmlns {name.NamespaceName}");
        }

        internal Type TypeFromName(string qualified, XElement scope)
        {
            qualified = qualified.Trim();
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null) throw new XamlParseException($"Undeclared xmlns prefix in {qualified}");
            return TypeOf(ns + (colon < 0 ? qualified : qualified.Substring(colon + 1)));
        }

        static bool IsX(XNamespace ns) => ns.NamespaceName == X2009 || ns.NamespaceName == X2006;

        // ---- building ----

        object Build(XElement el, Ctx ctx, object existing = null)
        {
            var typeArgs = el.Attributes().FirstOrDefault(a => IsX(a.Name.Namespace) && a.Name.LocalName == "TypeArguments")?.Value;
            Type[] generic = typeArgs?.Split(',').Select(n => TypeFromName(n, el)).ToArray();
            Type type = existing?.GetType() ?? TypeOf(el.Name, generic?.Length ?? 0);
            if (generic != null && existing == null) type = type.MakeGenericType(generic);

            if (existing == null && !el.HasElements && !el.Attributes().Any(a => !a.IsNamespaceDeclaration && !IsX(a.Name.Namespace))
                && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(TimeSpan) || type == typeof(DateTime) || type == typeof(Uri)
                    || (TypeConversion.ConverterOf(type) != null && !string.IsNullOrWhiteSpace(el.Value))))
                return TypeConversion.FromString(el.Value, type, null);
            if (existing == null && typeof(ElementTemplate).IsAssignableFrom(type) && !typeof(DataTemplateSelector).IsAssignableFrom(type))
                return MakeTemplate(type, el, ctx);

            ctx.Element = el;
            object obj = existing ?? Instantiate(type, el, ctx);
            var name = el.Attributes().FirstOrDefault(a => IsX(a.Name.Namespace) && a.Name.LocalName == "Name")?.Value;
            if (name != null)
            {
                ctx.Scope.RegisterName(name, obj);
                if (obj is Element e && e.StyleId == null) e.StyleId = name;
            }

            ctx.Ancestors.Add(obj);
            try
            {
                foreach (var attr in el.Attributes())
                {
                    if (attr.IsNamespaceDeclaration || IsX(attr.Name.Namespace)) continue;
                    if (attr.Name.LocalName == "TargetType" && (obj is TriggerBase || obj is Style)) continue;
                    ctx.Element = el;
                    object value = Value(attr.Value, ctx, obj, attr.Name.LocalName);
                    string local = attr.Name.LocalName;
                    int dot = local.IndexOf('.');
                    if (dot > 0)
                    {
                        var ownerNs = attr.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : attr.Name.Namespace;
                        var owner = TypeOf(ownerNs + local.Substring(0, dot));
                        SetProperty(obj, owner, local.Substring(dot + 1), value, ctx);
                    }
                    else SetProperty(obj, null, local, value, ctx);
                }

                foreach (var node in el.Nodes())
                {
                    if (node is XText text)
                    {
                        if (string.IsNullOrWhiteSpace(text.Value) || el.Elements().Any()) continue;
                        var cp = ContentPropertyOf(obj.GetType());
                        if (cp != null) SetProperty(obj, null, cp, text.Value.Trim(), ctx);
                        continue;
                    }
                    if (!(node is XElement child)) continue;
                    if (IsX(child.Name.Namespace) && child.Name.LocalName == "Arguments") continue;
                    string cl = child.Name.LocalName;
                    int dot = cl.IndexOf('.');
                    if (dot > 0)
                    {
                        var owner = TypeOf(child.Name.Namespace + cl.Substring(0, dot));
                        string prop = cl.Substring(dot + 1);
                        var items = child.Elements().ToList();
                        if (items.Count == 0 && !string.IsNullOrWhiteSpace(child.Value))
                            SetProperty(obj, owner, prop, child.Value.Trim(), ctx);
                        foreach (var item in items)
                        {
                            var v = Build(item, ctx);
                            SetOrAdd(obj, owner, prop, v, KeyOf(item), ctx);
                        }
                    }
                    else
                    {
                        var v = Build(child, ctx);
                        var cp = ContentPropertyOf(obj.GetType());
                        if (cp != null) SetOrAdd(obj, null, cp, v, KeyOf(child), ctx);
                        else AddTo(obj, v, KeyOf(child));
                    }
                }
            }
            finally { ctx.Ancestors.RemoveAt(ctx.Ancestors.Count - 1); }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(OnPlatform<>))
                return type.GetMethod("op_Implicit").Invoke(null, new[] { obj });
            return obj;
        }

        static string KeyOf(XElement el) => el.Attributes().FirstOrDefault(a => IsX(a.Name.Namespace) && a.Name.LocalName == "Key")?.Value;

        object Instantiate(Type type, XElement el, Ctx ctx)
        {
            // This stub does not read x:FactoryMethod. Build skips it along with the other x:
            // attributes, so the given x:Arguments are always matched against constructors,
            // whereas Xamarin.Forms passes them to the named static factory method.
            var args = el.Elements().FirstOrDefault(c => IsX(c.Name.Namespace) && c.Name.LocalName == "Arguments");
            if (args != null)
            {
                var values = args.Elements().Select(a => Build(a, ctx)).ToArray();
                foreach (var ctor in type.GetConstructors())
                {
                    var ps = ctor.GetParameters();
                    if (ps.Length != values.Length) continue;
                    try { return ctor.Invoke(ps.Select((p, i) => TypeConversion.ConvertTo(values[i], p.ParameterType)).ToArray()); }
                    catch (InvalidCastException) { }
                    catch (FormatException) { }
                }
                throw new XamlParseException($"No constructor of {type.Name} takes the given x:Arguments");
            }
            if (type.GetConstructor(Type.EmptyTypes) == null && type.GetConstructor(new[] { typeof(Type) }) is ConstructorInfo typed)
            {
                var tt = el.Attribute("TargetType")?.Value;
                Type target = tt == null ? typeof(BindableObject) : tt.Trim().StartsWith("{") ? (Type)Value(tt, ctx, null, "TargetType") : TypeFromName(tt, el);
                return typed.Invoke(new object[] { target });
            }
            try { return Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw new XamlParseException($"Creating {type.FullName} failed: {e.InnerException?.Message}", e.InnerException); }
        }

        object MakeTemplate(Type type, XElement el, Ctx ctx)
        {
            var template = (ElementTemplate)Activator.CreateInstance(type);
            var content = el.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains('.'));
            var ancestors = ctx.Ancestors.ToList();
            if (content != null)
                ((IDataTemplate)template).LoadTemplate = () =>
                {
                    var tctx = new Ctx(this, new NameScope(), new List<object>(ancestors), ctx);
                    var result = Build(content, tctx);
                    if (result is BindableObject b) NameScope.SetNameScope(b, tctx.Scope);
                    tctx.RunFixups();
                    return result;
                };
            return template;
        }

        static string ContentPropertyOf(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                var a = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).FirstOrDefault() as ContentPropertyAttribute;
                if (a != null) return a.Name;
            }
            return null;
        }

        // ---- values ----

        object Value(string raw, Ctx ctx, object target, string property)
        {
            if (raw.StartsWith("{}")) return raw.Substring(2);
            if (!raw.TrimStart().StartsWith("{")) return raw;
            int i = 0;
            var node = MarkupParser.Parse(raw.Trim(), ref i);
            ctx.Target = target; ctx.Property = property;
            return Evaluate(node, ctx);
        }

        object Evaluate(MarkupParser.Node node, Ctx ctx)
        {
            var el = ctx.Element;
            Type type;
            try { type = TypeFromName(node.Type + "Extension", el); }
            catch (XamlParseException) { type = TypeFromName(node.Type, el); }

            if (type == typeof(ReferenceExtension))
            {
                string name = (node.Positional as string) ?? node.Named.FirstOrDefault(n => n.Key == "Name").Value as string;
                return ctx.FindByName(name) ?? (object)new DeferredReference(ctx, name);
            }
            if (type == typeof(StaticResourceExtension))
            {
                string key = (node.Positional as string) ?? node.Named.FirstOrDefault(n => n.Key == "Key").Value as string;
                return new StaticResourceExtension { Key = key }.ProvideValue(ctx);
            }

            var ext = Activator.CreateInstance(type, true);
            if (node.Positional != null)
            {
                var cp = ContentPropertyOf(type) ?? throw new XamlParseException($"{type.Name} takes no positional argument");
                SetProperty(ext, null, cp, node.Positional is MarkupParser.Node n ? Evaluate(n, ctx) : node.Positional, ctx);
            }
            foreach (var kv in node.Named)
            {
                if (kv.Key.Contains(":")) continue; // x:DataType and the like
                var v = kv.Value is MarkupParser.Node n ? Evaluate(n, ctx) : kv.Value;
                SetProperty(ext, null, kv.Key, v, ctx);
            }
            ctx.Element = el;
            return ext is IMarkupExtension me ? me.ProvideValue(ctx) : ext;
        }

        static FieldInfo BindableField(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(BindableProperty)) return f;
            }
            return null;
        }

        // a setter's "TextColor" or "Grid.Row": resolved against the TargetType around it
        BindableProperty ResolveBindableProperty(string name, Ctx ctx)
        {
            name = name.Trim();
            int dot = name.LastIndexOf('.');
            Type owner;
            if (dot > 0) { owner = TypeFromName(name.Substring(0, dot), ctx.Element); name = name.Substring(dot + 1); }
            else
            {
                owner = null;
                for (int i = ctx.Ancestors.Count - 1; i >= 0 && owner == null; i--)
                {
                    var a = ctx.Ancestors[i];
                    owner = (a as TriggerBase)?.TargetType ?? (a as Style)?.TargetType ?? (a is VisualElement ? a.GetType() : null);
                }
            }
            var f = owner == null ? null : BindableField(owner, name);
            return (BindableProperty)f?.GetValue(null) ?? throw new XamlParseException($"Cannot resolve property {name} on {owner?.Name}");
        }

        static PropertyInfo ClrProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        object Convert(object value, Type type, MemberInfo member, Ctx ctx)
        {
            if (value is string s)
            {
                if (type == typeof(BindableProperty)) return ResolveBindableProperty(s, ctx);
                if (type == typeof(Type)) return TypeFromName(s, ctx.Element);
                return TypeConversion.FromString(s, type, member);
            }
            return TypeConversion.ConvertTo(value, type);
        }

        MethodInfo FindHandler(string name, Type eventType)
        {
            for (var t = _root.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 2);
                if (m != null) return m;
            }
            throw new XamlParseException($"No method {name} found on {_root.GetType().Name}");
        }

        // sets a property (bindable, attached or CLR) or wires an event from a XAML value
        void SetProperty(object obj, Type owner, string name, object value, Ctx ctx)
        {
            if (value is DeferredReference dr && !(obj is BindingExtension))
            {
                var found = dr.Resolve();
                if (found == null) { ctx.Fixups.Add(() => SetProperty(obj, owner, name, dr.Resolve(), ctx)); return; }
                value = found;
            }
            var type = obj.GetType();
            bool attached = owner != null && !owner.IsAssignableFrom(type);
            var clr = attached ? null : ClrProperty(type, name);
            var bpField = BindableField(attached ? owner : type, name);

            if (!attached && clr == null)
            {
                var ev = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
                if (ev != null)
                {
                    var handler = FindHandler((string)value, ev.EventHandlerType);
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, _root, handler));
                    return;
                }
            }

            if (obj is Setter setter && name == "Value" && value is string sv && setter.Property != null)
            {
                var pclr = ClrProperty(setter.Property.DeclaringType, setter.Property.PropertyName);
                setter.Value = Convert(sv, setter.Property.ReturnType, pclr, ctx);
                return;
            }

            if (bpField != null && obj is BindableObject bo && (clr == null || !typeof(BindingBase).IsAssignableFrom(clr.PropertyType)))
            {
                var bp = (BindableProperty)bpField.GetValue(null);
                if (value is BindingBase binding) { bo.SetBinding(bp, binding); return; }
                if (value is DynamicResource dyn) { bo.SetDynamicResource(bp, dyn.Key); return; }
                MemberInfo convMember = clr ?? (MemberInfo)(attached ? owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static) : null);
                bo.SetValue(bp, Convert(value, bp.ReturnType, convMember, ctx));
                return;
            }

            if (clr != null)
            {
                if (clr.CanWrite && clr.GetSetMethod(true) != null)
                {
                    if (value is BindingBase && !typeof(BindingBase).IsAssignableFrom(clr.PropertyType) && clr.PropertyType != typeof(object))
                        throw new XamlParseException($"Cannot bind the non-bindable property {name} of {type.Name}");
                    clr.SetValue(obj, Convert(value, clr.PropertyType, clr, ctx));
                    return;
                }
                var current = clr.GetValue(obj);
                if (current != null && !(current is string)) { AddTo(current, value, null); return; }
            }
            throw new XamlParseException($"No property, bindable property, or event found for '{name}' on {type.Name}");
        }

        // property elements and content: a single fitting value is set, anything else is added to the collection there
        void SetOrAdd(object obj, Type owner, string name, object value, string key, Ctx ctx)
        {
            var type = obj.GetType();
            bool attached = owner != null && !owner.IsAssignableFrom(type);
            var clr = attached ? null : ClrProperty(type, name);
            var bpField = BindableField(attached ? owner : type, name);
            Type propType = clr?.PropertyType ?? ((BindableProperty)bpField?.GetValue(null))?.ReturnType;
            if (propType == null) throw new XamlParseException($"No property '{name}' on {type.Name}");

            bool fits = value == null || propType.IsInstanceOfType(value) || value is BindingBase || value is DynamicResource || value is string
                        || (!typeof(IEnumerable).IsAssignableFrom(propType) && !(value is IEnumerable));
            object current = null;
            if (!fits || typeof(ICollection).IsAssignableFrom(propType) || IsGenericCollection(propType))
                current = clr != null && clr.CanRead ? clr.GetValue(obj) : bpField != null && obj is BindableObject b ? b.GetValue((BindableProperty)bpField.GetValue(null)) : null;

            if (fits && !(current != null && !propType.IsInstanceOfType(value) && !(value is BindingBase)))
            {
                SetProperty(obj, owner, name, value, ctx);
                return;
            }
            if (current == null)
            {
                current = Activator.CreateInstance(propType);
                SetProperty(obj, owner, name, current, ctx);
            }
            AddTo(current, value, key);
        }

        static bool IsGenericCollection(Type t) => t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(ICollection<>) || t.GetGenericTypeDefinition() == typeof(IList<>))
                                                   || t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));

        static void AddTo(object collection, object item, string key)
        {
            switch (collection)
            {
                case ResourceDictionary rd:
                    if (key != null) rd.Add(key, item);
                    else if (item is Style st) rd.Add(st);
                    else throw new XamlParseException("Resources need an x:Key");
                    return;
                case IDictionary dict: dict.Add(key, item); return;
                case IList list: list.Add(item); return;
            }
            var coll = collection.GetType().GetInterfaces().Concat(new[] { collection.GetType() })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
            if (coll == null) throw new XamlParseException($"{collection.GetType().Name} is not a collection");
            var itemType = coll.GetGenericArguments()[0];
            coll.GetMethod("Add").Invoke(collection, new[] { TypeConversion.ConvertTo(item, itemType) });
        }
    }

    // {Type positional, Name=value, Name={Nested ...}, Name='quoted'}
    internal static class MarkupParser
    {
        internal sealed class Node
        {
            public string Type;
            public object Positional;
            public List<KeyValuePair<string, object>> Named = new List<KeyValuePair<string, object>>();
        }

        public static Node Parse(string s, ref int i)
        {
            if (s[i] != '{') throw new XamlParseException("Markup extension expected: " + s);
            i++;
            SkipWs(s, ref i);
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',') i++;
            var node = new Node { Type = s.Substring(start, i - start) };
            while (true)
            {
                SkipWs(s, ref i);
                if (i >= s.Length) throw new XamlParseException("Unterminated markup extension: " + s);
                if (s[i] == '}') { i++; return node; }
                if (s[i] == ',') { i++; continue; }
                int save = i;
                int k = i;
                while (k < s.Length && (char.IsLetterOrDigit(s[k]) || s[k] == ':' || s[k] == '.' || s[k] == '_')) k++;
                string ident = s.Substring(i, k - i);
                int j = k;
                SkipWs(s, ref j);
                if (ident.Length > 0 && j < s.Length && s[j] == '=')
                {
                    i = j + 1;
                    node.Named.Add(new KeyValuePair<string, object>(ident, ReadValue(s, ref i)));
                }
                else { i = save; node.Positional = ReadValue(s, ref i); }
            }
        }

        static void SkipWs(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object ReadValue(string s, ref int i)
        {
            SkipWs(s, ref i);
            if (i < s.Length && s[i] == '{' && !(i + 1 < s.Length && s[i + 1] == '}')) return Parse(s, ref i);
            var sb = new StringBuilder();
            if (i < s.Length && (s[i] == '\'' || s[i] == '"'))
            {
                char q = s[i++];
                while (i < s.Length && s[i] != q)
                {
                    if (s[i] == '\\' && i + 1 < s.Length) i++;
                    sb.Append(s[i++]);
                }
                i++;
                SkipWs(s, ref i);
                return sb.ToString();
            }
            if (i + 1 < s.Length && s[i] == '{' && s[i + 1] == '}') i += 2;
            int depth = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (depth == 0 && (c == ',' || c == '}')) break;
                if (c == '{') depth++;
                if (c == '}') depth--;
                if (c == '\\' && i + 1 < s.Length) { i++; c = s[i]; }
                sb.Append(c);
                i++;
            }
            return sb.ToString().Trim();
        }
    }
}
