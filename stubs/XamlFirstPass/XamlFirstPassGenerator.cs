// Stand-in for the WinUI XAML compiler's first pass, off Windows only.
//
// The WinUI XAML compiler runs only on Windows, so TELNELIN.App's csproj references this C# source
// generator instead when it builds elsewhere, handing it the App's .xaml files as AdditionalFiles.
// For each x:Class it gives what the compiler's first pass gives: the partial class with the root
// element as its base, a field for each x:Name (its type from the element's XML namespace: the
// default namespace is Microsoft.UI.Xaml.Controls and its sibling namespaces, `using:X` is
// namespace X), and InitializeComponent(), which loads the page's markup as on Windows. Names inside
// templates belong to the template's own name scope and get no field, as with the real compiler.
// The generated files are written under obj/ (EmitCompilerGeneratedFiles) and never committed.

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

namespace TELNELIN.Stubs.XamlFirstPass;

[Generator(LanguageNames.CSharp)]
public sealed class XamlFirstPassGenerator : IIncrementalGenerator
{
    private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
    private const string XamlRootNamespace = "Microsoft.UI.Xaml";

    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        var files = context.AdditionalTextsProvider
            .Where(static f => f.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            .Combine(context.AnalyzerConfigOptionsProvider)
            .Select(static (pair, ct) => Parse(pair.Left, pair.Right, ct))
            .Where(static page => page is not null)
            .Collect();

        context.RegisterSourceOutput(files.Combine(context.CompilationProvider),
            static (spc, pair) => Emit(spc, pair.Left!, pair.Right));
    }

    private sealed record NamedElement(string Name, string XmlNamespace, string LocalName, string Modifier);

    private sealed record Page(string Class, string Path, string Uri, string RootNamespace, string RootName,
        ImmutableArray<NamedElement> Names, string? Error);

    private static Page? Parse(AdditionalText file, AnalyzerConfigOptionsProvider options, System.Threading.CancellationToken ct)
    {
        var text = file.GetText(ct)?.ToString();
        if (text is null) return null;
        options.GlobalOptions.TryGetValue("build_property.projectdir", out var projectDir);
        var uri = "ms-appx:///" + Relative(projectDir, file.Path).Replace('\\', '/');
        XDocument doc;
        try { doc = XDocument.Parse(text); }
        catch (System.Xml.XmlException ex)
        {
            return new Page("", file.Path, uri, "", "", ImmutableArray<NamedElement>.Empty, ex.Message);
        }
        var root = doc.Root!;
        var cls = (string?)root.Attribute(XName.Get("Class", XamlNs));
        if (string.IsNullOrEmpty(cls)) return null;
        var names = ImmutableArray.CreateBuilder<NamedElement>();
        Collect(root, names);
        return new Page(cls!, file.Path, uri, root.Name.NamespaceName, root.Name.LocalName, names.ToImmutable(), null);
    }

    private static void Collect(XElement element, ImmutableArray<NamedElement>.Builder names)
    {
        var name = (string?)element.Attribute(XName.Get("Name", XamlNs));
        if (!string.IsNullOrEmpty(name) && !element.Name.LocalName.Contains("."))
        {
            var modifier = ((string?)element.Attribute(XName.Get("FieldModifier", XamlNs)) ?? "private").ToLowerInvariant();
            names.Add(new NamedElement(name!, element.Name.NamespaceName, element.Name.LocalName, modifier));
        }
        foreach (var child in element.Elements())
        {
            // A template's content is its own name scope: the page gets no field for names in it.
            if (!child.Name.LocalName.Contains(".") && child.Name.LocalName.EndsWith("Template", StringComparison.Ordinal))
                continue;
            Collect(child, names);
        }
    }

    private static string Relative(string? baseDir, string path)
    {
        if (string.IsNullOrEmpty(baseDir)) return System.IO.Path.GetFileName(path);
        var full = System.IO.Path.GetFullPath(path);
        var dir = System.IO.Path.GetFullPath(baseDir!).TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar;
        return full.StartsWith(dir, StringComparison.Ordinal) ? full.Substring(dir.Length) : System.IO.Path.GetFileName(path);
    }

    private static void Emit(SourceProductionContext spc, ImmutableArray<Page?> pages, Compilation compilation)
    {
        var resolver = new TypeResolver(compilation);
        // One class may be split over several .xaml files: its fields are the union of theirs, and its
        // markup is the file named after the class (else the first one).
        foreach (var group in pages.Where(p => p is not null).GroupBy(p => p!.Class))
        {
            var parts = group.Select(p => p!).OrderBy(p => p.Path, StringComparer.Ordinal).ToList();
            var cls = group.Key;
            var dot = cls.LastIndexOf('.');
            var ns = dot < 0 ? null : cls.Substring(0, dot);
            var simple = cls.Substring(dot + 1);
            var main = parts.FirstOrDefault(p =>
                string.Equals(System.IO.Path.GetFileNameWithoutExtension(p.Path), simple, StringComparison.OrdinalIgnoreCase)) ?? parts[0];

            // What the class's own code already declares is left to it: a field the first commit
            // holds, its own InitializeComponent, or a base class named in the code-behind.
            var declared = compilation.GetTypeByMetadataName(cls);
            var existing = new HashSet<string>(declared?.GetMembers().Select(m => m.Name) ?? Enumerable.Empty<string>(), StringComparer.Ordinal);
            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated> by stubs/XamlFirstPass, the stand-in for the XAML compiler's first pass. </auto-generated>");
            sb.AppendLine("#pragma warning disable");
            sb.AppendLine("#nullable disable");
            if (ns is not null) sb.Append("namespace ").Append(ns).AppendLine(" {");
            sb.Append("partial class ").Append(simple);
            var baseType = resolver.Resolve(main.RootNamespace, main.RootName);
            if (baseType is not null && declared?.BaseType is not { SpecialType: not SpecialType.System_Object })
                sb.Append(" : ").Append(baseType);
            sb.AppendLine(" {");
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var n in parts.SelectMany(p => p.Names))
            {
                if (!seen.Add(n.Name) || existing.Contains(n.Name)) continue;
                var type = resolver.Resolve(n.XmlNamespace, n.LocalName) ?? resolver.Fallback(n.XmlNamespace, n.LocalName);
                sb.Append("    [global::System.CodeDom.Compiler.GeneratedCode(\"XamlFirstPass\", \"1.0\")] ")
                  .Append(n.Modifier).Append(' ').Append(type).Append(' ').Append(n.Name).AppendLine(";");
            }
            if (!existing.Contains("InitializeComponent"))
            {
                if (!existing.Contains("_contentLoaded")) sb.AppendLine("    private bool _contentLoaded;");
                sb.AppendLine("    [global::System.CodeDom.Compiler.GeneratedCode(\"XamlFirstPass\", \"1.0\")]");
                sb.AppendLine("    public void InitializeComponent() {");
                sb.AppendLine("        if (_contentLoaded) return;");
                sb.AppendLine("        _contentLoaded = true;");
                sb.Append("        global::Microsoft.UI.Xaml.Application.LoadComponent(this, new global::System.Uri(\"")
                  .Append(main.Uri).AppendLine("\"), global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);");
                sb.AppendLine("    }");
            }
            sb.AppendLine("}");
            if (ns is not null) sb.AppendLine("}");
            spc.AddSource(cls + ".g.i.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
        }
        foreach (var bad in pages.Where(p => p?.Error is not null))
            spc.ReportDiagnostic(Diagnostic.Create(new DiagnosticDescriptor("XFP001", "XAML does not parse",
                "{0}: {1}", "XamlFirstPass", DiagnosticSeverity.Error, true), Location.None, bad!.Path, bad.Error));
    }

    /// <summary>Finds the CLR type an element names, from its XML namespace.</summary>
    private sealed class TypeResolver
    {
        private readonly Compilation _compilation;
        private List<string>? _xamlNamespaces;

        public TypeResolver(Compilation compilation) => _compilation = compilation;

        public string? Resolve(string xmlNamespace, string localName)
        {
            foreach (var ns in Candidates(xmlNamespace))
            {
                var type = _compilation.GetTypeByMetadataName(ns + "." + localName);
                if (type is not null) return "global::" + type.ToDisplayString();
            }
            return null;
        }

        /// <summary>A type the compilation lacks keeps its name, so the build names the missing class.</summary>
        public string Fallback(string xmlNamespace, string localName)
            => "global::" + (Candidates(xmlNamespace).FirstOrDefault() ?? XamlRootNamespace + ".Controls") + "." + localName;

        private IEnumerable<string> Candidates(string xmlNamespace)
        {
            if (xmlNamespace == PresentationNs) return XamlNamespaces();
            if (xmlNamespace.StartsWith("using:", StringComparison.Ordinal)) return new[] { xmlNamespace.Substring(6) };
            if (xmlNamespace.StartsWith("clr-namespace:", StringComparison.Ordinal))
                return new[] { xmlNamespace.Substring(14).Split(';')[0] };
            return Array.Empty<string>();
        }

        /// <summary>Microsoft.UI.Xaml.Controls first, then its sibling namespaces under Microsoft.UI.Xaml.</summary>
        private List<string> XamlNamespaces()
        {
            if (_xamlNamespaces is not null) return _xamlNamespaces;
            var found = new List<string>();
            INamespaceSymbol? root = _compilation.GlobalNamespace;
            foreach (var part in XamlRootNamespace.Split('.'))
                root = root?.GetNamespaceMembers().FirstOrDefault(n => n.Name == part);
            void Walk(INamespaceSymbol ns, string name)
            {
                found.Add(name);
                foreach (var child in ns.GetNamespaceMembers()) Walk(child, name + "." + child.Name);
            }
            if (root is not null) Walk(root, XamlRootNamespace);
            const string controls = XamlRootNamespace + ".Controls";
            _xamlNamespaces = found.OrderBy(n => n == controls ? 0 : 1).ToList();
            return _xamlNamespaces;
        }
    }
}
