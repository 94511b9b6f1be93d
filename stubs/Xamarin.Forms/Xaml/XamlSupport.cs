// Stand-in for Xamarin.Forms.Xaml: XamlParseException, the embedded-XAML lookup, xmlns -> CLR type resolution and the markup-extension reader.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(xmlInfo != null && xmlInfo.HasLineInfo() ? $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}" : message, innerException)
        { XmlInfo = xmlInfo; }
        public IXmlLineInfo XmlInfo { get; }
    }

    static class XamlResources
    {
        static readonly ConcurrentDictionary<Assembly, Dictionary<string, XDocument>> byAssembly = new ConcurrentDictionary<Assembly, Dictionary<string, XDocument>>();

        public static XElement Find(Type type)
        {
            var map = byAssembly.GetOrAdd(type.Assembly, Load);
            return map.TryGetValue(type.FullName, out var doc) ? doc.Root : null;
        }

        static Dictionary<string, XDocument> Load(Assembly asm)
        {
            var map = new Dictionary<string, XDocument>();
            foreach (var res in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.Ordinal))
            {
                XDocument doc;
                try
                {
                    using (var s = asm.GetManifestResourceStream(res))
                    using (var r = new System.IO.StreamReader(s, Encoding.UTF8))
                        doc = XDocument.Parse(r.ReadToEnd(), LoadOptions.SetLineInfo);
                }
                catch (XmlException) { continue; }
                var cls = (string)doc.Root?.Attribute(XamlNames.X + "Class");
                if (!string.IsNullOrWhiteSpace(cls) && !map.ContainsKey(cls.Trim())) map[cls.Trim()] = doc;
            }
            return map;
        }
    }

    static class XamlNames
    {
        public const string FormsUri = "http://xamarin.com/schemas/2014/forms";
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        public static readonly XNamespace X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        public static bool IsX(XNamespace ns) => ns == X || ns == X2006;
        public static bool IsTypeNamespace(string uri) => uri == FormsUri || uri.StartsWith("clr-namespace:", StringComparison.Ordinal) || uri.StartsWith("using:", StringComparison.Ordinal);
    }

    static class XamlTypes
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, Type> byFullName = new Dictionary<string, Type>();
        static readonly HashSet<Assembly> indexed = new HashSet<Assembly>();
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
        static readonly Dictionary<string, Type> xTypes = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Object"] = typeof(object), ["Boolean"] = typeof(bool), ["Int32"] = typeof(int), ["Int64"] = typeof(long),
            ["Double"] = typeof(double), ["Single"] = typeof(float), ["Decimal"] = typeof(decimal), ["Char"] = typeof(char), ["Byte"] = typeof(byte),
            ["TimeSpan"] = typeof(TimeSpan), ["DateTime"] = typeof(DateTime), ["Uri"] = typeof(Uri), ["Array"] = typeof(Array),
        };

        public static Type Resolve(string uri, string name, IXmlLineInfo li, bool throwIfMissing = true)
        {
            var t = TryResolve(uri, name);
            if (t == null && throwIfMissing) throw new XamlParseException($"Type {name} not found in xmlns {uri}", li);
            return t;
        }

        public static Type ResolveName(string qualified, XElement context, bool throwIfMissing = true)
        {
            qualified = qualified.Trim();
            var colon = qualified.IndexOf(':');
            var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null) throw new XamlParseException($"Undeclared xmlns prefix in '{qualified}'", context);
            return Resolve(ns.NamespaceName, colon < 0 ? qualified : qualified.Substring(colon + 1), context, throwIfMissing);
        }

        static Type TryResolve(string uri, string name)
        {
            if (XamlNames.IsX(uri)) return xTypes.TryGetValue(name, out var xt) ? xt : null;
            var key = uri + "|" + name;
            lock (gate)
            {
                if (cache.TryGetValue(key, out var t)) return t;
                t = Search(uri, name);
                if (t == null) { LoadReferenced(); t = Search(uri, name); }
                if (t != null) cache[key] = t;
                return t;
            }
        }

        static Type Search(string uri, string name)
        {
            Index();
            if (uri == XamlNames.FormsUri || uri.StartsWith(XamlNames.FormsUri + "/", StringComparison.Ordinal))
            {
                if (byFullName.TryGetValue("Xamarin.Forms." + name, out var f)) return f;
                return byFullName.Values.Where(x => x.Name == name && x.Namespace != null && x.Namespace.StartsWith("Xamarin.Forms.", StringComparison.Ordinal) && x.IsPublic)
                    .OrderBy(x => x.Namespace.Length).FirstOrDefault();
            }
            string ns = null;
            if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal)) ns = uri.Substring(14);
            else if (uri.StartsWith("using:", StringComparison.Ordinal)) ns = uri.Substring(6);
            if (ns == null) return null;
            var semi = ns.IndexOf(';');
            if (semi >= 0) ns = ns.Substring(0, semi);
            return byFullName.TryGetValue(ns.Trim() + "." + name, out var t) ? t : null;
        }

        static void Index()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || !indexed.Add(asm)) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (var t in types)
                    if (!t.IsNested && t.FullName != null && (!byFullName.TryGetValue(t.FullName, out var old) || (!old.IsPublic && t.IsPublic))) byFullName[t.FullName] = t;
            }
        }

        static void LoadReferenced()
        {
            var seen = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            while (queue.Count > 0)
                foreach (var r in queue.Dequeue().GetReferencedAssemblies())
                {
                    if (!seen.Add(r.Name)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
                }
        }
    }

    sealed class MarkupNode
    {
        public string Prefix, Name;
        public List<KeyValuePair<string, object>> Args = new List<KeyValuePair<string, object>>();
        public object Positional => Args.FirstOrDefault(a => a.Key == null).Value;
        public object this[string key] => Args.FirstOrDefault(a => a.Key == key).Value;
        public bool Has(string key) => Args.Any(a => a.Key == key);
    }

    static class MarkupReader
    {
        public static bool IsMarkup(string s) => s != null && s.StartsWith("{", StringComparison.Ordinal) && !s.StartsWith("{}", StringComparison.Ordinal);

        public static MarkupNode Parse(string s, IXmlLineInfo li)
        {
            int pos = 0;
            var node = ParseAt(s.Trim(), ref pos, li);
            return node;
        }

        static MarkupNode ParseAt(string s, ref int pos, IXmlLineInfo li)
        {
            if (s[pos] != '{') throw new XamlParseException($"Markup extension expected in '{s}'", li);
            pos++;
            SkipWs(s, ref pos);
            int start = pos;
            while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != '}' && s[pos] != ',') pos++;
            var full = s.Substring(start, pos - start);
            var colon = full.IndexOf(':');
            var node = new MarkupNode { Prefix = colon < 0 ? "" : full.Substring(0, colon), Name = colon < 0 ? full : full.Substring(colon + 1) };
            while (true)
            {
                SkipWs(s, ref pos);
                if (pos >= s.Length) throw new XamlParseException($"Unterminated markup extension '{s}'", li);
                if (s[pos] == '}') { pos++; return node; }
                if (s[pos] == ',') { pos++; continue; }
                string key = null;
                int save = pos;
                while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_' || s[pos] == '.' || s[pos] == ':')) pos++;
                int kEnd = pos;
                SkipWs(s, ref pos);
                if (pos < s.Length && s[pos] == '=' && kEnd > save) { key = s.Substring(save, kEnd - save); pos++; SkipWs(s, ref pos); }
                else pos = save;
                node.Args.Add(new KeyValuePair<string, object>(key, ReadValue(s, ref pos, li)));
            }
        }

        static object ReadValue(string s, ref int pos, IXmlLineInfo li)
        {
            if (pos < s.Length && s[pos] == '{' && !(pos + 1 < s.Length && s[pos + 1] == '}')) return ParseAt(s, ref pos, li);
            var sb = new StringBuilder();
            if (pos + 1 < s.Length && s[pos] == '{' && s[pos + 1] == '}') pos += 2;
            if (pos < s.Length && (s[pos] == '\'' || s[pos] == '"'))
            {
                var q = s[pos++];
                while (pos < s.Length && s[pos] != q) { if (s[pos] == '\\' && pos + 1 < s.Length) pos++; sb.Append(s[pos++]); }
                pos++;
                return sb.ToString();
            }
            int depth = 0;
            while (pos < s.Length)
            {
                var c = s[pos];
                if (depth == 0 && (c == ',' || c == '}')) break;
                if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == '\\' && pos + 1 < s.Length) c = s[++pos];
                sb.Append(c);
                pos++;
            }
            return sb.ToString().Trim();
        }

        static void SkipWs(string s, ref int pos) { while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++; }
    }
}
