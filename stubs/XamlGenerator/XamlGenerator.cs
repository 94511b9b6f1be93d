// Stand-in for Xamarin.Forms' XamlG build step: writes InitializeComponent and the x:Name fields for each x:Class.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace XamlGenerator
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlSourceGenerator : IIncrementalGenerator
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

        static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor("XG0001", "Invalid XAML",
            "XAML file '{0}' could not be read: {1}", "XamlGenerator", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor NoType = new DiagnosticDescriptor("XG0002", "Unknown XAML type",
            "XAML file '{0}': type '{1}' for x:Name '{2}' not found", "XamlGenerator", DiagnosticSeverity.Warning, true);

        sealed class XamlInfo
        {
            public string Path, Class, Error;
            public NameInfo Root;
            public List<NameInfo> Names = new List<NameInfo>();
        }

        sealed class NameInfo
        {
            public string Name, Ns, Local;
            public bool IsRoot;
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((t, ct) => Parse(t.Path, t.GetText(ct)?.ToString()))
                .Where(x => x != null)
                .Collect();
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, pair) => Emit(spc, pair.Left, pair.Right));
        }

        static XamlInfo Parse(string path, string text)
        {
            if (text == null) return null;
            var info = new XamlInfo { Path = path };
            XElement root;
            try { root = XDocument.Parse(text).Root; }
            catch (XmlException e) { info.Error = e.Message; return info; }
            if (root == null) return null;
            info.Class = (string)root.Attribute(XName.Get("Class", XNs));
            if (string.IsNullOrWhiteSpace(info.Class)) return null;
            info.Class = info.Class.Trim();
            info.Root = new NameInfo { Ns = root.Name.NamespaceName, Local = root.Name.LocalName, IsRoot = true };
            Collect(root, info, true);
            return info;
        }

        static bool IsTemplate(XElement e)
        {
            var local = e.Name.LocalName;
            var dot = local.LastIndexOf('.');
            var last = dot >= 0 ? local.Substring(dot + 1) : local;
            return last.EndsWith("Template", StringComparison.Ordinal);
        }

        static void Collect(XElement e, XamlInfo info, bool isRoot)
        {
            if (IsTemplate(e)) return;
            var isProp = e.Name.LocalName.Contains(".");
            var name = (string)e.Attribute(XName.Get("Name", XNs));
            if (!isProp && !string.IsNullOrWhiteSpace(name) && info.Names.All(n => n.Name != name.Trim()))
                info.Names.Add(new NameInfo { Name = name.Trim(), Ns = e.Name.NamespaceName, Local = e.Name.LocalName, IsRoot = isRoot });
            foreach (var c in e.Elements()) Collect(c, info, false);
        }

        static string ClrNamespace(string uri)
        {
            if (uri == FormsNs || uri.StartsWith(FormsNs + "/", StringComparison.Ordinal)) return "Xamarin.Forms";
            string ns = null;
            if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal)) ns = uri.Substring("clr-namespace:".Length);
            else if (uri.StartsWith("using:", StringComparison.Ordinal)) ns = uri.Substring("using:".Length);
            if (ns == null) return null;
            var semi = ns.IndexOf(';');
            return (semi >= 0 ? ns.Substring(0, semi) : ns).Trim();
        }

        static INamedTypeSymbol Resolve(Compilation comp, string uri, string local)
        {
            var ns = ClrNamespace(uri);
            if (ns == null) return null;
            var t = comp.GetTypeByMetadataName(ns + "." + local);
            if (t != null || ns != "Xamarin.Forms") return t;
            INamespaceSymbol forms = comp.GlobalNamespace.GetNamespaceMembers().FirstOrDefault(n => n.Name == "Xamarin")?
                .GetNamespaceMembers().FirstOrDefault(n => n.Name == "Forms");
            return forms == null ? null : Find(forms, local);
        }

        static INamedTypeSymbol Find(INamespaceSymbol ns, string name)
        {
            var t = ns.GetTypeMembers(name).FirstOrDefault(x => x.Arity == 0 && x.DeclaredAccessibility == Accessibility.Public);
            if (t != null) return t;
            foreach (var child in ns.GetNamespaceMembers())
                if ((t = Find(child, name)) != null) return t;
            return null;
        }

        static string Full(ITypeSymbol t) => t.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);

        static string Id(string name) => SyntaxFacts.GetKeywordKind(name) != SyntaxKind.None ? "@" + name : name;

        static void Emit(SourceProductionContext spc, ImmutableArray<XamlInfo> files, Compilation comp)
        {
            var done = new HashSet<string>();
            foreach (var info in files.OrderBy(f => f.Path, StringComparer.Ordinal))
            {
                if (info.Error != null)
                {
                    spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.None, info.Path, info.Error));
                    continue;
                }
                if (!done.Add(info.Class)) continue;
                var existing = comp.GetTypeByMetadataName(info.Class);
                if (existing != null && existing.GetMembers("InitializeComponent").Any(m => m.Kind == SymbolKind.Method)) continue;
                var src = Generate(spc, info, comp, existing);
                spc.AddSource(info.Class + ".xaml.g.cs", SourceText.From(src, Encoding.UTF8));
            }
        }

        static string Generate(SourceProductionContext spc, XamlInfo info, Compilation comp, INamedTypeSymbol existing)
        {
            var dot = info.Class.LastIndexOf('.');
            var ns = dot >= 0 ? info.Class.Substring(0, dot) : null;
            var cls = dot >= 0 ? info.Class.Substring(dot + 1) : info.Class;
            var rootType = Resolve(comp, info.Root.Ns, info.Root.Local);
            var rootName = rootType != null ? Full(rootType) : "global::" + (ClrNamespace(info.Root.Ns) ?? "Xamarin.Forms") + "." + info.Root.Local;
            var needBase = existing == null || existing.BaseType == null || existing.BaseType.SpecialType == SpecialType.System_Object;
            var selfName = "global::" + info.Class;

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated/> Stand-in for Xamarin.Forms XamlG output of " + System.IO.Path.GetFileName(info.Path));
            sb.AppendLine("#pragma warning disable");
            if (ns != null) sb.Append("namespace ").AppendLine(ns).AppendLine("{");
            sb.Append("    partial class ").Append(cls);
            if (needBase) sb.Append(" : ").Append(rootName);
            sb.AppendLine().AppendLine("    {");
            var assigns = new StringBuilder();
            foreach (var n in info.Names)
            {
                if (existing != null && existing.GetMembers(n.Name).Any()) continue;
                string type;
                if (n.IsRoot) type = selfName;
                else
                {
                    var t = Resolve(comp, n.Ns, n.Local);
                    if (t != null) type = Full(t);
                    else
                    {
                        type = "global::" + (ClrNamespace(n.Ns) ?? "Xamarin.Forms") + "." + n.Local;
                        spc.ReportDiagnostic(Diagnostic.Create(NoType, Location.None, info.Path, type, n.Name));
                    }
                }
                sb.Append("        private ").Append(type).Append(' ').Append(Id(n.Name)).AppendLine(";");
                assigns.Append("            ").Append(Id(n.Name)).Append(" = global::Xamarin.Forms.NameScopeExtensions.FindByName<")
                    .Append(type).Append(">(this, \"").Append(n.Name).AppendLine("\");");
            }
            sb.AppendLine("        private void InitializeComponent()");
            sb.AppendLine("        {");
            sb.Append("            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(").Append(selfName).AppendLine("));");
            sb.Append(assigns);
            sb.AppendLine("        }");
            sb.AppendLine("    }");
            if (ns != null) sb.AppendLine("}");
            return sb.ToString();
        }
    }
}
