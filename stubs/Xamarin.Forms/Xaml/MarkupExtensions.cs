// Stand-in for Xamarin.Forms: the XAML markup extensions ({Binding}, {StaticResource}, {DynamicResource}, {x:Reference}, {x:Type}) and XAML attributes.
using System;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    internal interface IReferenceProvider
    {
        object FindByName(string name);
    }

    internal interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);
    }

    internal interface IResourceProvider
    {
        bool TryGetResource(string key, out object value);
    }

    /// <summary>
    /// Unlike Xamarin.Forms' XamlParseException, this stub's exception has no constructor that
    /// takes an IXmlLineInfo. Xamarin.Forms uses that to put the line and column in front of the
    /// message, so errors raised through this stub carry only their text.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
    }

    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public object FallbackValue { get; set; }

        /// <summary>
        /// The Binding built here gets no TargetNullValue or UpdateSourceEventName, since this stub
        /// declares neither. Xamarin.Forms' BindingExtension has both and copies them into the
        /// Binding it returns.
        /// </summary>
        public BindingBase ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source) { FallbackValue = FallbackValue };
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null) throw new XamlParseException("you must specify a key in {StaticResource}");
            if (serviceProvider?.GetService(typeof(IResourceProvider)) is IResourceProvider rp && rp.TryGetResource(Key, out var v)) return v;
            if (Application.Current?.Resources.TryGetValue(Key, out v) == true) return v;
            throw new XamlParseException($"StaticResource not found for key {Key}");
        }
    }

    // the value of {DynamicResource Key}: the property follows the resource
    internal sealed class DynamicResource
    {
        public DynamicResource(string key) { Key = key; }
        public string Key { get; }
    }

    [ContentProperty("Key")]
    public sealed class DynamicResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null) throw new XamlParseException("DynamicResource markup require a key");
            return new DynamicResource(Key);
        }
    }

    [ContentProperty("Name")]
    public class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var rp = serviceProvider?.GetService(typeof(IReferenceProvider)) as IReferenceProvider;
            return rp?.FindByName(Name) ?? throw new XamlParseException($"Can not find the object referenced by `{Name}`");
        }
    }

    [ContentProperty("TypeName")]
    public class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }
        public Type ProvideValue(IServiceProvider serviceProvider)
            => (serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver)?.Resolve(TypeName, serviceProvider)
               ?? throw new XamlParseException($"Can not resolve type {TypeName}");
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type) { ResourceId = resourceId; Path = path; Type = type; }
        public string ResourceId { get; set; }
        public string Path { get; set; }
        public Type Type { get; set; }
    }
}
