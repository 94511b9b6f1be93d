// Stand-in for Xamarin.Forms: BindableObject, BindableProperty (+key, delegates), BindingMode; layered values (trigger > local > style > inherited > default).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty p) { BindableProperty = p; }
        public BindableProperty BindableProperty { get; }
    }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal bool IsAttached;
        internal ValidateValueDelegate Validate;
        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultCreator;

        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode, ValidateValueDelegate validate,
            BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing, CoerceValueDelegate coerce, CreateDefaultValueDelegate creator, bool readOnly, bool attached)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (returnType == null) throw new ArgumentNullException(nameof(returnType));
            PropertyName = name; ReturnType = returnType; DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null) defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue) && TypeConversion.TryConvert(defaultValue, returnType, out var cv)) defaultValue = cv;
            DefaultValue = defaultValue;
            DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
            Validate = validate; Changed = changed; Changing = changing; Coerce = coerce; DefaultCreator = creator; IsReadOnly = readOnly; IsAttached = attached;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWayToSource,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));

        public override string ToString() => (DeclaringType?.Name ?? "?") + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        internal sealed class Slot
        {
            public object Local; public bool HasLocal;
            public object Style; public bool HasStyle;
            public object Inherited; public bool HasInherited;
            public object Default; public bool HasDefault;
            public List<KeyValuePair<object, object>> Triggers;
            public BindingExpressionBase Binding;
            public string DynamicKey; public string StyleDynamicKey;
            public object Value; public bool Computed;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        int applyingBinding;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext { get => GetValue(BindingContextProperty); set => SetValue(BindingContextProperty, value); }

        internal Slot GetSlot(BindableProperty p, bool create)
        {
            if (slots.TryGetValue(p, out var s) || !create) return s;
            s = new Slot(); slots[p] = s; return s;
        }

        internal IEnumerable<KeyValuePair<BindableProperty, Slot>> Slots => new List<KeyValuePair<BindableProperty, Slot>>(slots);

        object DefaultOf(BindableProperty p, Slot s)
        {
            if (s != null && s.HasDefault) return s.Default;
            if (p.DefaultCreator != null)
            {
                var v = p.DefaultCreator(this);
                s = GetSlot(p, true); s.Default = v; s.HasDefault = true; return v;
            }
            return p.DefaultValue;
        }

        object Effective(BindableProperty p, Slot s)
        {
            if (s == null) return DefaultOf(p, null);
            if (s.Triggers != null && s.Triggers.Count > 0) return s.Triggers[s.Triggers.Count - 1].Value;
            if (s.HasLocal) return s.Local;
            if (s.HasStyle) return s.Style;
            if (s.HasInherited) return s.Inherited;
            return DefaultOf(p, s);
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            var s = GetSlot(property, false);
            if (s != null && s.Computed) return s.Value;
            return Effective(property, s);
        }

        public bool IsSet(BindableProperty property)
        {
            var s = GetSlot(property, false);
            return s != null && (s.HasLocal || s.HasStyle || (s.Triggers != null && s.Triggers.Count > 0));
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueFromCode(property, value);
        }

        public void SetValue(BindablePropertyKey propertyKey, object value)
        {
            if (propertyKey == null) throw new ArgumentNullException(nameof(propertyKey));
            SetValueFromCode(propertyKey.BindableProperty, value);
        }

        void SetValueFromCode(BindableProperty p, object value)
        {
            var s = GetSlot(p, true);
            if (applyingBinding == 0)
            {
                if (s.Binding != null && !(s.Binding.IsTwoWayish)) { var b = s.Binding; s.Binding = null; b.Detach(); }
                s.DynamicKey = null;
            }
            SetLayer(p, Layer.Local, value, null);
        }

        internal void SetValueCore(BindableProperty p, object value)
        {
            var s = GetSlot(p, true);
            SetLayer(p, Layer.Local, value, null);
        }

        internal enum Layer { Local, Style, Inherited, Trigger }

        internal void SetLayer(BindableProperty p, Layer layer, object value, object owner, bool fromBinding = false)
        {
            value = CheckValue(p, value);
            var s = GetSlot(p, true);
            var old = s.Computed ? s.Value : Effective(p, s);
            switch (layer)
            {
                case Layer.Local: s.Local = value; s.HasLocal = true; break;
                case Layer.Style: s.Style = value; s.HasStyle = true; break;
                case Layer.Inherited: s.Inherited = value; s.HasInherited = true; break;
                case Layer.Trigger:
                    s.Triggers = s.Triggers ?? new List<KeyValuePair<object, object>>();
                    s.Triggers.RemoveAll(kv => kv.Key == owner);
                    s.Triggers.Add(new KeyValuePair<object, object>(owner, value)); break;
            }
            Recompute(p, s, old, fromBinding);
        }

        internal void ClearLayer(BindableProperty p, Layer layer, object owner)
        {
            var s = GetSlot(p, false);
            if (s == null) return;
            var old = s.Computed ? s.Value : Effective(p, s);
            switch (layer)
            {
                case Layer.Local: s.Local = null; s.HasLocal = false; break;
                case Layer.Style: s.Style = null; s.HasStyle = false; break;
                case Layer.Inherited: s.Inherited = null; s.HasInherited = false; break;
                case Layer.Trigger: s.Triggers?.RemoveAll(kv => kv.Key == owner); break;
            }
            Recompute(p, s, old, false);
        }

        object CheckValue(BindableProperty p, object value)
        {
            if (value != null && !p.ReturnType.IsInstanceOfType(value))
            {
                if (TypeConversion.TryConvert(value, p.ReturnType, out var cv)) value = cv;
                else throw new ArgumentException($"Value of type {value.GetType()} is an invalid value for {p.PropertyName} ({p.ReturnType})");
            }
            else if (value == null && p.ReturnType.IsValueType && Nullable.GetUnderlyingType(p.ReturnType) == null)
                value = p.DefaultValue;
            if (p.Validate != null && !p.Validate(this, value)) throw new ArgumentException($"Value is an invalid value for {p.PropertyName}", nameof(value));
            return value;
        }

        void Recompute(BindableProperty p, Slot s, object old, bool fromBinding)
        {
            var nv = Effective(p, s);
            if (p.Coerce != null) nv = p.Coerce(this, nv);
            bool same = Equals(old, nv);
            if (!same) { p.Changing?.Invoke(this, old, nv); OnPropertyChanging(p.PropertyName); }
            s.Value = nv; s.Computed = true;
            if (same) return;
            OnPropertyChanged(p.PropertyName);
            p.Changed?.Invoke(this, old, nv);
            if (!fromBinding && applyingBinding == 0 && s.Binding != null) s.Binding.TargetChanged();
        }

        public void ClearValue(BindableProperty property)
        {
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            ClearValueCore(property);
        }

        void ClearValueCore(BindableProperty p)
        {
            var s = GetSlot(p, false);
            if (s == null) return;
            if (s.Binding != null) { var b = s.Binding; s.Binding = null; b.Detach(); }
            s.DynamicKey = null;
            ClearLayer(p, Layer.Local, null);
        }

        internal void SetValueFromBinding(BindableProperty p, object value)
        {
            applyingBinding++;
            try { SetLayer(p, Layer.Local, value, null, true); }
            finally { applyingBinding--; }
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var s = GetSlot(targetProperty, true);
            if (s.Binding != null) { var ob = s.Binding; s.Binding = null; ob.Detach(); }
            s.DynamicKey = null;
            var e = binding.CreateExpression(this, targetProperty);
            s.Binding = e;
            e.Attach();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s?.Binding == null) return;
            var b = s.Binding; s.Binding = null; b.Detach();
        }

        internal BindingBase GetBinding(BindableProperty p) => GetSlot(p, false)?.Binding?.BindingBase;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null) return;
            var s = bindable.GetSlot(BindingContextProperty, true);
            if (s.HasInherited && ReferenceEquals(s.Inherited, value) && s.Computed) return;
            bindable.SetLayer(BindingContextProperty, Layer.Inherited, value, null, true);
            s.Binding?.ContextChanged();
        }

        void BindingContextChangedCore()
        {
            foreach (var kv in Slots)
                if (kv.Key != BindingContextProperty) kv.Value.Binding?.ContextChanged();
            PropagateBindingContext();
            OnBindingContextChanged();
        }

        internal virtual void PropagateBindingContext() { }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        internal object InheritedParentContext()
        {
            var s = GetSlot(BindingContextProperty, false);
            return s != null && s.HasInherited ? s.Inherited : null;
        }
    }
}
