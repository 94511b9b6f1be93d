// Stand-in for Xamarin.Forms: TypeConverter / TypeConverterAttribute and the value conversion used by bindings, setters and the XAML loader.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public abstract class TypeConverter
    {
        public virtual object ConvertFromInvariantString(string value) => throw new NotSupportedException();
        public virtual string ConvertToInvariantString(object value) => value?.ToString();
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) { ConverterType = type; }
        internal Type ConverterType { get; }
    }

    public static class TypeConversion
    {
        public static TypeConverter GetConverter(MemberInfo m)
        {
            var a = m?.GetCustomAttribute<TypeConverterAttribute>(true);
            if (a?.ConverterType == null) return null;
            return Activator.CreateInstance(a.ConverterType) as TypeConverter;
        }

        public static object Convert(object value, Type target)
        {
            if (TryConvert(value, target, out var r)) return r;
            throw new InvalidCastException($"Cannot convert \"{value}\" ({value?.GetType().Name}) to {target}");
        }

        public static bool TryConvert(object value, Type target, out object result)
        {
            result = value;
            if (target == null || target == typeof(object)) return true;
            if (value == null)
            {
                result = target.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(target) : null;
                return true;
            }
            if (target.IsInstanceOfType(value)) return true;
            var under = Nullable.GetUnderlyingType(target);
            if (under != null) return TryConvert(value, under, out result);
            try
            {
                if (target == typeof(string))
                {
                    result = value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
                    return true;
                }
                if (TryOperator(value, target, out result)) return true;
                if (value is string s)
                {
                    var tc = GetConverter(target);
                    if (tc != null) { result = tc.ConvertFromInvariantString(s); return true; }
                    if (target.IsEnum)
                    {
                        if (Enum.TryParse(target, s.Trim(), true, out result)) return true;
                        var parts = s.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries);
                        long acc = 0;
                        foreach (var p in parts)
                        {
                            if (!Enum.TryParse(target, p.Trim(), true, out var pv)) { result = null; return false; }
                            acc |= System.Convert.ToInt64(pv);
                        }
                        result = Enum.ToObject(target, acc); return true;
                    }
                    if (target == typeof(bool)) { if (bool.TryParse(s.Trim(), out var b)) { result = b; return true; } result = null; return false; }
                    if (target == typeof(double) || target == typeof(float) || target == typeof(decimal))
                    {
                        if (!double.TryParse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var d)) { result = null; return false; }
                        result = System.Convert.ChangeType(d, target, CultureInfo.InvariantCulture); return true;
                    }
                    if (target == typeof(TimeSpan)) { result = TimeSpan.Parse(s, CultureInfo.InvariantCulture); return true; }
                    if (target == typeof(DateTime)) { result = DateTime.Parse(s, CultureInfo.InvariantCulture); return true; }
                    if (target == typeof(Uri)) { result = new Uri(s, UriKind.RelativeOrAbsolute); return true; }
                    if (target == typeof(Type)) { result = Type.GetType(s); return result != null; }
                }
                if (target.IsEnum && value is IConvertible) { result = Enum.ToObject(target, value); return true; }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    result = System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture); return true;
                }
                var tc2 = GetConverter(target);
                if (tc2 != null && value is IFormattable ff) { result = tc2.ConvertFromInvariantString(ff.ToString(null, CultureInfo.InvariantCulture)); return true; }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is InvalidOperationException) { }
            result = null;
            return false;
        }

        static bool TryOperator(object value, Type target, out object result)
        {
            var st = value.GetType();
            foreach (var t in new[] { target, st })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if ((m.Name != "op_Implicit" && m.Name != "op_Explicit") || m.ReturnType != target) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(st)) { result = m.Invoke(null, new[] { value }); return true; }
                }
            result = null;
            return false;
        }
    }
}
