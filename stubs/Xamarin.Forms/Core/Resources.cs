// Stand-in for Xamarin.Forms: ResourceDictionary (merged, implicit styles, change notification to DynamicResource users), Style, Setter, triggers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public sealed class DynamicResource
    {
        public DynamicResource(string key) { Key = key; }
        public string Key { get; }
    }
}

namespace Xamarin.Forms
{
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> inner = new Dictionary<string, object>();
        ObservableCollection<ResourceDictionary> merged;
        internal event Action<ICollection<string>> ValuesChanged;

        public ICollection<ResourceDictionary> MergedDictionaries
        {
            get
            {
                if (merged == null)
                {
                    merged = new ObservableCollection<ResourceDictionary>();
                    merged.CollectionChanged += (s, e) =>
                    {
                        if (e.NewItems != null) foreach (ResourceDictionary d in e.NewItems) d.ValuesChanged += Changed;
                        if (e.OldItems != null) foreach (ResourceDictionary d in e.OldItems) d.ValuesChanged -= Changed;
                        var keys = new List<string>();
                        foreach (var list in new[] { e.NewItems, e.OldItems }) if (list != null) foreach (ResourceDictionary d in list) keys.AddRange(d.AllKeys());
                        Changed(keys);
                    };
                }
                return merged;
            }
        }

        void Changed(ICollection<string> keys)
        {
            ValuesChanged?.Invoke(keys);
            Element.NotifyResourcesChanged(keys);
        }

        IEnumerable<string> AllKeys() => inner.Keys.Concat(merged == null ? Enumerable.Empty<string>() : merged.SelectMany(m => m.AllKeys())).ToList();

        public object this[string index]
        {
            get
            {
                if (TryGetValue(index, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            }
            set { inner[index] = value; Changed(new[] { index }); }
        }

        public void Add(string key, object value)
        {
            if (inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            inner.Add(key, value);
            Changed(new[] { key });
        }

        public void Add(Style style)
        {
            if (style.TargetType == null) throw new ArgumentException("Implicit style needs a TargetType");
            var key = style.TargetType.FullName;
            inner[key] = style;
            Changed(new[] { key });
        }

        public bool TryGetValue(string key, out object value)
        {
            if (key != null && inner.TryGetValue(key, out value)) return true;
            if (merged != null && key != null)
                for (int i = merged.Count - 1; i >= 0; i--)
                    if (merged[i].TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }

        internal void ApplyStyle(BindableObject target)
        {
            if (Property == null) return;
            if (Value is DynamicResource dr) { if (target is Element e) e.SetStyleDynamicResource(Property, dr.Key); return; }
            if (Value is BindingBase) return;
            target.SetLayer(Property, BindableObject.Layer.Style, Value, null);
        }

        internal void ApplyTrigger(BindableObject target, object owner)
        {
            if (Property == null) return;
            var v = Value;
            if (v is DynamicResource dr) { if (!(target is Element e) || !e.TryFindResource(dr.Key, out v)) return; }
            if (v is BindingBase) return;
            target.SetLayer(Property, BindableObject.Layer.Trigger, v, owner);
        }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style() { }
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public Style BasedOn { get; set; }
        public bool ApplyToDerivedTypes { get; set; }

        internal void Apply(BindableObject target)
        {
            BasedOn?.Apply(target);
            foreach (var s in Setters) s.ApplyStyle(target);
            foreach (var t in Triggers) t.Attach(target);
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var t in Triggers) t.Detach(target);
            foreach (var s in Setters)
            {
                if (s.Property == null) continue;
                var slot = target.GetSlot(s.Property, false);
                if (slot != null) slot.StyleDynamicKey = null;
                target.ClearLayer(s.Property, BindableObject.Layer.Style, null);
            }
            BasedOn?.Unapply(target);
        }
    }

    public abstract class TriggerBase
    {
        protected TriggerBase(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        readonly List<BindableObject> active = new List<BindableObject>();

        internal abstract void Attach(BindableObject target);
        internal abstract void Detach(BindableObject target);

        internal void SetActive(BindableObject target, bool on)
        {
            bool was = active.Contains(target);
            if (on == was) return;
            if (on) { active.Add(target); foreach (var s in Setters) s.ApplyTrigger(target, this); }
            else { active.Remove(target); foreach (var s in Setters) if (s.Property != null) target.ClearLayer(s.Property, BindableObject.Layer.Trigger, this); }
        }

        internal static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            if (actual == null || expected == null) return false;
            if (expected is string es && !(actual is string))
                return TypeConversion.TryConvert(es, actual.GetType(), out var cv) && Equals(actual, cv);
            if (actual is string && !(expected is string)) return Equals(actual, TypeConversion.Convert(expected, typeof(string)));
            return TypeConversion.TryConvert(expected, actual.GetType(), out var c2) && Equals(actual, c2);
        }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class DataTrigger : TriggerBase
    {
        static int counter;
        readonly BindableProperty probe;
        public DataTrigger() : this(null) { }
        public DataTrigger(Type targetType) : base(targetType)
        {
            probe = BindableProperty.CreateAttached("DataTriggerProbe" + System.Threading.Interlocked.Increment(ref counter), typeof(object), typeof(DataTrigger), null,
                propertyChanged: (b, o, n) => Evaluate(b));
        }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        void Evaluate(BindableObject b) => SetActive(b, Matches(b.GetValue(probe), Value));

        internal override void Attach(BindableObject target)
        {
            if (Binding != null) target.SetBinding(probe, Binding.Clone());
            Evaluate(target);
        }

        internal override void Detach(BindableObject target)
        {
            target.RemoveBinding(probe);
            SetActive(target, false);
        }
    }
}
