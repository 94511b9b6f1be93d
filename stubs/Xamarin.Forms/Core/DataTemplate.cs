// Stand-in for Xamarin.Forms: ElementTemplate, DataTemplate (factory of the created content), DataTemplateSelector.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        Func<object> loadTemplate;
        internal ElementTemplate() { }
        internal ElementTemplate(Type type) : this(() => Activator.CreateInstance(type)) { if (type == null) throw new ArgumentNullException(nameof(type)); }
        internal ElementTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }

        public object CreateContent()
        {
            if (loadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            if (this is DataTemplateSelector) throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
            return loadTemplate();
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
        readonly Dictionary<Type, DataTemplate> cache = new Dictionary<Type, DataTemplate>();
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);

        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            if (t is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return t;
        }
    }

    public static class DataTemplateExtensions
    {
        public static DataTemplate SelectDataTemplate(this DataTemplate self, object item, BindableObject container) =>
            self is DataTemplateSelector sel ? sel.SelectTemplate(item, container) : self;
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
