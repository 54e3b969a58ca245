// Stand-in for the host's library CEScripting: the project's scripting solution, C# documents by
// folder and class name, compiled with Roslyn into an assembly whose name holds the project's id.
using CEScriptObjects;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CEScripting
{
    public static class Scripting
    {
        private static readonly Dictionary<string, (string Folder, string Text)> documents = new Dictionary<string, (string Folder, string Text)>(StringComparer.OrdinalIgnoreCase);

        public static Guid ProjectId { get; set; }

        public static bool ClassNameExists(string className)
        {
            return className != null && documents.ContainsKey(className);
        }

        /// <summary>
        /// The text of the class's document, or defaultText when the solution lacks it; with anyFolder
        /// false, the document must lie in folder.
        /// </summary>
        public static string DocumentLoadAndGetText(string className, string folder, string defaultText, bool anyFolder)
        {
            if (ClassNameExists(className) && (anyFolder || documents[className].Folder == folder))
            {
                return documents[className].Text;
            }

            return defaultText;
        }

        /// <summary>
        /// Adds or overwrites the document; with rename, a taken class name becomes a free one, in the
        /// text as well. Returns the class name used.
        /// </summary>
        public static string AddDocument(string folder, string className, string text, bool rename)
        {
            string name = className;

            if (rename)
            {
                for (int i = 1; ClassNameExists(name); i++)
                {
                    name = className + i;
                }

                text = Regex.Replace(text, @"\b" + Regex.Escape(className) + @"\b", name, RegexOptions.IgnoreCase);
            }

            documents[name] = (folder, text);

            return name;
        }

        public static void OverwriteDocument(string folder, string className, string text)
        {
            documents[className] = (folder, text);
        }

        public static Task<Assembly> GetCompilationAssembly(CancellationToken ct)
        {
            return Task.Run(() =>
            {
                IEnumerable<SyntaxTree> trees = documents.Select(p => CSharpSyntaxTree.ParseText(p.Value.Text, path: p.Key + ".cs", cancellationToken: ct));
                IEnumerable<MetadataReference> references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                    .Append(typeof(FileInsertionDownloadScriptBase).Assembly.Location).Distinct().Select(p => MetadataReference.CreateFromFile(p));

                CSharpCompilation compilation = CSharpCompilation.Create("Scripting_" + ProjectId, trees, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

                using (MemoryStream ms = new MemoryStream())
                {
                    EmitResult result = compilation.Emit(ms, cancellationToken: ct);
                    if (!result.Success)
                    {
                        throw new Exception("Scripting solution does not compile: " + string.Join(Environment.NewLine, result.Diagnostics.Where(p => p.Severity == DiagnosticSeverity.Error)));
                    }

                    return Assembly.Load(ms.ToArray());
                }
            }, ct);
        }
    }
}
