// Stand-in for Xamarin.Forms: BindingBase, Binding, MultiBinding, RelativeBindingSource, value converters and the binding engine (paths, modes, INPC tracking).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            Mode = mode; AncestorType = ancestorType; AncestorLevel = ancestorLevel < 1 ? 1 : ancestorLevel;
        }
        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        internal abstract BindingExpressionBase CreateExpression(BindableObject target, BindableProperty property);
        internal abstract BindingBase Clone();
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        internal override BindingExpressionBase CreateExpression(BindableObject target, BindableProperty property) => new BindingExpression(this, target, property, null);
        internal override BindingBase Clone() => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source) { FallbackValue = FallbackValue, TargetNullValue = TargetNullValue, UpdateSourceEventName = UpdateSourceEventName };
    }

    [ContentProperty(nameof(Bindings))]
    public sealed class MultiBinding : BindingBase
    {
        public IList<BindingBase> Bindings { get; set; } = new List<BindingBase>();
        public IMultiValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        internal override BindingExpressionBase CreateExpression(BindableObject target, BindableProperty property) => new MultiBindingExpression(this, target, property);
        internal override BindingBase Clone()
        {
            var m = new MultiBinding { Mode = Mode, StringFormat = StringFormat, FallbackValue = FallbackValue, TargetNullValue = TargetNullValue, Converter = Converter, ConverterParameter = ConverterParameter };
            foreach (var b in Bindings) m.Bindings.Add(b.Clone());
            return m;
        }
    }

    internal abstract class BindingExpressionBase
    {
        protected BindingExpressionBase(BindingBase b, BindableObject target, BindableProperty property) { BindingBase = b; Target = target; Property = property; }
        public BindingBase BindingBase { get; }
        public BindableObject Target { get; }
        public BindableProperty Property { get; }
        public BindingMode EffectiveMode => BindingBase.Mode != BindingMode.Default ? BindingBase.Mode : (Property?.DefaultBindingMode ?? BindingMode.OneWay);
        public bool IsTwoWayish => EffectiveMode == BindingMode.TwoWay || EffectiveMode == BindingMode.OneWayToSource;
        public abstract void Attach();
        public abstract void Detach();
        public abstract void Apply();
        public virtual void ContextChanged() => Apply();
        public virtual void TargetChanged() { }
        public virtual bool UsesRelativeSource => false;

        internal static void Dispatch(Action a)
        {
            if (StandIn.UiThread.IsCurrent) a(); else StandIn.UiThread.Post(a);
        }

        protected void SetTarget(object value)
        {
            if (value == BindableProperty.UnsetValue) value = Property.DefaultValue;
            if (value != null && !Property.ReturnType.IsInstanceOfType(value))
            {
                if (!TypeConversion.TryConvert(value, Property.ReturnType, out var cv)) return;
                value = cv;
            }
            Target.SetValueFromBinding(Property, value);
        }
    }

    internal sealed class BindingExpression : BindingExpressionBase
    {
        sealed class Step { public string Name; public string Index; }

        readonly Binding binding;
        readonly Action<BindingExpression> onChanged;
        readonly List<Step> steps = new List<Step>();
        readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> subs = new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        bool attached, pushing, appliedOnce;
        object lastOwner; Step lastStep; object lastRoot;
        public object CurrentValue; public bool CurrentOk;

        public BindingExpression(Binding b, BindableObject target, BindableProperty property, Action<BindingExpression> onChanged) : base(b, target, property)
        {
            binding = b; this.onChanged = onChanged;
            Parse(b.Path);
        }

        public override bool UsesRelativeSource => binding.Source is RelativeBindingSource;
        public override void ContextChanged() { if (binding.Source == null || binding.Source is RelativeBindingSource) Apply(); }

        void Parse(string path)
        {
            path = path?.Trim();
            if (string.IsNullOrEmpty(path) || path == ".") return;
            foreach (var raw in path.Split('.'))
            {
                var part = raw.Trim();
                if (part.Length == 0) continue;
                int lb = part.IndexOf('[');
                if (lb < 0) { steps.Add(new Step { Name = part }); continue; }
                if (lb > 0) steps.Add(new Step { Name = part.Substring(0, lb) });
                while (lb >= 0)
                {
                    int rb = part.IndexOf(']', lb);
                    steps.Add(new Step { Index = part.Substring(lb + 1, rb - lb - 1).Trim() });
                    lb = part.IndexOf('[', rb);
                }
            }
        }

        public override void Attach() { attached = true; if (UsesRelativeSource) Interlocked(); Apply(); }
        static void Interlocked() { System.Threading.Interlocked.Increment(ref Element.RelativeBindingCount); }
        public override void Detach() { attached = false; Unsubscribe(); lastOwner = null; }

        void Unsubscribe()
        {
            foreach (var kv in subs) kv.Key.PropertyChanged -= kv.Value;
            subs.Clear();
        }

        object ResolveRoot(out bool ok)
        {
            ok = true;
            if (binding.Source is RelativeBindingSource r)
            {
                switch (r.Mode)
                {
                    case RelativeBindingSourceMode.Self: return Target;
                    case RelativeBindingSourceMode.FindAncestor:
                    case RelativeBindingSourceMode.FindAncestorBindingContext:
                        int level = r.AncestorLevel;
                        for (var e = (Target as Element)?.Parent; e != null; e = e.Parent)
                        {
                            object cand = r.Mode == RelativeBindingSourceMode.FindAncestor ? e : e.BindingContext;
                            if (cand != null && (r.AncestorType == null || r.AncestorType.IsInstanceOfType(cand)) && --level == 0) return cand;
                        }
                        ok = false; return null;
                    default: ok = false; return null;
                }
            }
            if (binding.Source != null) return binding.Source;
            if (Property == BindableObject.BindingContextProperty) return Target.InheritedParentContext();
            return Target.BindingContext;
        }

        public override void Apply()
        {
            if (!attached) return;
            var root = ResolveRoot(out bool ok);
            var mode = EffectiveMode;
            if (mode == BindingMode.OneTime && appliedOnce && ReferenceEquals(root, lastRoot)) return;
            lastRoot = root;
            Unsubscribe();
            lastOwner = null; lastStep = null;
            object cur = root;
            bool subscribe = mode != BindingMode.OneTime;
            if (!ok || (root == null && steps.Count > 0)) ok = false;
            else
            {
                for (int i = 0; i < steps.Count; i++)
                {
                    if (cur == null) { ok = false; break; }
                    var st = steps[i];
                    if (subscribe && cur is INotifyPropertyChanged inpc)
                    {
                        var name = st.Name;
                        PropertyChangedEventHandler h = (s, e) => SourceChanged(e.PropertyName, name);
                        inpc.PropertyChanged += h;
                        subs.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(inpc, h));
                    }
                    if (i == steps.Count - 1) { lastOwner = cur; lastStep = st; }
                    if (!TryGetStep(cur, st, out cur)) { ok = false; break; }
                }
            }
            CurrentOk = ok; CurrentValue = ok ? cur : null;
            appliedOnce = true;
            if (onChanged != null) { onChanged(this); return; }
            if (mode == BindingMode.OneWayToSource) { if (ok) Push(); return; }
            object value;
            if (!ok) value = binding.FallbackValue ?? Property.DefaultValue;
            else value = ConvertForTarget(cur, Property.ReturnType);
            SetTarget(value);
        }

        internal object ConvertForTarget(object v, Type targetType)
        {
            if (v == null && binding.TargetNullValue != null) return binding.TargetNullValue;
            if (binding.Converter != null) v = binding.Converter.Convert(v, targetType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (binding.StringFormat != null && v != BindableProperty.UnsetValue) v = string.Format(binding.StringFormat, v);
            return v;
        }

        void SourceChanged(string changed, string stepName)
        {
            if (pushing || !attached) return;
            if (!string.IsNullOrEmpty(changed) && changed != stepName && !(stepName == null && (changed == "Item[]" || changed.StartsWith("Item[")))) return;
            Dispatch(Apply);
        }

        public override void TargetChanged()
        {
            if (!attached || !IsTwoWayish || onChanged != null) return;
            Push();
        }

        void Push()
        {
            if (lastOwner == null || lastStep == null) return;
            object v = Target.GetValue(Property);
            var t = StepType(lastOwner, lastStep);
            if (t == null) return;
            if (binding.Converter != null) v = binding.Converter.ConvertBack(v, t, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (v == BindableProperty.UnsetValue) return;
            if (!TypeConversion.TryConvert(v, t, out var cv)) return;
            pushing = true;
            try { TrySetStep(lastOwner, lastStep, cv); }
            finally { pushing = false; }
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static BindableProperty FindBP(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.GetValue(null) is BindableProperty bp) return bp;
            }
            return null;
        }

        static PropertyInfo FindIndexer(Type t, out Type keyType)
        {
            keyType = null; PropertyInfo any = null;
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = p.GetIndexParameters();
                if (ps.Length != 1) continue;
                if (ps[0].ParameterType == typeof(int) || ps[0].ParameterType == typeof(string)) { keyType = ps[0].ParameterType; return p; }
                any = any ?? p;
            }
            if (any != null) keyType = any.GetIndexParameters()[0].ParameterType;
            return any;
        }

        static bool TryGetStep(object o, Step st, out object value)
        {
            value = null;
            try
            {
                if (st.Name != null)
                {
                    var p = FindProperty(o.GetType(), st.Name);
                    if (p != null && p.CanRead) { value = p.GetValue(o); return true; }
                    if (o is BindableObject bo && FindBP(o.GetType(), st.Name) is BindableProperty bp) { value = bo.GetValue(bp); return true; }
                    return false;
                }
                if (o is IList list && int.TryParse(st.Index, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) && !(o is Array a && a.Rank != 1))
                {
                    if (i < 0 || i >= list.Count) return false;
                    value = list[i]; return true;
                }
                var ip = FindIndexer(o.GetType(), out var kt);
                if (ip == null || !TypeConversion.TryConvert(st.Index, kt, out var key)) return false;
                value = ip.GetValue(o, new[] { key }); return true;
            }
            catch (TargetInvocationException) { return false; }
            catch (ArgumentException) { return false; }
            catch (KeyNotFoundException) { return false; }
        }

        static Type StepType(object o, Step st)
        {
            if (st.Name != null)
            {
                var p = FindProperty(o.GetType(), st.Name);
                if (p != null) return p.CanWrite ? p.PropertyType : null;
                return FindBP(o.GetType(), st.Name)?.ReturnType;
            }
            if (o is IList) return typeof(object);
            return FindIndexer(o.GetType(), out _)?.PropertyType;
        }

        static void TrySetStep(object o, Step st, object v)
        {
            if (st.Name != null)
            {
                var p = FindProperty(o.GetType(), st.Name);
                if (p != null && p.CanWrite) { p.SetValue(o, v); return; }
                if (o is BindableObject bo && FindBP(o.GetType(), st.Name) is BindableProperty bp && !bp.IsReadOnly) bo.SetValue(bp, v);
                return;
            }
            if (o is IList list && int.TryParse(st.Index, out int i)) { list[i] = v; return; }
            var ip = FindIndexer(o.GetType(), out var kt);
            if (ip != null && ip.CanWrite && TypeConversion.TryConvert(st.Index, kt, out var key)) ip.SetValue(o, v, new[] { key });
        }
    }

    internal sealed class MultiBindingExpression : BindingExpressionBase
    {
        readonly MultiBinding mb;
        readonly List<BindingExpressionBase> children = new List<BindingExpressionBase>();
        bool attached, attaching;

        public MultiBindingExpression(MultiBinding mb, BindableObject target, BindableProperty property) : base(mb, target, property) { this.mb = mb; }

        public override void Attach()
        {
            attached = true; attaching = true;
            children.Clear();
            foreach (var b in mb.Bindings)
                if (b is Binding bb) children.Add(new BindingExpression(bb, Target, Property, _ => Recompute()));
            foreach (var c in children) c.Attach();
            attaching = false;
            Recompute();
        }

        public override void Detach() { attached = false; foreach (var c in children) c.Detach(); }
        public override void Apply() { if (!attached) return; attaching = true; foreach (var c in children) c.Apply(); attaching = false; Recompute(); }
        public override void ContextChanged() => Apply();

        void Recompute()
        {
            if (!attached || attaching) return;
            var values = new object[children.Count];
            for (int i = 0; i < children.Count; i++)
            {
                var c = (BindingExpression)children[i];
                var b = (Binding)c.BindingBase;
                values[i] = c.CurrentOk ? c.ConvertForTarget(c.CurrentValue, typeof(object)) : (b.FallbackValue ?? BindableProperty.UnsetValue);
            }
            object v;
            if (mb.Converter != null) v = mb.Converter.Convert(values, Property.ReturnType, mb.ConverterParameter, CultureInfo.CurrentUICulture);
            else if (mb.StringFormat != null)
            {
                for (int i = 0; i < values.Length; i++) if (values[i] == BindableProperty.UnsetValue) values[i] = null;
                v = string.Format(mb.StringFormat, values);
            }
            else v = values.Length > 0 ? values[0] : null;
            if (v == null && mb.TargetNullValue != null) v = mb.TargetNullValue;
            if (v == BindableProperty.UnsetValue) v = mb.FallbackValue ?? Property.DefaultValue;
            SetTarget(v);
        }
    }
}
