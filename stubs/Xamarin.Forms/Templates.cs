// Stand-in for Xamarin.Forms: DataTemplate, DataTemplateSelector and ControlTemplate.
using System;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ElementTemplate : IDataTemplate
    {
        Func<object> _loadTemplate;
        internal ElementTemplate() { }
        /// <summary>
        /// A null type is accepted here and fails only when CreateContent runs, whereas
        /// Xamarin.Forms throws ArgumentNullException in this constructor.
        /// </summary>
        internal ElementTemplate(Type type) { _loadTemplate = () => Activator.CreateInstance(type); }
        internal ElementTemplate(Func<object> loadTemplate) { _loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }

        Func<object> IDataTemplate.LoadTemplate { get => _loadTemplate; set => _loadTemplate = value; }

        public object CreateContent()
        {
            if (_loadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            return _loadTemplate();
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            if (t is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return t;
        }
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class ControlTemplate : ElementTemplate
    {
        public ControlTemplate() { }
    }
}

namespace Xamarin.Forms.Internals
{
    [Obsolete]
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }
}
