// Does the host's part for the activity:
//   dotnet run --project example -- PROFILE.xml FILE... [Field=Value]... [Script.cs]...
using CEActFileInsertion;
using CEActFileInsertion.Settings;
using CECommon;
using CECommon.Structures;
using CEScripting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace Example
{
    public class ConsoleProgress : IProgress<ProgressMessage>
    {
        public void Report(ProgressMessage value)
        {
            Console.WriteLine("  progress: " + value.Message);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Returns 2 when no arguments are given, 1 when compiling or inserting throws, and 0 after
        /// printing the batch.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: PROFILE.xml FILE... [Field=Value]... [Script.cs]...");
                return 2;
            }

            XmlDocument xml = new XmlDocument();
            xml.Load(args[0]);
            FileInsertionSettings settings = new FileInsertionSettings();
            settings.LoadFromXml(xml.DocumentElement, true);
            Console.WriteLine("Profile: " + settings.FileInsertionType + " at " + settings.InsertLocation + ", download " + settings.DownloadType);
            // Validate problems are only printed; the run goes on regardless.
            settings.Validate().ForEach(p => Console.WriteLine("Validate: " + p.Message));

            // A new Guid in N format gives each run its own temporary folder for the inserted
            // files and the batch copies.
            string root = Path.Combine(Path.GetTempPath(), "CEActFileInsertion-" + Guid.NewGuid().ToString("N"));
            DocumentProcess batch = new DocumentProcess() { InsertedFilesFolder = Path.Combine(root, "Inserted") };
            Directory.CreateDirectory(batch.InsertedFilesFolder);
            Directory.CreateDirectory(Path.Combine(root, "Batch"));

            // A .cs suffix in any case is checked first, so a=b.cs counts as a script; then an '='
            // makes a batch field, and anything else is a file.
            foreach (string arg in args.Skip(1))
            {
                if (arg.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
                {
                    Scripting.AddDocument(DownloadTypeScript.FolderName, Path.GetFileNameWithoutExtension(arg), File.ReadAllText(arg), false);
                }
                else if (arg.Contains('='))
                {
                    batch.ExtractionResults.Results.Add(new ExtractionResult(arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1)));
                }
                else
                {
                    // The batch's files are copies, as in the host's batch folder, so a run never moves the originals.
                    string batchFile = Path.Combine(root, "Batch", Path.GetFileName(arg));
                    // File.Copy does not overwrite, so two files with the same name throw here.
                    File.Copy(arg, batchFile);
                    // Each file is both an attachment and a current export document, so the
                    // insertion places its files around all of them.
                    WorkflowDocument doc = new WorkflowDocument(Path.GetFileName(arg), batchFile);
                    batch.Attachments.Add(doc);
                    batch.CurrentExportDocuments.Add(doc);
                }
            }

            // Set before compiling, as the compiled assembly's name carries the project id.
            Scripting.ProjectId = settings.ProjectId;

            try
            {
                // GetResult rethrows a compile error unwrapped, so the catch prints that error's
                // own message.
                Scripting.GetCompilationAssembly(CancellationToken.None).GetAwaiter().GetResult();
                using (FileInserter inserter = new FileInserter(new ConsoleProgress(), 1, CancellationToken.None))
                {
                    inserter.Execute(batch, settings, null);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return 1;
            }

            Console.WriteLine("Batch:");
            Print(batch.Attachments, "");
            return 0;
        }

        /// <summary>
        /// Prints depth first with path positions, so the second attachment's first child is 2.1;
        /// the tab-separated columns are position, name, media file names and origin.
        /// </summary>
        private static void Print(List<WorkflowDocument> docs, string prefix)
        {
            for (int i = 0; i < docs.Count; i++)
            {
                string position = prefix + (i + 1);
                Console.WriteLine(position + "\t" + docs[i].Name + "\t" + string.Join(", ", docs[i].Media.Select(p => p.FileName)) + "\t" + docs[i].OriginType);
                Print(docs[i].Children, position + ".");
            }
        }
    }
}
