/*
 * Inserts extra documents into a document process's attachment tree as a workflow activity.
 * Execute takes the documents from one of three sources named in the settings: a fixed list of
 * paths or URLs, the pipe-separated value of a named extraction field, or clones of existing
 * attachments. The first two sources go through LoadFiles, which copies local files or downloads
 * URLs, directly or through a script class, into the inserted-files folder, and hands zip archives
 * to ProcessZipFile for extraction. Execute then places the documents at the batch start or end,
 * or around the current export documents, and afterwards reports any media renamed during
 * duplication through UpdateMediaNames. The progress reporter, process id and cancellation token
 * given to the constructor are shared by every step.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEActFileInsertion.Settings;
using CEScriptObjects;
using CEScripting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;

namespace CEActFileInsertion
{
    /// <summary>
    /// Keeps only the constructor's progress reporter, process id and cancellation token, none of
    /// which Execute changes; Dispose releases nothing.
    /// </summary>
    public class FileInserter : IActivity, IDisposable
    {
        /// <summary>
        /// Receives both batch-update messages and plain log messages; most of them are tagged with
        /// processId.
        /// </summary>
        IProgress<ProgressMessage> progress;
        int processId;
        /// <summary>
        /// Handed on to Scripting.GetCompilationAssembly and to each download script's
        /// CancellationToken property.
        /// </summary>
        CancellationToken ct;

        public FileInserter(IProgress<ProgressMessage> progress, int processId, CancellationToken ct) 
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }

        /// <summary>
        /// Returns true whenever it finishes; an unknown insertion type or location, a missing
        /// local file, an unusable URL or a failing download is reported by throwing instead. If
        /// the chosen source yields no documents, nothing is placed.
        /// </summary>
        public bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop)
        {
            // The settings profile is expected to be a FileInsertionSettings, and its
            // FileInsertionTypeObject and DownloadTypeObject are cast further to the class that
            // matches each enum value.
            FileInsertionSettings settings = baseSettings as FileInsertionSettings;

            List<WorkflowDocument> filesToInsert = null;

            // Holds pairs of (original path, _dup path) for media renamed in Duplicate mode; they
            // are replayed through UpdateMediaNames only after the documents have been placed.
            List<KeyValuePair<string, string>> alFilesToUndoRename = new List<KeyValuePair<string, string>>();

            switch (settings.FileInsertionType)
            {
                case FileInsertionTypes.Fixed:
                    filesToInsert = this.LoadFiles((settings.FileInsertionTypeObject as FileInsertionTypeFixed).Files, docProcess.InsertedFilesFolder, settings.ContentSettings, settings.Proxy, settings);
                    break;

                case FileInsertionTypes.ExtractionField:
                    // Field names are compared in lower case on both sides; when several results
                    // match, only the first is used.
                    IExtractionResult extr = docProcess.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.ToLower().Equals((settings.FileInsertionTypeObject as FileInsertionTypeField).ExtractionFieldName.ToLower()));

                    if (extr != null)
                    {
                        // A blank or whitespace value leaves filesToInsert null, so nothing is
                        // inserted and Execute still returns true.
                        if (!string.IsNullOrWhiteSpace(extr.Value))
                        {
                            //Multiple values are pipe delimited
                            var multipleFiles = extr.Value.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                            // Empty segments are dropped, so a value such as a.pdf||b.pdf yields
                            // two entries.
                            filesToInsert = LoadFiles(multipleFiles.ToList(), docProcess.InsertedFilesFolder, settings.ContentSettings, settings.Proxy, settings);
                        }
                    }
                    else
                    {
                        // A missing field is only reported as progress; it does not stop the
                        // activity.
                        progress.Report(new ProgressMessage("Batch Extractionfield " + (settings.FileInsertionTypeObject as FileInsertionTypeField).ExtractionFieldName + " does not exist and will be ignored"));
                    }
                    break;
                case FileInsertionTypes.Duplicate:
                    FileInsertionTypeDuplicate type = settings.FileInsertionTypeObject as FileInsertionTypeDuplicate;

                    // Called before the candidate filter below, which looks only at the top-level
                    // docProcess.Attachments.
                    docProcess.FlattenDocumentStructure();

                    // Candidates are attachments that are neither inserted nor in content error
                    // and whose origin is not imported, inserted or split. The type filter keeps
                    // everything when the name equals DocumentTypeNameAllType, otherwise any
                    // document carrying a type of that name, ignoring case. ToList takes a
                    // snapshot, so removing originals below does not disturb the selection.
                    var toDup = docProcess.Attachments.Where(p => p.DocumentState.State != DocumentState.DocumentStates.Inserted
                                                             && p.DocumentState.State != DocumentState.DocumentStates.ContentError
                                                             && p.OriginType != OriginTypes.Imported
                                                             && p.OriginType != OriginTypes.Inserted
                                                             && p.OriginType != OriginTypes.Split
                                                             && (type.DocumentTypeName.Equals(FileInsertionTypeDuplicate.DocumentTypeNameAllType) || p.DocumentTypes.Any(q => q.Name.Equals(type.DocumentTypeName, StringComparison.InvariantCultureIgnoreCase)))).ToList();

                    // Originals are removed before cloning, but the snapshot still holds them, so
                    // they can still be renamed on disk and cloned below.
                    if (type.RemoveOriginalDoc)
                    {
                        toDup.ForEach(p => docProcess.Attachments.Remove(p));
                    }

                    foreach (var currentDup in toDup)
                    {
                        foreach (Medium med in currentDup.Media)
                        {
                            // Only file names that contain an underscore and are not already
                            // marked _dup are renamed; for example scan_1.pdf becomes
                            // scan_1_dup.pdf in the same folder, while scan1.pdf and
                            // scan_1_dup.pdf are left alone.
                            if (Path.GetFileName(med.FileName).Contains("_") && !Path.GetFileName(med.FileName).Contains("_dup"))
                            {
                                //Name gets resolved to random name already without this, undo it before everything is resolved to a new name.
                                string newFilePath = Path.Combine(Path.GetDirectoryName(med.FileName), Path.GetFileNameWithoutExtension(med.FileName) + "_dup" + Path.GetExtension(med.FileName));

                                // The file moves on disk, but med.FileName is not changed here;
                                // the recorded pair is what lets UpdateMediaNames reconcile the
                                // names once placement is done.
                                File.Move(med.FileName, newFilePath);

                                alFilesToUndoRename.Add(new KeyValuePair<string, string>(med.FileName, newFilePath));
                            }
                        }
                    }

                    filesToInsert = new List<WorkflowDocument>();

                    foreach (WorkflowDocument wd in toDup)
                    {
                        filesToInsert.Add(ObjectCopier.Clone(wd));
                    }

                    // Every clone is tagged as Duplicated after cloning.
                    filesToInsert.ForEach(p => p.OriginType = OriginTypes.Duplicated);
                    break;
                default:
                    throw new Exception("Unhandled FileInsertionType: " + settings.FileInsertionType.ToString());
            }

            // A null list (unknown field or blank value) and an empty list both skip placement and
            // the rename replay.
            if (filesToInsert != null && filesToInsert.Any())
            {
                switch (settings.InsertLocation)
                {
                    //Only this location is always valid.
                    case InsertLocations.StartBatch:
                        // InsertRange at index 0 and AddRange give the same order here: either way
                        // the new documents come first in the attachments.
                        if (docProcess.Attachments.Any())
                        {
                            docProcess.Attachments.InsertRange(0, filesToInsert);
                        }
                        else
                        {
                            docProcess.Attachments.AddRange(filesToInsert);
                        }
                        break;
                    //Only this location is always valid.
                    case InsertLocations.EndBatch:
                        docProcess.Attachments.AddRange(filesToInsert);
                        break;
                    // Start inserts before the first current export document, among its parent's
                    // children when it has a parent, otherwise among the top-level attachments.
                    // With no export documents, nothing is placed.
                    case InsertLocations.Start:
                        //Is only valid after split
                        WorkflowDocument wd = docProcess.CurrentExportDocuments.FirstOrDefault();
                        if (wd != null)
                        {
                            if (wd.Parent != null)
                            {
                                int ind = wd.Parent.Children.IndexOf(wd);
                                wd.Parent.Children.InsertRange(ind, filesToInsert);
                            }
                            else
                            {
                                int ind = docProcess.Attachments.IndexOf(wd);
                                docProcess.Attachments.InsertRange(ind, filesToInsert);
                            }
                        }
                        break;
                    // Inserts directly after the last export document; for example, when it sits
                    // at index 2 of five siblings, the new documents start at index 3 and the old
                    // indexes 3 and 4 move to the end.
                    case InsertLocations.End:
                        //Is only valid after split
                        WorkflowDocument lwd = docProcess.CurrentExportDocuments.LastOrDefault();
                        if (lwd != null)
                        {
                            if (lwd.Parent != null)
                            {
                                int ind = lwd.Parent.Children.IndexOf(lwd);
                                if (ind >= lwd.Parent.Children.Count)
                                {
                                    lwd.Parent.Children.AddRange(filesToInsert);
                                }
                                else
                                {
                                    lwd.Parent.Children.InsertRange(ind + 1, filesToInsert);
                                }
                            }
                            else
                            {
                                int ind = docProcess.Attachments.IndexOf(lwd);
                                if (ind >= docProcess.Attachments.Count)
                                {
                                    docProcess.Attachments.AddRange(filesToInsert);
                                }
                                else
                                {
                                    docProcess.Attachments.InsertRange(ind + 1, filesToInsert);
                                }
                            }
                        }
                        break;
                    // Builds a fresh set of clones for each export document instead of placing
                    // filesToInsert itself; with three export documents and two loaded files, six
                    // documents are added.
                    case InsertLocations.BeforeEveryDoc:
                        foreach (var currentExp in docProcess.CurrentExportDocuments)
                        {
                            var cloned = new List<WorkflowDocument>();

                            //Make a clone of the collections so we can destroy it without affecting the original
                            foreach (WorkflowDocument toClone in filesToInsert)
                            {
                                cloned.Add(ObjectCopier.Clone(toClone));
                            }

                            if (currentExp.Parent != null)
                            {

                                // The index is looked up on every pass because documents inserted
                                // for earlier export documents shift the positions of later ones.
                                int ind = currentExp.Parent.Children.IndexOf(currentExp);
                                currentExp.Parent.Children.InsertRange(ind, cloned);

                            }
                            else
                            {

                                int ind = docProcess.Attachments.IndexOf(currentExp);
                                docProcess.Attachments.InsertRange(ind, cloned);

                            }
                        }
                        break;
                    // Uses the same per-document cloning as BeforeEveryDoc, but each set goes
                    // directly after its export document.
                    case InsertLocations.AfterEveryDoc:
                        foreach (var currentExp in docProcess.CurrentExportDocuments)
                        {
                            var cloned = new List<WorkflowDocument>();

                            //Make a clone of the collections so we can destroy it without affecting the original
                            foreach (WorkflowDocument toClone in filesToInsert)
                            {
                                cloned.Add(ObjectCopier.Clone(toClone));
                            }

                            if (currentExp.Parent != null)
                            {
                                int ind = currentExp.Parent.Children.IndexOf(currentExp);
                                if (ind >= currentExp.Parent.Children.Count)
                                {
                                    currentExp.Parent.Children.AddRange(cloned);
                                }
                                else
                                {
                                    currentExp.Parent.Children.InsertRange(ind + 1, cloned);
                                }
                            }
                            else
                            {
                                int ind = docProcess.Attachments.IndexOf(currentExp);
                                if (ind >= docProcess.Attachments.Count)
                                {
                                    docProcess.Attachments.AddRange(cloned);
                                }
                                else
                                {
                                    docProcess.Attachments.InsertRange(ind + 1, cloned);
                                }
                            }
                        }
                        break;
                    default:
                        throw new Exception("Unhandled InsertLocation: " + settings.InsertLocation.ToString());
                }

                // Replayed only after placement, once the clones are in the attachment tree; the
                // first argument is passed as null.
                foreach (var undo in alFilesToUndoRename)
                {
                    docProcess.UpdateMediaNames(null, undo.Key, undo.Value);
                }
            }

            return true;
        }

        /// <summary>
        /// Turns each entry into one or more documents stored under storePath. Entries starting
        /// with http in any case, including https, are downloaded; all others are treated as
        /// URL-encoded local paths and copied. Zip archives expand into their extracted documents,
        /// and any other file gives one document with origin Downloaded and empty extraction
        /// results. A failing entry throws and ends the whole call.
        /// </summary>
        private List<WorkflowDocument> LoadFiles(List<string> files, string storePath, IBaseContentSettings contentSettings, string sProxy, FileInsertionSettings settings)
        {
            List<WorkflowDocument> docs = new List<WorkflowDocument>();

            foreach (string file in files)
            {
                progress.Report(new ProgressMessage("Inserting file: " + file, processId, ProgressTypes.BatchUpdate));

                if (file.ToLower().StartsWith("http"))
                {
                    //Web download
                    //Create new filename for storage
                    Uri fileUri = new Uri(file);

                    string storeFileName = "";

                    // Stored names come from the number of entries already in storePath; with 4
                    // entries the next download becomes 4_dup plus its extension. Each copy adds
                    // an entry, and a zip also adds its ZT folder, so the count can rise by two.
                    int fileCounter = new DirectoryInfo(storePath).GetFileSystemInfos().Count();

                    switch (settings.DownloadType)
                    {
                        case DownloadTypes.Default:
                            // Default accepts a URL only when the extension of its path (the query
                            // is not part of LocalPath) names a supported format or a zip format
                            // description, compared without the dot and ignoring case.
                            if (EnumHelper.GetAllValues<SupportedFileFormats>().Any(p => p.ToLower().Equals(Path.GetExtension(fileUri.LocalPath).Replace(".", "").ToLower())) || //Valid main format
                                EnumHelper.GetAllValuesAndDescriptions<ZipFileFormats>().Any(p => p.Value.Equals(Path.GetExtension(fileUri.LocalPath).Replace(".", ""), StringComparison.OrdinalIgnoreCase))) //Zip format
                            {
                                string localName = Path.GetFileName(fileUri.LocalPath);

                                storeFileName = Path.Combine(storePath, fileCounter.ToString() + "_dup" + Path.GetExtension(localName));

                                using (WebClient wc = new WebClient())
                                {
                                    if(!string.IsNullOrWhiteSpace(sProxy))
                                    {
                                        // The proxy signs in with the process's default
                                        // credentials and is also used for local addresses.
                                        var wp = new WebProxy();
                                        wp.Address = new Uri(sProxy);
                                        wp.UseDefaultCredentials = true;
                                        wp.BypassProxyOnLocal = false;

                                        wc.Proxy = wp;
                                    }
                                    
                                    // WebClient.DownloadFile throws on HTTP or network errors, so
                                    // a failed download aborts LoadFiles.
                                    wc.DownloadFile(file, storeFileName);
                                }

                                // The URL's extension is tested again to choose between extracting
                                // the archive and adding a single document.
                                if (EnumHelper.GetAllValuesAndDescriptions<ZipFileFormats>().Any(p => p.Value.Equals(Path.GetExtension(fileUri.LocalPath).Replace(".", ""), StringComparison.OrdinalIgnoreCase))) //Zip format
                                {
                                    List<WorkflowDocument> zipDocs = ProcessZipFile(storeFileName, contentSettings);
                                    docs.AddRange(zipDocs);
                                }
                                else
                                {
                                    // The document's display name is the URL's file name, while
                                    // its media path is the numbered local copy.
                                    docs.Add(new WorkflowDocument(localName, storeFileName) { OriginType = OriginTypes.Downloaded, ExtractionResults = new ExtractionResults() });
                                }
                            }
                            else
                            {
                                throw new Exception("Url is not valid or does not contain a file name: " + file);
                            }
                            break;
                        case DownloadTypes.Script:
                            DownloadTypeScript settingsOptions = settings.DownloadTypeObject as DownloadTypeScript;

                            Type scrType = null;

                            // In the designer, the class is looked up in the compiled scripting
                            // assembly, waiting synchronously on the task; elsewhere it is looked
                            // up in an already loaded assembly whose full name contains the
                            // project id. Both lookups match the class name ignoring case and take
                            // the first match.
                            if (Global.ExecutingAssembly == ExecutingAssembly.Designer)
                            {
                                scrType = Scripting.GetCompilationAssembly(this.ct).Result.ExportedTypes.FirstOrDefault(p => p.Name.Equals(settingsOptions.ScriptClass, StringComparison.InvariantCultureIgnoreCase));
                            }
                            else
                            {
                                var scriptingAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(settings.ProjectId.ToString()));

                                if (scriptingAssembly == null)
                                {
                                    throw new Exception("Scripting assembly was not loaded");
                                }

                                scrType = scriptingAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(settingsOptions.ScriptClass, StringComparison.InvariantCultureIgnoreCase));
                            }

                            if (scrType == null)
                            {
                                throw new Exception("Script download '" + settingsOptions.ScriptClass + "' has no corresponding class in scripting solution");
                            }

                            Action<string> logMsg = new Action<string>(s =>
                            {
                                progress.Report(new ProgressMessage(s, processId));
                            });

                            Action<string> logInfo = new Action<string>(s =>
                            {
                                progress.Report(new ProgressMessage(s, processId, ProgressTypes.BatchUpdate));
                            });

                            // The found type must derive from FileInsertionDownloadScriptBase and
                            // have a public parameterless constructor, or CreateInstance or the
                            // cast throws.
                            FileInsertionDownloadScriptBase scr = (FileInsertionDownloadScriptBase)Activator.CreateInstance(scrType);
                            scr.LogInfo = logInfo;
                            scr.LogMsg = logMsg;
                            scr.CancellationToken = ct;

                            string ext = "";

                            // The script writes to a path without an extension, and its return
                            // value supplies the extension afterwards; with counter 7 and a return
                            // of report.zip, 7_dup is moved to 7_dup.zip and then extracted as a
                            // zip.
                            storeFileName = Path.Combine(storePath, fileCounter.ToString() + "_dup");

                            try
                            {
                                ext = scr.DownloadFile(file, storeFileName);

                                File.Move(storeFileName, storeFileName + Path.GetExtension(ext));

                                storeFileName = storeFileName + Path.GetExtension(ext);
                            }
                            catch (Exception)
                            {
                                throw;
                            }

                            if (EnumHelper.GetAllValuesAndDescriptions<ZipFileFormats>().Any(p => p.Value.Equals(Path.GetExtension(ext).Replace(".", ""), StringComparison.OrdinalIgnoreCase))) //Zip format
                            {
                                List<WorkflowDocument> zipDocs = ProcessZipFile(storeFileName, contentSettings);
                                docs.AddRange(zipDocs);
                            }
                            else
                            {
                                // The returned value also serves as the document's display name,
                                // through its file-name part.
                                docs.Add(new WorkflowDocument(Path.GetFileName(ext), storeFileName) { OriginType = OriginTypes.Downloaded, ExtractionResults = new ExtractionResults() });
                            }
                            break;
                        default:
                            throw new Exception("Unhandled download type: " + settings.DownloadType);
                    }
                }
                else
                {
                    //Local file
                    string sLocalFile = HttpUtility.UrlDecode(file);

                    if (File.Exists(sLocalFile))
                    {
                        int fileCounter = new DirectoryInfo(storePath).GetFileSystemInfos().Count();

                        // File.Copy is called without overwrite, so it throws if the numbered
                        // target already exists.
                        File.Copy(sLocalFile, Path.Combine(storePath, fileCounter.ToString() + Path.GetExtension(sLocalFile)));

                        // The zip test reads the extension of the entry before decoding, while the
                        // copy uses the decoded path.
                        if (EnumHelper.GetAllValuesAndDescriptions<ZipFileFormats>().Any(p => p.Value.Equals(Path.GetExtension(file).Replace(".", ""), StringComparison.OrdinalIgnoreCase))) //Zip format
                        {
                            List<WorkflowDocument> zipDocs = ProcessZipFile(Path.Combine(storePath, fileCounter.ToString() + Path.GetExtension(sLocalFile)), contentSettings);
                            docs.AddRange(zipDocs);
                        }
                        else
                        {
                            // The document keeps the source file's name for display, while its
                            // media path is the numbered copy.
                            docs.Add(new WorkflowDocument(Path.GetFileName(sLocalFile), Path.Combine(storePath, fileCounter.ToString() + Path.GetExtension(sLocalFile))) { OriginType = OriginTypes.Downloaded, ExtractionResults = new ExtractionResults() });
                        }
                    }
                    else
                    {
                        throw new Exception("File not found: " + sLocalFile);
                    }
                }
            }

            return docs;
        }

        /// <summary>
        /// Extracts an archive into a sibling folder named ZT plus the archive name without its
        /// extension; for example, 3_dup.zip extracts to ZT3_dup beside it. The extractor fills the
        /// export documents of a temporary WorkflowDocument that wraps the archive. Each result is
        /// then retagged as Downloaded with fresh extraction results, and that list is returned.
        /// </summary>
        public List<WorkflowDocument> ProcessZipFile(string fileName, IBaseContentSettings contentSettings)
        {
            progress.Report(new ProgressMessage("Extracting zip file: " + fileName, processId));

            string zipPath = Path.Combine(Path.GetDirectoryName(fileName), "ZT" + Path.GetFileNameWithoutExtension(fileName));

            // Directory.CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(zipPath);

            WorkflowDocument docInfo = new WorkflowDocument(fileName, fileName) { ExtractionResults = new ExtractionResults() };

            //Don't pass pop to this, that will store folders in the batch memory, which are not unique, but the importer will still start checking them off, even if they are not inputted.
            //Zips might not be present till the reimport run.
            ZipExtractor extr = new ZipExtractor(progress, processId);
            extr.ExtractZip(fileName, zipPath, contentSettings, docInfo);

            foreach (WorkflowDocument wd in docInfo.ExportDocuments)
            {
                wd.OriginType = OriginTypes.Downloaded;
                wd.ExtractionResults = new ExtractionResults();
            }

            return docInfo.ExportDocuments;
        }
        public void Dispose()
        {
        }
    }
}
