// Stand-in for Xamarin.Forms: Element (logical tree, BindingContext inheritance, resources lookup, dynamic resources, effects, name scopes).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IEffectControlProvider { void RegisterEffect(Effect effect); }

    public class Element : BindableObject
    {
        internal static int RelativeBindingCount;
        static readonly List<WeakReference<Element>> dynamicUsers = new List<WeakReference<Element>>();

        Element parent;
        readonly List<Element> children = new List<Element>();
        ObservableCollection<Effect> effects;
        IEffectControlProvider effectControlProvider;
        bool inDynamicRegistry;
        string styleId;

        public string StyleId { get => styleId; set { if (styleId == value) return; styleId = value; OnPropertyChanged(); } }

        public event EventHandler ParentChanged;

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                OnPropertyChanging(nameof(Parent));
                parent?.children.Remove(this);
                parent = value;
                if (value != null && !value.children.Contains(this)) value.children.Add(this);
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
                ParentChanged?.Invoke(this, EventArgs.Empty);
                TreeChanged(this);
            }
        }

        public IEnumerable<Element> LogicalChildren => LogicalChildrenInternal;
        internal virtual IReadOnlyList<Element> LogicalChildrenInternal => children.ToArray();
        internal IEnumerable<Element> TreeChildren => children.ToArray();

        protected virtual void OnParentSet() { }

        internal override void PropagateBindingContext()
        {
            var bc = BindingContext;
            foreach (var c in children.ToArray()) SetInheritedBindingContext(c, bc);
        }

        // Name scopes
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.parent)
            {
                var ns = NameScope.GetNameScope(e);
                if (ns != null) return ns.FindByName(name);
            }
            return null;
        }

        // Effects
        public IList<Effect> Effects
        {
            get
            {
                if (effects == null)
                {
                    effects = new ObservableCollection<Effect>();
                    effects.CollectionChanged += EffectsChanged;
                }
                return effects;
            }
        }

        internal bool HasEffects => effects != null && effects.Count > 0;

        void EffectsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var ef in attachedEffects.ToArray()) { ef.SendDetached(); ef.Element = null; }
                attachedEffects.Clear();
                return;
            }
            if (e.OldItems != null)
                foreach (Effect ef in e.OldItems) { ef.SendDetached(); ef.Element = null; attachedEffects.Remove(ef); }
            if (e.NewItems != null)
                foreach (Effect ef in e.NewItems)
                {
                    if (ef.Element != null && ef.Element != this) throw new InvalidOperationException("Cannot add an effect to multiple Elements");
                    ef.Element = this; attachedEffects.Add(ef);
                    effectControlProvider?.RegisterEffect(ef);
                }
        }

        readonly List<Effect> attachedEffects = new List<Effect>();

        public IEffectControlProvider EffectControlProvider
        {
            get => effectControlProvider;
            set
            {
                if (effectControlProvider == value) return;
                if (effectControlProvider != null && effects != null) foreach (var ef in effects) ef.SendDetached();
                effectControlProvider = value;
                if (value != null && effects != null) foreach (var ef in effects) value.RegisterEffect(ef);
            }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (effects != null && effects.Count > 0)
            {
                var args = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                foreach (var ef in effects.ToArray()) ef.SendOnElementPropertyChanged(args);
            }
        }

        // Resources
        internal virtual ResourceDictionary ResourcesIfAny => null;

        public bool TryFindResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.parent)
            {
                var rd = e.ResourcesIfAny;
                if (rd != null && rd.TryGetValue(key, out value)) return true;
                if (e is Application) { value = null; return false; }
            }
            var app = Application.Current;
            if (app?.ResourcesIfAny != null && app.ResourcesIfAny.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            var s = GetSlot(property, true);
            if (s.Binding != null) { var b = s.Binding; s.Binding = null; b.Detach(); }
            s.DynamicKey = key;
            RegisterDynamic();
            if (TryFindResource(key, out var v)) SetLayer(property, Layer.Local, v, null, true);
        }

        internal void SetStyleDynamicResource(BindableProperty property, string key)
        {
            var s = GetSlot(property, true);
            s.StyleDynamicKey = key;
            RegisterDynamic();
            if (TryFindResource(key, out var v)) SetLayer(property, Layer.Style, v, null);
        }

        void RegisterDynamic()
        {
            if (inDynamicRegistry) return;
            inDynamicRegistry = true;
            lock (dynamicUsers) dynamicUsers.Add(new WeakReference<Element>(this));
        }

        internal virtual void OnResourcesChanged(ICollection<string> keys)
        {
            foreach (var kv in Slots)
            {
                var s = kv.Value;
                if (s.DynamicKey != null && (keys == null || keys.Contains(s.DynamicKey)) && TryFindResource(s.DynamicKey, out var v))
                    SetLayer(kv.Key, Layer.Local, v, null, true);
                if (s.StyleDynamicKey != null && s.HasStyle && (keys == null || keys.Contains(s.StyleDynamicKey)) && TryFindResource(s.StyleDynamicKey, out var sv))
                    SetLayer(kv.Key, Layer.Style, sv, null);
            }
        }

        internal static void NotifyResourcesChanged(ICollection<string> keys)
        {
            List<Element> live = new List<Element>();
            lock (dynamicUsers)
            {
                dynamicUsers.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in dynamicUsers) if (w.TryGetTarget(out var e)) live.Add(e);
            }
            foreach (var e in live) e.OnResourcesChanged(keys);
            VisualElement.RefreshImplicitStyles();
        }

        static void TreeChanged(Element root)
        {
            var stack = new Stack<Element>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e.inDynamicRegistry) e.OnResourcesChanged(null);
                e.OnTreeChanged();
                if (RelativeBindingCount > 0)
                    foreach (var kv in e.Slots) if (kv.Value.Binding != null && kv.Value.Binding.UsesRelativeSource) kv.Value.Binding.Apply();
                foreach (var c in e.children.ToArray()) stack.Push(c);
            }
        }

        internal virtual void OnTreeChanged() { }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => name != null && names.TryGetValue(name, out var o) ? o : null;
        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }
        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null) bindable.SetValue(NameScopeProperty, value);
        }
    }
}

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            var o = element.FindByName(name);
            return o is T t ? t : default(T);
        }
    }
}
