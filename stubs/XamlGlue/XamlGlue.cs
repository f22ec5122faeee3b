// Stands in for the UWP XAML compiler, which exists only inside Visual Studio on Windows. For each .xaml
// AdditionalFile with x:Class it emits the partial class the compiler would: a field per x:Name, InitializeComponent
// (Application.LoadComponent, FindName, event hooks), and Connect/GetBindingConnector of IComponentConnector(2);
// for App.xaml also Main. A .xaml whose x:Class is not in the build gets nothing. The root and named elements are
// hooked in InitializeComponent; unnamed elements and elements inside templates are hooked in Connect by the
// x:ConnectionId they carry in the markup, which the loaded markup hands to Connect for each element (each row).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;

namespace XamlGlue
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGlueGenerator : IIncrementalGenerator
    {
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string Connector = "global::Windows.UI.Xaml.Markup.IComponentConnector";

        private static readonly string[] s_DefaultNamespaces =
        {
            "Windows.UI.Xaml.Controls", "Windows.UI.Xaml.Controls.Primitives", "Windows.UI.Xaml.Shapes",
            "Windows.UI.Xaml.Documents", "Windows.UI.Xaml.Media", "Windows.UI.Xaml.Media.Animation",
            "Windows.UI.Xaml.Media.Imaging", "Windows.UI.Xaml",
        };

        private static readonly string[] s_Templates = { "DataTemplate", "ControlTemplate", "ItemsPanelTemplate" };

        private static readonly DiagnosticDescriptor s_BadXaml = new DiagnosticDescriptor("XG0001",
            "XAML not read", "{0}: {1}", "XamlGlue", DiagnosticSeverity.Warning, true);

        private static readonly DiagnosticDescriptor s_Unresolved = new DiagnosticDescriptor("XG0002",
            "XAML type not found", "{0}: type {1} of x:Name {2} not found; the field is a DependencyObject",
            "XamlGlue", DiagnosticSeverity.Warning, true);

        private static readonly DiagnosticDescriptor s_Unhooked = new DiagnosticDescriptor("XG0003",
            "XAML event not hooked", "{0}: {1}=\"{2}\" is not hooked: no method {2} on {3} fits the event's delegate",
            "XamlGlue", DiagnosticSeverity.Warning, true);

        private static readonly DiagnosticDescriptor s_NoConnectionId = new DiagnosticDescriptor("XG0004",
            "XAML event not connected", "{0}: {1} {2} is not hooked: the element is unnamed or in a template and has no x:ConnectionId",
            "XamlGlue", DiagnosticSeverity.Warning, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var inputs = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(context.AnalyzerConfigOptionsProvider)
                .Combine(context.CompilationProvider);
            context.RegisterSourceOutput(inputs, (spc, x) => new Page(spc, x.Right).Generate(x.Left.Left, x.Left.Right));
        }

        /// <summary>
        /// The state of one .xaml while its partial class is written.
        /// </summary>
        private sealed class Page
        {
            private readonly SourceProductionContext m_Context;
            private readonly Compilation m_Compilation;
            private readonly StringBuilder m_Fields = new StringBuilder();
            private readonly StringBuilder m_Init = new StringBuilder();
            private readonly StringBuilder m_Connect = new StringBuilder();
            private readonly HashSet<string> m_Names = new HashSet<string>();
            private INamedTypeSymbol m_Self;
            private string m_strFile;

            public Page(SourceProductionContext context, Compilation compilation)
            {
                m_Context = context;
                m_Compilation = compilation;
            }

            public void Generate(AdditionalText file, AnalyzerConfigOptionsProvider options)
            {
                m_strFile = file.Path;
                XElement root;
                try
                {
                    root = XDocument.Parse(file.GetText(m_Context.CancellationToken)?.ToString() ?? "").Root;
                }
                catch (XmlException e)
                {
                    m_Context.ReportDiagnostic(Diagnostic.Create(s_BadXaml, Location.None, m_strFile, e.Message));
                    return;
                }
                string strClass = (string)root.Attribute(XName.Get("Class", XamlNs));
                int iDot = strClass?.LastIndexOf('.') ?? -1;
                if (iDot < 0)
                {
                    return;
                }
                string strNamespace = strClass.Substring(0, iDot);
                string strName = strClass.Substring(iDot + 1);
                m_Self = m_Compilation.GetTypeByMetadataName(strClass);
                if (m_Self == null)
                {
                    // No code-behind in the build (left out with Compile Remove): a lone partial would not compile.
                    return;
                }
                bool bApp = root.Name.LocalName == "Application";

                Walk(root, true, false, bApp);

                string strPath = PackagePath(file, options);
                var src = new StringBuilder();
                src.AppendLine("// <auto-generated>XamlGlue, from " + strPath + "</auto-generated>");
                src.AppendLine("namespace " + strNamespace).AppendLine("{");
                src.AppendLine("    partial class " + strName + " : " + Connector + ", " + Connector + "2").AppendLine("    {");
                src.Append(m_Fields);
                src.AppendLine("        private bool _contentLoaded;").AppendLine();
                src.AppendLine("        public void InitializeComponent()").AppendLine("        {");
                src.AppendLine("            if (_contentLoaded)").AppendLine("            {");
                src.AppendLine("                return;").AppendLine("            }");
                src.AppendLine("            _contentLoaded = true;");
                src.AppendLine("            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri(\"ms-appx:///"
                    + strPath + "\"));");
                src.Append(m_Init).AppendLine("        }").AppendLine();
                src.AppendLine("        public void Connect(int connectionId, object target)").AppendLine("        {");
                if (m_Connect.Length > 0)
                {
                    src.AppendLine("            switch (connectionId)").AppendLine("            {");
                    src.Append(m_Connect).AppendLine("            }");
                }
                src.AppendLine("        }").AppendLine();
                src.AppendLine("        public " + Connector + " GetBindingConnector(int connectionId, object target)");
                src.AppendLine("        {").AppendLine("            return null;").AppendLine("        }");
                if (bApp)
                {
                    src.AppendLine().AppendLine("#if !DISABLE_XAML_GENERATED_MAIN");
                    src.AppendLine("        static void Main(string[] args) => global::Windows.UI.Xaml.Application.Start(p => new "
                        + strName + "());");
                    src.AppendLine("#endif");
                }
                src.AppendLine("    }").AppendLine("}");
                m_Context.AddSource(strClass + ".g.cs", src.ToString());
            }

            /// <summary>
            /// The .xaml's path in the package: relative to the project directory, with forward slashes.
            /// </summary>
            private static string PackagePath(AdditionalText file, AnalyzerConfigOptionsProvider options)
            {
                string strPath = file.Path.Replace('\\', '/');
                if (options.GlobalOptions.TryGetValue("build_property.projectdir", out string strDir) && strDir.Length > 0)
                {
                    strDir = strDir.Replace('\\', '/').TrimEnd('/') + "/";
                    if (strPath.StartsWith(strDir, StringComparison.OrdinalIgnoreCase))
                    {
                        return strPath.Substring(strDir.Length);
                    }
                }
                return strPath.Substring(strPath.LastIndexOf('/') + 1);
            }

            private void Walk(XElement element, bool bRoot, bool bInTemplate, bool bApp)
            {
                string strLocal = element.Name.LocalName;
                if (strLocal.Contains("."))
                {
                    // Property element (<Grid.RowDefinitions>): its children are the objects.
                    foreach (XElement child in element.Elements())
                    {
                        Walk(child, false, bInTemplate, bApp);
                    }
                    return;
                }
                INamedTypeSymbol type = Resolve(element.Name);
                string strType = type?.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                string strName = (string)element.Attribute(XName.Get("Name", XamlNs)) ?? (string)element.Attribute("Name");
                string strTarget = null;
                if (bRoot)
                {
                    strTarget = "this";
                }
                else if (!bInTemplate && !bApp && SyntaxFacts.IsValidIdentifier(strName) && m_Names.Add(strName))
                {
                    if (type == null)
                    {
                        m_Context.ReportDiagnostic(Diagnostic.Create(s_Unresolved, Location.None, m_strFile, element.Name, strName));
                        strType = "global::Windows.UI.Xaml.DependencyObject";
                    }
                    string strModifier = ((string)element.Attribute(XName.Get("FieldModifier", XamlNs)))?.ToLowerInvariant() ?? "private";
                    m_Fields.AppendLine("        " + strModifier + " " + strType + " " + strName + ";");
                    m_Init.AppendLine("            this." + strName + " = (" + strType + ")this.FindName(\"" + strName + "\");");
                    strTarget = "this." + strName;
                }

                var hooks = new List<string>();
                var handlers = new List<string>();
                foreach (XAttribute attr in element.Attributes())
                {
                    string strHandler = attr.Value.Trim();
                    if (attr.Name.NamespaceName.Length > 0 || attr.Name.LocalName.Contains(".") || type == null
                        || !SyntaxFacts.IsValidIdentifier(strHandler))
                    {
                        continue;
                    }
                    IEventSymbol ev = FindEvent(type, attr.Name.LocalName);
                    if (ev == null)
                    {
                        continue;
                    }
                    if (!Fits(strHandler, ev))
                    {
                        m_Context.ReportDiagnostic(Diagnostic.Create(s_Unhooked, Location.None, m_strFile, attr.Name,
                            strHandler, m_Self.ToDisplayString()));
                        continue;
                    }
                    hooks.Add("." + ev.Name + " += this." + strHandler + ";");
                    handlers.Add(attr.Name + "=\"" + strHandler + "\"");
                }
                if (hooks.Count > 0 && strTarget != null)
                {
                    hooks.ForEach(h => m_Init.AppendLine("            " + strTarget + h));
                }
                else if (hooks.Count > 0 && !int.TryParse((string)element.Attribute(XName.Get("ConnectionId", XamlNs)), out _))
                {
                    m_Context.ReportDiagnostic(Diagnostic.Create(s_NoConnectionId, Location.None, m_strFile, strLocal, string.Join(" ", handlers)));
                }
                else if (hooks.Count > 0)
                {
                    m_Connect.AppendLine("                case " + (string)element.Attribute(XName.Get("ConnectionId", XamlNs)) + ":");
                    hooks.ForEach(h => m_Connect.AppendLine("                    ((" + strType + ")target)" + h));
                    m_Connect.AppendLine("                    break;");
                }

                bool bChildrenInTemplate = bInTemplate || (element.Name.NamespaceName == PresentationNs && s_Templates.Contains(strLocal));
                foreach (XElement child in element.Elements())
                {
                    Walk(child, false, bChildrenInTemplate, bApp);
                }
            }

            /// <summary>
            /// The type an element names: the default namespace tries the Windows.UI.Xaml namespaces in order,
            /// a using: prefix names its namespace, x: names System types (x:String).
            /// </summary>
            private INamedTypeSymbol Resolve(XName name)
            {
                string strNs = name.NamespaceName;
                if (strNs == PresentationNs)
                {
                    return s_DefaultNamespaces.Select(n => m_Compilation.GetTypeByMetadataName(n + "." + name.LocalName))
                        .FirstOrDefault(t => t != null);
                }
                if (strNs.StartsWith("using:", StringComparison.Ordinal))
                {
                    return m_Compilation.GetTypeByMetadataName(strNs.Substring(6) + "." + name.LocalName);
                }
                return strNs == XamlNs ? m_Compilation.GetTypeByMetadataName("System." + name.LocalName) : null;
            }

            private static IEventSymbol FindEvent(INamedTypeSymbol type, string strName)
            {
                for (INamedTypeSymbol t = type; t != null; t = t.BaseType)
                {
                    IEventSymbol ev = t.GetMembers(strName).OfType<IEventSymbol>().FirstOrDefault();
                    if (ev != null)
                    {
                        return ev;
                    }
                }
                return null;
            }

            /// <summary>
            /// Whether an instance method of the x:Class named strMethod converts to the event's delegate.
            /// </summary>
            private bool Fits(string strMethod, IEventSymbol ev)
            {
                IMethodSymbol invoke = (ev.Type as INamedTypeSymbol)?.DelegateInvokeMethod;
                for (INamedTypeSymbol t = m_Self; t != null && invoke != null; t = t.BaseType)
                {
                    foreach (IMethodSymbol m in t.GetMembers(strMethod).OfType<IMethodSymbol>())
                    {
                        if (!m.IsStatic && m.ReturnsVoid == invoke.ReturnsVoid && m.Parameters.Length == invoke.Parameters.Length
                            && m.Parameters.Select((p, i) => m_Compilation.ClassifyCommonConversion(invoke.Parameters[i].Type, p.Type))
                                .All(c => c.IsIdentity || (c.IsImplicit && c.IsReference)))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }
}
