// Stand-in for Xamarin.Forms: value types (Color, Thickness, LayoutOptions, GridLength, Rectangle, Font, Keyboard, ImageSource), enums and type converters.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public abstract class TypeConverter
    {
        public virtual bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);
        public virtual object ConvertFromInvariantString(string value) => throw new NotSupportedException();
        public virtual string ConvertToInvariantString(object value) => value?.ToString();
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) { ConverterTypeName = type.AssemblyQualifiedName; ConverterType = type; }
        public TypeConverterAttribute(string typeName) { ConverterTypeName = typeName; }
        public string ConverterTypeName { get; }
        internal Type ConverterType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    internal static class TypeConversion
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static object ConvertTo(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) return ConvertTo(value, under);
            if (value is string s) return FromString(s, type, null);
            var op = FindImplicit(type, value.GetType());
            if (op != null) return op.Invoke(null, new[] { value });
            if (type == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (type.IsEnum) return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {type.Name}");
        }

        static MethodInfo FindImplicit(Type to, Type from)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                        return m;
            return null;
        }

        static object UseConverter(Type converterType, string s)
        {
            var conv = Activator.CreateInstance(converterType);
            if (conv is TypeConverter xf) return xf.ConvertFromInvariantString(s);
            if (conv is System.ComponentModel.TypeConverter sys) return sys.ConvertFromInvariantString(s);
            throw new InvalidCastException(converterType.Name);
        }

        internal static Type ConverterOf(MemberInfo member)
        {
            if (member == null) return null;
            var xf = member.GetCustomAttribute<TypeConverterAttribute>();
            if (xf != null) return xf.ConverterType ?? Type.GetType(xf.ConverterTypeName);
            var sys = member.GetCustomAttribute<System.ComponentModel.TypeConverterAttribute>();
            return sys != null ? Type.GetType(sys.ConverterTypeName) : null;
        }

        // a XAML literal (or a string value) converted to the type of the property it is given to
        public static object FromString(string s, Type type, MemberInfo member)
        {
            var conv = ConverterOf(member);
            if (conv != null) return UseConverter(conv, s);
            if (type == typeof(string) || type == typeof(object)) return s;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) return string.IsNullOrEmpty(s) ? null : FromString(s, under, null);
            conv = ConverterOf(type);
            if (conv != null) return UseConverter(conv, s);
            s = s.Trim();
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type == typeof(double))
            {
                if (double.TryParse(s, NumberStyles.Float, Inv, out var d)) return d;
                if (Enum.TryParse<NamedSize>(s, true, out var ns)) return Device.NamedFontSize(ns);
                throw new FormatException($"'{s}' is not a number");
            }
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (type == typeof(DateTime)) return DateTime.Parse(s, Inv);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(Type)) return Type.GetType(s);
            if (typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(s, type, Inv);
            var op = FindImplicit(type, typeof(string));
            if (op != null) return op.Invoke(null, new object[] { s });
            throw new InvalidCastException($"Cannot convert '{s}' to {type.Name}");
        }

        internal static double[] Numbers(string s) => s.Split(',').Select(x => double.Parse(x.Trim(), NumberStyles.Float, Inv)).ToArray();
    }

    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color
    {
        readonly bool _isDefault;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        Color(double r, double g, double b, double a, bool isDefault) { R = r; G = g; B = b; A = a; _isDefault = isDefault; }
        public Color(double r, double g, double b, double a) : this(Clamp(r), Clamp(g), Clamp(b), Clamp(a), false) { }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public bool IsDefault => _isDefault;
        public static Color Default { get; } = new Color(-1, -1, -1, -1, true);
        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        public static Color FromHex(string hex)
        {
            hex = (hex ?? "").Trim().TrimStart('#');
            int H(int i, int n) => int.Parse(hex.Substring(i, n), NumberStyles.HexNumber);
            int D(int i) => H(i, 1) * 17;
            switch (hex.Length)
            {
                case 3: return FromRgb(D(0), D(1), D(2));
                case 4: return FromRgba(D(1), D(2), D(3), D(0));
                case 6: return FromRgb(H(0, 2), H(2, 2), H(4, 2));
                case 8: return FromRgba(H(2, 2), H(4, 2), H(6, 2), H(0, 2));
                default: return Default;
            }
        }

        public string ToHex() => _isDefault ? "Default" : $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";
        public override string ToString() => ToHex();
        public override bool Equals(object obj) => obj is Color c && c._isDefault == _isDefault && c.R == R && c.G == G && c.B == B && c.A == A;
        public override int GetHashCode() => (R, G, B, A, _isDefault).GetHashCode();
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);

        /// <summary>
        /// Only these four named colors exist here, while the Xamarin.Forms Color has many more,
        /// such as Blue, Green and Gray. ColorTypeConverter finds names by reflecting on these
        /// fields, so a XAML value like "Blue" throws InvalidOperationException here but converts
        /// in Xamarin.Forms. The hue, saturation and luminosity members and helpers such as WithHue
        /// are also absent.
        /// </summary>
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
    }

    public class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim() ?? "";
            if (value.StartsWith("#")) return Color.FromHex(value);
            var f = typeof(Color).GetField(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null) return f.GetValue(null);
            if (value.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Color.Default;
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Color");
        }
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = TypeConversion.Numbers(value);
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
                default: throw new InvalidOperationException($"Cannot convert \"{value}\" into Thickness");
            }
        }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var f = typeof(LayoutOptions).GetField(value.Trim().Replace("LayoutOptions.", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f == null) throw new InvalidOperationException($"Cannot convert \"{value}\" into LayoutOptions");
            return f.GetValue(null);
        }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value.Trim();
            if (value.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (value == "*") return GridLength.Star;
            if (value.EndsWith("*")) return new GridLength(double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
        }
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override string ToString() => $"{X},{Y},{Width},{Height}";
    }

    public class RectangleTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = value.Split(',').Select(x => x.Trim().Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? AbsoluteLayout.AutoSize
                : double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            if (n.Length != 4) throw new InvalidOperationException($"Cannot convert \"{value}\" into Rectangle");
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    /// <summary>
    /// NamedSize is internal here and has five names. The Xamarin.Forms NamedSize is public and
    /// also has Body, Header, Title, Subtitle and Caption. A FontSize string such as "Title" throws
    /// FormatException in FromString here, and FontTypeConverter silently skips it.
    /// </summary>
    internal enum NamedSize { Default, Micro, Small, Medium, Large }

    public class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => TypeConversion.FromString(value, typeof(double), null);
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    [TypeConverter(typeof(FontTypeConverter))]
    public struct Font
    {
        public double FontSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public string FontFamily { get; private set; }
        public static Font Default => default(Font);
        public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None) => new Font { FontSize = size, FontAttributes = attributes };
        public Font WithAttributes(FontAttributes attributes) => new Font { FontSize = FontSize, FontAttributes = attributes, FontFamily = FontFamily };
    }

    public class FontTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            double size = Device.NamedFontSize(NamedSize.Default);
            var attrs = FontAttributes.None;
            foreach (var part in value.Split(',').Select(p => p.Trim()))
            {
                if (double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) size = d;
                else if (Enum.TryParse<NamedSize>(part, true, out var ns)) size = Device.NamedFontSize(ns);
                else if (Enum.TryParse<FontAttributes>(part, true, out var fa)) attrs |= fa;
            }
            return Font.SystemFontOfSize(size, attrs);
        }
    }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        readonly string _name;
        Keyboard(string name) { _name = name; }
        /// <summary>
        /// Only these four keyboards exist. Xamarin.Forms also has Chat, Email, Plain and Url, plus
        /// Keyboard.Create for flag-based keyboards. A XAML value such as "Email" therefore throws
        /// InvalidOperationException in KeyboardTypeConverter here.
        /// </summary>
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public override string ToString() => _name;
    }

    public class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = typeof(Keyboard).GetProperty(value.Trim().Replace("Keyboard.", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null) throw new InvalidOperationException($"Cannot convert \"{value}\" into Keyboard");
            return p.GetValue(null);
        }
    }

    /// <summary>
    /// ImageSource here offers only FromFile and FromUri, with a string conversion that picks
    /// between them. Xamarin.Forms also has FromResource and FromStream, with StreamImageSource,
    /// and none of these exist in this stub.
    /// </summary>
    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static implicit operator ImageSource(string source)
            => Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    [TypeConverter(typeof(FileImageSourceConverter))]
    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => "File: " + File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override string ToString() => "Uri: " + Uri;
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value == null ? null : (ImageSource)value.Trim();
    }

    public sealed class FileImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value == null ? null : new FileImageSource { File = value.Trim() };
    }

    public enum Aspect { AspectFit, AspectFill, Fill }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = -1 }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum TextAlignment { Start, Center, End }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewSelectionMode { None, Single }
    [Flags] public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum ConstraintType { RelativeToParent, RelativeToView, Constant }
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }
}
