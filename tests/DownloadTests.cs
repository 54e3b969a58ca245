/*
 * Checks downloading of the fixed list's URLs: plain HTTP from a LocalServer, also through a
 * proxy, refusal of URLs without a usable file name, downloads by a scripting solution class, and
 * zip unpacking. xUnit makes a new instance for each test, so each test gets its own server and
 * one-document batch. Dispose stops the server and resets Global.ExecutingAssembly, which the
 * script tests change.
 */
using CEActFileInsertion.Settings;
using CECommon;
using CECommon.Structures;
using CEScripting;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

namespace CEActFileInsertion.Tests
{
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// Fetches the URL with HttpClient into storeFileName and returns the path's last segment
        /// as the name, so a URL ending in /scan.pdf gives scan.pdf.
        /// </summary>
        private const string DownloadScript = @"
public class LocalDownload : CEScriptObjects.FileInsertionDownloadScriptBase
{
    public override string DownloadFile(string url, string storeFileName)
    {
        System.IO.File.WriteAllBytes(storeFileName, new System.Net.Http.HttpClient().GetByteArrayAsync(url).Result);
        return System.IO.Path.GetFileName(new System.Uri(url).LocalPath);
    }
}";

        /// <summary>
        /// Targets ending in .zip get a zip of a.pdf and skip.tmp; all other targets get the text
        /// served plus the target, so /report.pdf?id=7 is answered with served /report.pdf?id=7.
        /// </summary>
        private readonly LocalServer server = new LocalServer(target => target.EndsWith(".zip") ? TestBatch.Zip("a.pdf", "skip.tmp") : Encoding.UTF8.GetBytes("served " + target));
        private readonly TestBatch batch = new TestBatch("doc.pdf");

        public void Dispose()
        {
            this.server.Dispose();
            Global.ExecutingAssembly = ExecutingAssembly.Runtime;
        }

        private FileInsertionSettings Settings(string file, DownloadTypes downloadType = DownloadTypes.Default)
        {
            FileInsertionSettings settings = TestBatch.Fixed(InsertLocations.EndBatch, file);
            settings.DownloadType = downloadType;
            settings.ProjectId = Guid.NewGuid();
            // The .tmp pattern leaves skip.tmp out in the zip tests; the script class is then set
            // as localdownload while the script declares LocalDownload, so the class lookup must
            // ignore case.
            settings.ContentSettings.IgnoredFileFormats.Add(@".*\.tmp");
            (settings.DownloadTypeObject as DownloadTypeScript)?.ScriptClass = "localdownload";
            return settings;
        }

        /// <summary>
        /// The batch starts with doc.pdf alone, so the inserted document is the second attachment;
        /// its medium must lie under the inserted files folder and hold the served content.
        /// </summary>
        private void AssertInserted(string expectedNames, string expectedContent)
        {
            Assert.Equal(expectedNames, this.batch.Names());
            WorkflowDocument inserted = this.batch.Process.Attachments[1];
            Assert.Equal(OriginTypes.Downloaded, inserted.OriginType);
            Assert.StartsWith(this.batch.Process.InsertedFilesFolder, inserted.Media[0].FileName);
            Assert.Equal(expectedContent, File.ReadAllText(inserted.Media[0].FileName));
        }

        [Theory]
        [InlineData("report.pdf")]
        [InlineData("report.pdf?id=7")]
        public void PlainDownload_InsertsTheServedFile(string name)
        {
            // The query string reaches the server but not the name: report.pdf?id=7 inserts
            // report.pdf.
            this.batch.Run(this.Settings(this.server.Url + name));

            this.AssertInserted("doc.pdf report.pdf", "served /" + name);
        }

        [Fact]
        public void PlainDownload_GoesThroughTheProxy()
        {
            // A proxied request line carries the absolute URL, which the proxy fetches itself; its
            // single entry shows that one request went through it.
            using (LocalServer proxy = new LocalServer(target => new HttpClient().GetByteArrayAsync(target).Result))
            {
                FileInsertionSettings settings = this.Settings(this.server.Url + "report.pdf");
                settings.Proxy = proxy.Url;

                this.batch.Run(settings);

                Assert.Equal(this.server.Url + "report.pdf", proxy.Requests.Single());
                this.AssertInserted("doc.pdf report.pdf", "served /report.pdf");
            }
        }

        [Theory]
        [InlineData("report")]
        [InlineData("report.exe")]
        public void PlainDownload_UrlWithoutSupportedFile_Fails(string name)
        {
            // The URL is refused before any request, as the server's empty request list shows.
            Exception ex = Assert.Throws<Exception>(() => this.batch.Run(this.Settings(this.server.Url + name)));

            Assert.Equal("Url is not valid or does not contain a file name: " + this.server.Url + name, ex.Message);
            Assert.Empty(this.server.Requests);
        }

        [Theory]
        [InlineData(ExecutingAssembly.Runtime)]
        [InlineData(ExecutingAssembly.Designer)]
        public void ScriptDownload_RunsTheScriptingSolutionsClass(ExecutingAssembly executingAssembly)
        {
            FileInsertionSettings settings = this.Settings(this.server.Url + "scan.pdf", DownloadTypes.Script);
            Scripting.AddDocument(DownloadTypeScript.FolderName, "LocalDownload", DownloadScript, false);
            Scripting.ProjectId = settings.ProjectId;
            Global.ExecutingAssembly = executingAssembly;
            // Only the runtime case compiles the solution beforehand; the designer case must find
            // the class without that step.
            if (executingAssembly == ExecutingAssembly.Runtime)
            {
                Scripting.GetCompilationAssembly(CancellationToken.None).Wait();
            }

            this.batch.Run(settings);

            this.AssertInserted("doc.pdf scan.pdf", "served /scan.pdf");
        }

        [Fact]
        public void ScriptDownload_ClassOrAssemblyMissing_Fails()
        {
            FileInsertionSettings settings = this.Settings(this.server.Url + "scan.pdf", DownloadTypes.Script);

            // The project id from Settings is new, so no assembly compiled by an earlier test
            // matches it.
            Exception ex = Assert.Throws<Exception>(() => this.batch.Run(settings));
            Assert.Equal("Scripting assembly was not loaded", ex.Message);

            Scripting.ProjectId = settings.ProjectId;
            Scripting.GetCompilationAssembly(CancellationToken.None).Wait();
            (settings.DownloadTypeObject as DownloadTypeScript).ScriptClass = "NoSuchScript";
            // After compiling for this id, only the unknown class name is left to fail.
            ex = Assert.Throws<Exception>(() => this.batch.Run(settings));
            Assert.Equal("Script download 'NoSuchScript' has no corresponding class in scripting solution", ex.Message);
        }

        [Theory]
        [InlineData(DownloadTypes.Default, true)]
        [InlineData(DownloadTypes.Script, true)]
        [InlineData(DownloadTypes.Default, false)]
        public void Zip_IsUnpackedInTheBatchAndIgnoredFormatsLeftOut(DownloadTypes downloadType, bool downloaded)
        {
            // The zip comes from the server, by plain or script download, or from a local file; in
            // each case only a.pdf is inserted.
            FileInsertionSettings settings = this.Settings(downloaded ? this.server.Url + "docs.zip" : this.batch.MakeZip("docs.zip", "a.pdf", "skip.tmp"), downloadType);
            Scripting.AddDocument(DownloadTypeScript.FolderName, "LocalDownload", DownloadScript, false);
            Scripting.ProjectId = settings.ProjectId;
            Scripting.GetCompilationAssembly(CancellationToken.None).Wait();

            this.batch.Run(settings);

            this.AssertInserted("doc.pdf a.pdf", "content of a.pdf");
        }
    }
}
