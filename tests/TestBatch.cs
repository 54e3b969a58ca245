/*
 * Builds a throwaway batch on disk for FileInserter tests, runs the inserter over it and records
 * its progress messages. The constructor creates a temp root with an Inserted subfolder, which it
 * sets as InsertedFilesFolder. It writes one small text file per name and adds each document to
 * both Attachments and CurrentExportDocuments. Fixed prepares settings that insert a list of
 * files, Run executes the inserter with this batch as its progress sink, and Names prints the
 * resulting document tree. The assembly attribute turns off parallel test runs, so tests sharing
 * Global.ExecutingAssembly and the scripting store never overlap.
 */
using CEActFileInsertion;
using CEActFileInsertion.Settings;
using CECommon;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CEActFileInsertion.Tests
{
    /// <summary>
    /// A batch as the host hands it to FileInserter: documents in a folder of their own and an empty
    /// InsertedFilesFolder; progress messages are kept.
    /// </summary>
    public class TestBatch : IProgress<ProgressMessage>
    {
        public TestBatch(params string[] docNames)
        {
            // The prefix plus a generated suffix gives each batch its own folder.
            this.Root = Directory.CreateTempSubdirectory("ceactfi").FullName;
            this.Process = new DocumentProcess() { InsertedFilesFolder = Directory.CreateDirectory(Path.Combine(this.Root, "Inserted")).FullName };

            foreach (string name in docNames)
            {
                // The same instance goes into both lists, so a change made through one list shows
                // in the other.
                WorkflowDocument doc = new WorkflowDocument(name, this.MakeFile(name));
                this.Process.Attachments.Add(doc);
                this.Process.CurrentExportDocuments.Add(doc);
            }
        }

        public string Root { get; }
        public DocumentProcess Process { get; }
        public List<string> Messages { get; } = new List<string>();

        public string MakeFile(string name)
        {
            string path = Path.Combine(this.Root, name);
            // The text includes the name, so every file's content differs.
            File.WriteAllText(path, "content of " + name);
            return path;
        }

        public string MakeZip(string name, params string[] entries)
        {
            string path = Path.Combine(this.Root, name);
            File.WriteAllBytes(path, Zip(entries));
            return path;
        }

        public static byte[] Zip(params string[] entries)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create))
                {
                    foreach (string entry in entries)
                    {
                        using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                        {
                            writer.Write("content of " + entry);
                        }
                    }
                }

                // ToArray runs only after the ZipArchive is disposed, because the archive writes
                // its central directory on dispose. MemoryStream.ToArray still works once the
                // stream is closed.
                return ms.ToArray();
            }
        }

        public static FileInsertionSettings Fixed(InsertLocations location, params string[] files)
        {
            // The cast below has no ?., so a new settings object must default to a
            // FileInsertionTypeFixed type object.
            FileInsertionSettings settings = new FileInsertionSettings() { InsertLocation = location };
            (settings.FileInsertionTypeObject as FileInsertionTypeFixed).Files.AddRange(files);
            return settings;
        }

        public void Run(FileInsertionSettings settings)
        {
            new FileInserter(this, 1, CancellationToken.None).Execute(this.Process, settings, null);
        }

        public string Names()
        {
            return Names(this.Process.Attachments);
        }

        private static string Names(List<WorkflowDocument> docs)
        {
            // Children are nested in parentheses, recursively. For example, "a.pdf b.zip(x.pdf
            // y.pdf)" means b.zip holds two children.
            return string.Join(" ", docs.Select(p => p.Name + (p.Children.Any() ? "(" + Names(p.Children) + ")" : "")));
        }

        public void Report(ProgressMessage value)
        {
            // Only the message text is kept.
            this.Messages.Add(value.Message);
        }
    }
}
