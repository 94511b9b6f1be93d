// Stand-in for Xamarin.Forms.Xaml's runtime XAML loader: LoadFromXaml builds the embedded .xaml of an x:Class onto its instance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var root = XamlResources.Find(callingType)
                ?? throw new XamlParseException($"No embedded .xaml with x:Class=\"{callingType.FullName}\" in assembly {callingType.Assembly.GetName().Name}", null);
            XamlLoader.LoadRoot(view, root);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.LoadRoot(view, XElement.Parse(xaml, LoadOptions.SetLineInfo));
            return view;
        }
    }

    static class XamlLoader
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly string[] FallbackContent = { "Content", "Children", "Items", "View", "Setters", "Bindings" };

        sealed class NotYet : Exception { public NotYet(string name) : base(name) { } }

        sealed class Scope
        {
            public INameScope Names = new NameScope();
            public Scope Parent;
            public bool Completed;
            public bool IsRoot;
            public List<Action> Fixups = new List<Action>();
        }

        sealed class Ctx
        {
            public object Root;
            public Scope Scope;
            public List<object> Ancestors = new List<object>();
        }

        sealed class DynRes { public string Key; }

        public static void LoadRoot(object view, XElement node)
        {
            var scope = new Scope { IsRoot = true };
            if (view is BindableObject bo)
            {
                NameScope.SetNameScope(bo, scope.Names);
                scope.Names = NameScope.GetNameScope(bo) ?? scope.Names;
            }
            var ctx = new Ctx { Root = view, Scope = scope };
            try
            {
                Fill(view, view.GetType(), node, ctx, null);
                Complete(scope);
            }
            catch (NotYet n) { throw new XamlParseException($"Cannot resolve x:Reference \"{n.Message}\"", node); }
        }

        static void Complete(Scope scope)
        {
            scope.Completed = true;
            var fixups = scope.Fixups.ToList();
            scope.Fixups.Clear();
            foreach (var f in fixups) f();
        }

        static Scope Pending(Ctx ctx)
        {
            for (var s = ctx.Scope; s != null; s = s.Parent) if (!s.Completed) return s;
            return null;
        }

        static Exception Error(string message, IXmlLineInfo li, Exception inner = null) => inner is XamlParseException ? inner : new XamlParseException(message, li, inner);

        static void Try(Ctx ctx, IXmlLineInfo li, string what, Action<Ctx> a)
        {
            try { a(ctx); }
            catch (NotYet n)
            {
                var pending = Pending(ctx) ?? throw new XamlParseException($"Cannot resolve x:Reference \"{n.Message}\" ({what})", li);
                var snap = new Ctx { Root = ctx.Root, Scope = ctx.Scope, Ancestors = new List<object>(ctx.Ancestors) };
                pending.Fixups.Add(() => Try(snap, li, what, a));
            }
            catch (XamlParseException) { throw; }
            catch (TargetInvocationException e) { throw Error($"{what}: {e.InnerException?.Message}", li, e.InnerException); }
            catch (Exception e) { throw new XamlParseException($"{what}: {e.Message}", li, e); }
        }

        // ---------- elements ----------

        static object CreateValue(XElement node, Ctx ctx)
        {
            var type = XamlTypes.Resolve(node.Name.NamespaceName, node.Name.LocalName, node);
            if (typeof(DataTemplate).IsAssignableFrom(type)) return MakeTemplate(node, type, ctx);
            var elements = node.Elements().Where(e => !IsDirective(e)).ToList();
            var text = string.Concat(node.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            var hasAttrs = node.Attributes().Any(a => !a.IsNamespaceDeclaration && !XamlNames.IsX(a.Name.Namespace));
            if (elements.Count == 0 && text.Length > 0 && !hasAttrs && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || TypeConversion.GetConverter(type) != null || type.IsValueType))
                return ConvertTo(text, type, null, node, ctx);
            if (type == typeof(string)) return text;

            object obj;
            var consumed = new HashSet<string>();
            var argsNode = node.Element(XamlNames.X + "Arguments") ?? node.Element(XamlNames.X2006 + "Arguments");
            var factory = (string)node.Attribute(XamlNames.X + "FactoryMethod");
            if (argsNode != null || factory != null)
            {
                var args = argsNode?.Elements().Select(e => CreateValue(e, ctx)).ToArray() ?? new object[0];
                obj = Invoke(type, factory, args, node);
            }
            else obj = Construct(type, node, ctx, consumed);
            Fill(obj, type, node, ctx, consumed);
            if (obj is IMarkupExtension me && !(obj is BindingBase)) return me.ProvideValue(new Services());
            return obj;
        }

        static object Invoke(Type type, string factory, object[] args, IXmlLineInfo li)
        {
            IEnumerable<MethodBase> cands = factory != null
                ? type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == factory && type.IsAssignableFrom(m.ReturnType))
                : (IEnumerable<MethodBase>)type.GetConstructors();
            foreach (var m in cands)
            {
                var ps = m.GetParameters();
                if (ps.Length != args.Length) continue;
                var conv = new object[args.Length];
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++) ok = TypeConversion.TryConvert(args[i], ps[i].ParameterType, out conv[i]);
                if (!ok) continue;
                return m is ConstructorInfo ci ? ci.Invoke(conv) : m.Invoke(null, conv);
            }
            throw new XamlParseException($"No {(factory ?? "constructor")} of {type.Name} takes {args.Length} argument(s) of these types", li);
        }

        static string ParamName(ParameterInfo p)
        {
            var a = p.GetCustomAttributes(true).FirstOrDefault(x => x.GetType().Name == "ParameterAttribute");
            return a?.GetType().GetProperty("Name")?.GetValue(a) as string ?? p.Name;
        }

        static object Construct(Type type, XElement node, Ctx ctx, HashSet<string> consumed)
        {
            var attrs = node.Attributes().Where(a => a.Name.Namespace == XNamespace.None && !a.Name.LocalName.Contains("."))
                .GroupBy(a => a.Name.LocalName, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            var hasDefault = type.GetConstructor(Type.EmptyTypes) != null || type.IsValueType;
            PropertyInfo Prop(string n) => type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase));
            bool Settable(string n) => Prop(n)?.GetSetMethod() != null;
            var best = type.GetConstructors()
                .Select(c => new { c, ps = c.GetParameters(), names = c.GetParameters().Select(ParamName).ToArray() })
                .Where(x => x.ps.Length > 0 && x.ps.Select((p, i) => attrs.ContainsKey(x.names[i]) || p.HasDefaultValue).All(b => b) && x.names.Any(attrs.ContainsKey))
                .Where(x => !hasDefault || x.names.Any(n => attrs.ContainsKey(n) && !Settable(n)))
                .OrderByDescending(x => x.names.Count(attrs.ContainsKey)).FirstOrDefault();
            if (best == null)
            {
                if (!hasDefault) throw new XamlParseException($"{type.Name} has no parameterless constructor", node);
                try { return Activator.CreateInstance(type, true); }
                catch (TargetInvocationException e) { throw Error($"Creating {type.Name} failed: {e.InnerException?.Message}", node, e.InnerException); }
            }
            var args = best.ps.Select((p, i) =>
            {
                if (!attrs.TryGetValue(best.names[i], out var a)) return p.DefaultValue;
                consumed.Add(a.Name.LocalName);
                var prop = Prop(best.names[i]);
                return ConvertTo(Eval(a.Value, a, ctx), p.ParameterType, prop, a, ctx);
            }).ToArray();
            try { return best.c.Invoke(args); }
            catch (TargetInvocationException e) { throw Error($"Creating {type.Name} failed: {e.InnerException?.Message}", node, e.InnerException); }
        }

        static void Fill(object obj, Type type, XElement node, Ctx ctx, HashSet<string> consumed)
        {
            ctx.Ancestors.Add(obj);
            try
            {
                var name = (string)node.Attribute(XamlNames.X + "Name") ?? (string)node.Attribute(XamlNames.X2006 + "Name");
                if (!string.IsNullOrWhiteSpace(name)) RegisterName(name.Trim(), obj, node, ctx);
                var propElements = node.Elements().Where(e => !IsDirective(e) && e.Name.LocalName.Contains(".")).ToList();
                if (obj is Setter setter) { FillSetter(setter, node, ctx); return; }
                foreach (var pe in propElements.Where(e => e.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal))) PropertyElement(obj, pe, ctx);
                foreach (var a in node.Attributes())
                {
                    if (a.IsNamespaceDeclaration || consumed != null && consumed.Contains(a.Name.LocalName) && a.Name.Namespace == XNamespace.None) continue;
                    Attribute(obj, a, node, ctx);
                }
                var content = new List<XElement>();
                foreach (var e in node.Elements())
                {
                    if (IsDirective(e)) continue;
                    if (!e.Name.LocalName.Contains(".")) content.Add(e);
                    else if (!e.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)) PropertyElement(obj, e, ctx);
                }
                var text = content.Count == 0 ? string.Concat(node.Nodes().OfType<XText>().Select(t => t.Value)).Trim() : "";
                if (content.Count > 0 || text.Length > 0) Content(obj, type, content, text, node, ctx);
            }
            finally { ctx.Ancestors.RemoveAt(ctx.Ancestors.Count - 1); }
        }

        static void RegisterName(string name, object obj, XElement node, Ctx ctx)
        {
            try { ctx.Scope.Names.RegisterName(name, obj); }
            catch (ArgumentException e) { throw new XamlParseException(e.Message, node); }
            if (obj is Element el && string.IsNullOrEmpty(el.StyleId)) el.StyleId = name;
            if (!ctx.Scope.IsRoot) return;
            for (var t = ctx.Root.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, AnyInstance);
                if (f == null) continue;
                if (f.FieldType.IsInstanceOfType(obj)) f.SetValue(ctx.Root, obj);
                break;
            }
        }

        static void Content(object obj, Type type, List<XElement> content, string text, XElement node, Ctx ctx)
        {
            var cp = ContentPropertyName(obj.GetType());
            if (cp != null)
            {
                if (content.Count == 0) Try(ctx, node, cp, c => SetMember(obj, obj.GetType(), cp, text, node, c, false));
                else SetOrAdd(obj, obj.GetType(), cp, content, node, ctx);
                return;
            }
            if (obj is ResourceDictionary || IsCollection(obj))
            {
                foreach (var c in content) AddToCollection(obj, CreateValue(c, ctx), Key(c), c);
                return;
            }
            throw new XamlParseException($"{obj.GetType().Name} has no content property", node);
        }

        static string ContentPropertyName(Type type)
        {
            var a = type.GetCustomAttributes(true).FirstOrDefault(x => x.GetType().Name == "ContentPropertyAttribute");
            if (a != null) return (string)a.GetType().GetProperty("Name")?.GetValue(a);
            return FallbackContent.FirstOrDefault(n => FindProp(type, n) != null);
        }

        static bool IsDirective(XElement e) => XamlNames.IsX(e.Name.Namespace) && e.Name.LocalName == "Arguments";

        static string Key(XElement e) => (string)e.Attribute(XamlNames.X + "Key") ?? (string)e.Attribute(XamlNames.X2006 + "Key");

        static void PropertyElement(object obj, XElement pe, Ctx ctx)
        {
            var local = pe.Name.LocalName;
            var dot = local.LastIndexOf('.');
            var owner = XamlTypes.Resolve(pe.Name.NamespaceName, local.Substring(0, dot), pe);
            var prop = local.Substring(dot + 1);
            if (owner.IsInstanceOfType(obj)) owner = obj.GetType();
            var children = pe.Elements().Where(e => !IsDirective(e)).ToList();
            if (children.Count == 0)
            {
                var text = string.Concat(pe.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
                Try(ctx, pe, prop, c => SetMember(obj, owner, prop, text, pe, c, false));
                return;
            }
            SetOrAdd(obj, owner, prop, children, pe, ctx);
        }

        static void SetOrAdd(object obj, Type owner, string prop, List<XElement> children, XElement node, Ctx ctx)
        {
            var bp = FindBP(owner, prop);
            var pi = owner.IsInstanceOfType(obj) ? FindProp(obj.GetType(), prop) : null;
            if (bp == null && pi == null) throw new XamlParseException($"No property or bindable property {prop} on {owner.Name}", node);
            var ptype = bp?.ReturnType ?? pi.PropertyType;
            if (children.Count == 1)
            {
                var only = children[0];
                var t = XamlTypes.Resolve(only.Name.NamespaceName, only.Name.LocalName, only);
                if (ptype.IsAssignableFrom(t) || typeof(BindingBase).IsAssignableFrom(t) || typeof(IMarkupExtension).IsAssignableFrom(t) || !IsCollectionType(ptype) || (typeof(DataTemplate).IsAssignableFrom(t) && !IsCollectionType(ptype)))
                {
                    var v = CreateValue(only, ctx);
                    Try(ctx, only, prop, c => SetMember(obj, owner, prop, v, only, c, true));
                    return;
                }
            }
            object coll = pi != null && pi.GetGetMethod() != null ? pi.GetValue(obj) : bp != null && obj is BindableObject bo ? bo.GetValue(bp) : null;
            if (coll == null)
            {
                if (ptype.IsInterface || ptype.IsAbstract || ptype.GetConstructor(Type.EmptyTypes) == null) throw new XamlParseException($"Property {prop} of {owner.Name} is null and cannot be filled", node);
                coll = Activator.CreateInstance(ptype);
                SetMember(obj, owner, prop, coll, node, ctx, true);
            }
            foreach (var c in children) AddToCollection(coll, CreateValue(c, ctx), Key(c), c);
        }

        static bool IsCollectionType(Type t) => t != typeof(string) && (typeof(IList).IsAssignableFrom(t) || typeof(ResourceDictionary).IsAssignableFrom(t) || CollectionItemType(t) != null);
        static bool IsCollection(object o) => o is IList || CollectionItemType(o.GetType()) != null;

        static Type CollectionItemType(Type t)
        {
            if (t.IsInterface && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ICollection<>)) return t.GetGenericArguments()[0];
            return t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))?.GetGenericArguments()[0];
        }

        static void AddToCollection(object coll, object item, string key, XElement node)
        {
            try
            {
                if (coll is ResourceDictionary rd)
                {
                    if (key != null) rd.Add(key, item);
                    else if (item is Style st) rd.Add(st);
                    else if (item is ResourceDictionary md) rd.MergedDictionaries.Add(md);
                    else throw new XamlParseException($"Resources need an x:Key ({item?.GetType().Name})", node);
                    return;
                }
                var it = CollectionItemType(coll.GetType());
                if (it != null)
                {
                    if (!TypeConversion.TryConvert(item, it, out var conv)) throw new XamlParseException($"Cannot add {item?.GetType().Name} to a collection of {it.Name}", node);
                    typeof(ICollection<>).MakeGenericType(it).GetMethod("Add").Invoke(coll, new[] { conv });
                    return;
                }
                if (coll is IList l) { l.Add(item); return; }
                throw new XamlParseException($"Cannot add {item?.GetType().Name} to {coll.GetType().Name}", node);
            }
            catch (XamlParseException) { throw; }
            catch (TargetInvocationException e) { throw Error($"Adding {item?.GetType().Name} failed: {e.InnerException?.Message}", node, e.InnerException); }
            catch (ArgumentException e) { throw new XamlParseException(e.Message, node, e); }
        }

        // ---------- templates ----------

        static object MakeTemplate(XElement node, Type type, Ctx ctx)
        {
            var content = node.Elements().FirstOrDefault(e => !IsDirective(e) && !e.Name.LocalName.Contains("."));
            var snap = new Ctx { Root = ctx.Root, Scope = ctx.Scope, Ancestors = new List<object>(ctx.Ancestors) };
            Func<object> build = () =>
            {
                if (content == null) return null;
                var scope = new Scope { Parent = snap.Scope };
                var c = new Ctx { Root = snap.Root, Scope = scope, Ancestors = new List<object>(snap.Ancestors) };
                var o = CreateValue(content, c);
                if (o is BindableObject b && content.DescendantsAndSelf().Any(e => e.Attribute(XamlNames.X + "Name") != null)) NameScope.SetNameScope(b, scope.Names);
                Complete(scope);
                return o;
            };
            var ctor = type.GetConstructor(new[] { typeof(Func<object>) }) ?? throw new XamlParseException($"{type.Name} has no Func<object> constructor", node);
            var dt = ctor.Invoke(new object[] { build });
            foreach (var a in node.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None)) Attribute(dt, a, node, ctx);
            return dt;
        }

        // ---------- attributes and properties ----------

        static void Attribute(object obj, XAttribute a, XElement node, Ctx ctx)
        {
            var ns = a.Name.Namespace;
            if (XamlNames.IsX(ns)) return;
            if (ns != XNamespace.None && !XamlNames.IsTypeNamespace(ns.NamespaceName)) return;
            var local = a.Name.LocalName;
            var dot = local.LastIndexOf('.');
            Type owner = obj.GetType();
            var prop = local;
            if (dot >= 0)
            {
                var ownerNs = ns == XNamespace.None ? node.GetDefaultNamespace().NamespaceName : ns.NamespaceName;
                owner = XamlTypes.Resolve(ownerNs, local.Substring(0, dot), a);
                prop = local.Substring(dot + 1);
                if (owner.IsInstanceOfType(obj)) owner = obj.GetType();
            }
            else if (ns != XNamespace.None) return;
            if (dot < 0)
            {
                var ev = FindEvent(obj.GetType(), prop);
                if (ev != null) { BindEvent(obj, ev, a.Value, a, ctx); return; }
            }
            Try(ctx, a, local, c => SetMember(obj, owner, prop, Eval(a.Value, a, c), a, c, false));
        }

        static void BindEvent(object obj, EventInfo ev, string handler, IXmlLineInfo li, Ctx ctx)
        {
            handler = handler.Trim();
            for (var t = ctx.Root.GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(AnyInstance | BindingFlags.Static).Where(m => m.Name == handler))
                {
                    var d = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m, false) : Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, m, false);
                    if (d == null) continue;
                    ev.AddEventHandler(obj, d);
                    return;
                }
            throw new XamlParseException($"No method {handler} with a signature matching {ev.Name} on {ctx.Root.GetType().Name}", li);
        }

        static BindableProperty FindBP(Type owner, string name)
        {
            for (var t = owner; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.GetValue(null) is BindableProperty bp) return bp;
            }
            return null;
        }

        static EventInfo FindEvent(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var e = t.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (e != null) return e;
            }
            return null;
        }

        static PropertyInfo FindProp(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static MemberInfo ConverterSource(Type owner, string prop, PropertyInfo pi)
        {
            if (pi != null) return pi;
            return (MemberInfo)owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).FirstOrDefault(m => m.Name == "Get" + prop && m.GetParameters().Length == 1)
                ?? FindProp(owner, prop);
        }

        static void SetMember(object target, Type owner, string prop, object value, IXmlLineInfo li, Ctx ctx, bool fromElement)
        {
            var bp = FindBP(owner, prop);
            var pi = owner.IsInstanceOfType(target) ? FindProp(target.GetType(), prop) : null;
            if (bp == null && pi == null) throw new XamlParseException($"No property, bindable property, or event found for '{prop}' on {owner.Name}", li);
            var bo = target as BindableObject;
            if (bo == null) bp = null;
            if (bp == null && pi == null) throw new XamlParseException($"'{prop}' of {owner.Name} is a bindable property but {target.GetType().Name} is not a BindableObject", li);
            var ptype = bp?.ReturnType ?? pi.PropertyType;
            if (value is DynRes dr)
            {
                if (bp != null && target is Element el) { el.SetDynamicResource(bp, dr.Key); return; }
                value = StaticResource(dr.Key, li, ctx);
            }
            if (value is BindingBase b && !typeof(BindingBase).IsAssignableFrom(ptype))
            {
                if (bp == null) throw new XamlParseException($"Cannot bind '{prop}': it is not a bindable property", li);
                bo.SetBinding(bp, b);
                return;
            }
            value = ConvertTo(value, ptype, ConverterSource(owner, prop, pi), li, ctx);
            if (bp != null && !bp.IsReadOnly) { bo.SetValue(bp, value); return; }
            var setter = pi?.GetSetMethod(true);
            if (setter == null) throw new XamlParseException($"Property '{prop}' of {owner.Name} is read-only", li);
            pi.SetValue(target, value);
        }

        static void FillSetter(Setter setter, XElement node, Ctx ctx)
        {
            var propAttr = node.Attribute("Property");
            if (propAttr == null) throw new XamlParseException("Setter without Property", node);
            var target = ctx.Ancestors.Take(ctx.Ancestors.Count - 1).Reverse()
                .Select(o => o.GetType().GetProperty("TargetType")?.GetValue(o) as Type).FirstOrDefault(t => t != null)
                ?? throw new XamlParseException("Setter outside a Style or trigger with a TargetType", node);
            var pname = propAttr.Value.Trim();
            var owner = target;
            var dot = pname.LastIndexOf('.');
            if (dot >= 0) { owner = XamlTypes.ResolveName(pname.Substring(0, dot), node); pname = pname.Substring(dot + 1); }
            var bp = FindBP(owner, pname) ?? throw new XamlParseException($"No bindable property {pname} on {owner.Name}", propAttr);
            setter.Property = bp;
            var tn = node.Attribute("TargetName");
            if (tn != null) setter.TargetName = tn.Value;
            var member = ConverterSource(owner, pname, FindProp(owner, pname));
            var valueAttr = node.Attribute("Value");
            if (valueAttr != null)
                Try(ctx, valueAttr, "Setter.Value", c =>
                {
                    var v = Eval(valueAttr.Value, valueAttr, c);
                    setter.Value = v is DynRes d ? new DynamicResource(d.Key) : v is BindingBase ? v : ConvertTo(v, bp.ReturnType, member, valueAttr, c);
                });
            var valueElem = node.Elements().FirstOrDefault(e => e.Name.LocalName.EndsWith(".Value", StringComparison.Ordinal))?.Elements().FirstOrDefault()
                ?? node.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains(".") && !IsDirective(e));
            if (valueElem != null)
            {
                var v = CreateValue(valueElem, ctx);
                setter.Value = v is BindingBase ? v : ConvertTo(v, bp.ReturnType, member, valueElem, ctx);
            }
            else if (valueAttr == null)
            {
                var text = string.Concat(node.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
                if (text.Length > 0) setter.Value = ConvertTo(text, bp.ReturnType, member, node, ctx);
            }
        }

        // ---------- values ----------

        static object ConvertTo(object value, Type type, MemberInfo member, IXmlLineInfo li, Ctx ctx)
        {
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value)) return value;
            if (value is string s)
            {
                var conv = TypeConversion.GetConverter(member);
                if (conv != null)
                {
                    if (conv.GetType().Name == "ReferenceTypeConverter") return ResolveReference(s.Trim(), ctx);
                    try { return conv.ConvertFromInvariantString(s); }
                    catch (Exception e) { throw new XamlParseException($"Cannot convert \"{s}\" into {type.Name}: {e.Message}", li, e); }
                }
                if (type == typeof(Type) && li is XObject xo) return XamlTypes.ResolveName(s, xo as XElement ?? xo.Parent);
                if (TypeConversion.TryConvert(s, type, out var r)) return r;
                if (typeof(ImageSource).IsAssignableFrom(type) && ImageSource.FromFile(s) is ImageSource img && type.IsInstanceOfType(img)) return img;
                if (type == typeof(double) && Enum.TryParse<NamedSize>(s.Trim(), out var ns))
                    return Device.GetNamedSize(ns, member is PropertyInfo ppi ? ppi.DeclaringType : typeof(Label));
                if (!type.IsValueType && type != typeof(string) && !string.IsNullOrWhiteSpace(s) && s.Trim().All(c => char.IsLetterOrDigit(c) || c == '_'))
                {
                    var found = FindName(s.Trim(), ctx);
                    if (found != null && type.IsInstanceOfType(found)) return found;
                    if (found == null && Pending(ctx) != null) throw new NotYet(s.Trim());
                }
                throw new XamlParseException($"Cannot convert \"{s}\" into {type}", li);
            }
            if (TypeConversion.TryConvert(value, type, out var r2)) return r2;
            throw new XamlParseException($"Cannot assign {value.GetType().Name} to {type}", li);
        }

        static object Eval(string text, IXmlLineInfo li, Ctx ctx)
        {
            if (text == null) return null;
            if (text.StartsWith("{}", StringComparison.Ordinal)) return text.Substring(2);
            if (!MarkupReader.IsMarkup(text)) return text;
            var context = li as XElement ?? (li as XAttribute)?.Parent;
            return Provide(MarkupReader.Parse(text, li), context, li, ctx);
        }

        static object Arg(object a, XElement context, IXmlLineInfo li, Ctx ctx) => a is MarkupNode m ? Provide(m, context, li, ctx) : a;

        static object Provide(MarkupNode m, XElement context, IXmlLineInfo li, Ctx ctx)
        {
            var uri = m.Prefix.Length == 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(m.Prefix);
            if (uri == null) throw new XamlParseException($"Undeclared xmlns prefix '{m.Prefix}'", li);
            string Str(object o) => Arg(o, context, li, ctx) as string;
            if (XamlNames.IsX(uri))
            {
                switch (m.Name)
                {
                    case "Reference": return ResolveReference(Str(m.Positional ?? m["Name"]).Trim(), ctx);
                    case "Null": return null;
                    case "Type": return XamlTypes.ResolveName(Str(m.Positional ?? m["TypeName"]), context);
                    case "Static":
                        var member = Str(m.Positional ?? m["Member"]).Trim();
                        var dot = member.LastIndexOf('.');
                        var st = XamlTypes.ResolveName(member.Substring(0, dot), context);
                        var mn = member.Substring(dot + 1);
                        var f = st.GetField(mn, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                        if (f != null) return f.GetValue(null);
                        var p = st.GetProperty(mn, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                        if (p != null) return p.GetValue(null);
                        throw new XamlParseException($"No static member {member}", li);
                }
                throw new XamlParseException($"Unsupported markup extension x:{m.Name}", li);
            }
            if (uri.NamespaceName == XamlNames.FormsUri)
                switch (m.Name)
                {
                    case "Binding": return MakeBinding(m, context, li, ctx);
                    case "StaticResource": return StaticResource(Str(m.Positional ?? m["Key"]).Trim(), li, ctx);
                    case "DynamicResource": return new DynRes { Key = Str(m.Positional ?? m["Key"]).Trim() };
                    case "DataTemplate": return new DataTemplate(XamlTypes.ResolveName(Str(m.Positional ?? m["TypeName"]), context));
                    case "RelativeSource":
                        var mode = (RelativeBindingSourceMode)TypeConversion.Convert(Str(m.Positional ?? m["Mode"]) ?? "FindAncestor", typeof(RelativeBindingSourceMode));
                        var at = m.Has("AncestorType") ? Arg(m["AncestorType"], context, li, ctx) : null;
                        if (at is string ats) at = XamlTypes.ResolveName(ats, context);
                        if (at != null && !m.Has("Mode")) mode = typeof(Element).IsAssignableFrom((Type)at) ? RelativeBindingSourceMode.FindAncestor : RelativeBindingSourceMode.FindAncestorBindingContext;
                        return new RelativeBindingSource(mode, (Type)at, m.Has("AncestorLevel") ? int.Parse(Str(m["AncestorLevel"])) : 1);
                }
            var type = XamlTypes.Resolve(uri.NamespaceName, m.Name + "Extension", li, false) ?? XamlTypes.Resolve(uri.NamespaceName, m.Name, li);
            var ext = Activator.CreateInstance(type);
            foreach (var kv in m.Args)
            {
                var name = kv.Key ?? ContentPropertyName(type) ?? throw new XamlParseException($"{type.Name} takes no positional argument", li);
                var pi = FindProp(type, name) ?? throw new XamlParseException($"No property {name} on {type.Name}", li);
                pi.SetValue(ext, ConvertTo(Arg(kv.Value, context, li, ctx), pi.PropertyType, pi, li, ctx));
            }
            if (ext is IMarkupExtension me) return me.ProvideValue(new Services());
            return ext;
        }

        static Binding MakeBinding(MarkupNode m, XElement context, IXmlLineInfo li, Ctx ctx)
        {
            var b = new Binding();
            foreach (var kv in m.Args)
            {
                var name = kv.Key ?? "Path";
                var pi = typeof(Binding).GetProperty(name) ?? throw new XamlParseException($"Binding has no property {name}", li);
                var v = Arg(kv.Value, context, li, ctx);
                pi.SetValue(b, pi.PropertyType == typeof(object) ? v : ConvertTo(v, pi.PropertyType, pi, li, ctx));
            }
            return b;
        }

        static object StaticResource(string key, IXmlLineInfo li, Ctx ctx)
        {
            for (int i = ctx.Ancestors.Count - 1; i >= 0; i--)
            {
                var o = ctx.Ancestors[i];
                var rd = o as ResourceDictionary ?? (o as VisualElement)?.Resources ?? (o as Application)?.Resources;
                if (rd != null && rd.TryGetValue(key, out var v)) return v;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var av)) return av;
            throw new XamlParseException($"StaticResource not found for key {key}", li);
        }

        static object FindName(string name, Ctx ctx)
        {
            for (var s = ctx.Scope; s != null; s = s.Parent)
            {
                var o = s.Names.FindByName(name);
                if (o != null) return o;
            }
            return null;
        }

        static object ResolveReference(string name, Ctx ctx) => FindName(name, ctx) ?? throw new NotYet(name);

        sealed class Services : IServiceProvider
        {
            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
        }
    }
}
