/*
 * Checks that FileInsertionSettings come back unchanged after an XML save and reload, and that a
 * new profile saves a download object. It also checks that validation reports its type objects'
 * messages, how ContentSettings matches file names, and how a download script travels with a
 * copied rule. Describe flattens a settings object into one pipe-joined string, so a round trip
 * compares with a single equality. xUnit builds a new instance for each test and disposes it
 * afterward, so Dispose undoes any change a test makes to the process-wide
 * Global.ExecutingAssembly.
 */
using CEActFileInsertion.Settings;
using CECommon;
using CEScripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xunit;

namespace CEActFileInsertion.Tests
{
    public class SettingsTests : IDisposable
    {
        public void Dispose()
        {
            // Resetting to Runtime here stops a Designer value set by a Validate case from leaking
            // into later tests.
            Global.ExecutingAssembly = ExecutingAssembly.Runtime;
        }

        private static string Describe(FileInsertionSettings s)
        {
            // The as casts give null for type objects of the kinds that are not selected, so their
            // fields join as empty strings. For example, a Fixed profile ends with empty
            // DocumentTypeName, RemoveOriginalDoc and ExtractionFieldName parts.
            FileInsertionTypeDuplicate duplicate = s.FileInsertionTypeObject as FileInsertionTypeDuplicate;
            return string.Join("|", s.FileInsertionType, s.InsertLocation, s.Proxy, s.DownloadType, s.ProjectId, (s.DownloadTypeObject as DownloadTypeScript)?.ScriptClass,
                string.Join(";", (s.FileInsertionTypeObject as FileInsertionTypeFixed)?.Files ?? new List<string>()), duplicate?.DocumentTypeName, duplicate?.RemoveOriginalDoc,
                (s.FileInsertionTypeObject as FileInsertionTypeField)?.ExtractionFieldName);
        }

        [Theory]
        [InlineData(FileInsertionTypes.Fixed)]
        [InlineData(FileInsertionTypes.ExtractionField)]
        [InlineData(FileInsertionTypes.Duplicate)]
        public void SaveAndLoad_GivesBackTheProfile(FileInsertionTypes type)
        {
            // The next line casts without ?., so setting DownloadType to Script must leave a
            // DownloadTypeScript in DownloadTypeObject. Otherwise the test throws before it saves.
            FileInsertionSettings saved = new FileInsertionSettings() { FileInsertionType = type, InsertLocation = InsertLocations.AfterEveryDoc, Proxy = "http://127.0.0.1:3128/", DownloadType = DownloadTypes.Script, ProjectId = Guid.NewGuid() };
            (saved.DownloadTypeObject as DownloadTypeScript).ScriptClass = "Fetch";
            (saved.FileInsertionTypeObject as FileInsertionTypeFixed)?.Files.AddRange(new string[] { "a.pdf", "b%20c.pdf" });
            (saved.FileInsertionTypeObject as FileInsertionTypeField)?.ExtractionFieldName = "Attach";
            (saved.FileInsertionTypeObject as FileInsertionTypeDuplicate)?.DocumentTypeName = "Invoice";
            (saved.FileInsertionTypeObject as FileInsertionTypeDuplicate)?.RemoveOriginalDoc = true;

            XmlDocument xml = new XmlDocument();
            // Parsing the saved element's OuterXml into a fresh document makes the load read
            // serialized text rather than the original nodes.
            xml.LoadXml(saved.SaveToXml(new XmlDocument()).OuterXml);
            FileInsertionSettings loaded = (FileInsertionSettings)new FileInsertionSettings().LoadFromXml(xml.DocumentElement, false);

            Assert.Equal(Describe(saved), Describe(loaded));
        }

        [Fact]
        public void NewProfile_SavesWithADefaultDownloadObject()
        {
            XmlElement xe = new FileInsertionSettings().SaveToXml(new XmlDocument());

            // Even an unconfigured profile must write a DownloadTypeObject element.
            Assert.NotNull(xe.SelectSingleNode("DownloadTypeObject"));
        }

        /// <summary>
        /// Each case expects at most one message. SingleOrDefault gives null when there are none
        /// and throws if there are several. The last two cases differ only in ExecutingAssembly, so
        /// a script class missing from the solution is reported only under Designer.
        /// </summary>
        [Theory]
        [InlineData(FileInsertionTypes.ExtractionField, DownloadTypes.Default, null, ExecutingAssembly.Runtime, "Extraction field name cannot be empty")]
        [InlineData(FileInsertionTypes.Fixed, DownloadTypes.Script, "", ExecutingAssembly.Runtime, "File insertion download script class cannot be empty")]
        [InlineData(FileInsertionTypes.Fixed, DownloadTypes.Script, "NotInSolution", ExecutingAssembly.Designer, "File insertion script class is selected but cannot be found in the script solution.")]
        [InlineData(FileInsertionTypes.Fixed, DownloadTypes.Script, "NotInSolution", ExecutingAssembly.Runtime, null)]
        public void Validate_ReportsTheTypeObjectsMessages(FileInsertionTypes type, DownloadTypes downloadType, string scriptClass, ExecutingAssembly executingAssembly, string expected)
        {
            FileInsertionSettings settings = new FileInsertionSettings() { FileInsertionType = type, DownloadType = downloadType };
            (settings.DownloadTypeObject as DownloadTypeScript)?.ScriptClass = scriptClass;
            // This is set after construction and before Validate; Dispose restores it.
            Global.ExecutingAssembly = executingAssembly;

            Assert.Equal(expected, settings.Validate().Select(p => p.Message).SingleOrDefault());
        }

        [Fact]
        public void ContentSettings_ChecksSelectedFormatsAndIgnoredPatterns()
        {
            ContentSettings content = new ContentSettings();
            // By default even a pdf is rejected.
            Assert.False(content.IsValidContent("a.pdf"));

            content.UnsupportedContentLogic = UnsupportedContentLogics.Allow;
            // Under Allow, the extension check ignores case, since a.Pdf passes, while a.exe is
            // still refused.
            Assert.True(content.IsValidContent("a.Pdf"));
            Assert.False(content.IsValidContent("a.exe"));

            content.IgnoredFileFormats.Add(@".*\.tmp");
            // The upper-case name matches the lower-case pattern, and scratch.tmp.pdf does not
            // match, so a pattern must cover the whole name rather than only a part of it.
            Assert.True(content.IsIgnoredFileFormat("SCRATCH.TMP"));
            Assert.False(content.IsIgnoredFileFormat("scratch.tmp.pdf"));
        }

        [Fact]
        public void CopiedRule_PutsItsScriptBackAndRenamesIt()
        {
            // This adds a document to the shared scripting store, which is why the test assembly
            // disables parallel runs.
            Scripting.AddDocument(DownloadTypeScript.FolderName, "CopyMe", "public class CopyMe { }", false);
            DownloadTypeScript script = new DownloadTypeScript() { ScriptClass = "copyme" };

            // ScriptClass is written in lower case, yet StoreItems finds CopyMe, so the class
            // lookup ignores case.
            script.StoreItems();
            Assert.Equal("public class CopyMe { }", script.StoredScript);

            // CreateNew appends 1 to the class name and renames the class inside the stored text.
            // The new document is then read back under CopyMe1.
            script.UpdateFromStored(RulePasteLogic.CreateNew);
            Assert.Equal("copyme1", script.ScriptClass);
            Assert.Equal("public class copyme1 { }", Scripting.DocumentLoadAndGetText("CopyMe1", DownloadTypeScript.FolderName, null, false));

            script.StoredScript = "public class copyme1 { public int X; }";
            // Overwrite and ReplaceScript both write the current StoredScript into the existing
            // copyme1 document.
            script.UpdateFromStored(RulePasteLogic.Overwrite);
            Assert.Equal(script.StoredScript, Scripting.DocumentLoadAndGetText("copyme1", DownloadTypeScript.FolderName, null, false));
            script.StoredScript = "public class copyme1 { public int Y; }";
            script.UpdateFromStored(RulePasteLogic.ReplaceScript);
            Assert.Equal(script.StoredScript, Scripting.DocumentLoadAndGetText("copyme1", DownloadTypeScript.FolderName, null, false));

            script.UnStoreItems();
            Assert.Null(script.StoredScript);

            // HasScriptCnt ignores case. After ReplaceScript the old name is no longer referenced,
            // so its count drops to 0.
            Assert.Equal(1, script.HasScriptCnt("COPYME1"));
            script.ReplaceScript("COPYME1", "Renamed");
            Assert.Equal("Renamed", script.ScriptClass);
            Assert.Equal(0, script.HasScriptCnt("copyme1"));
        }
    }
}
