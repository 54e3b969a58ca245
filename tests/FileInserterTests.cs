/*
 * Checks fixed-list insertion of local files: a path with %20 for a space is decoded, copied
 * straight into the inserted files folder and marked as downloaded, and a missing file stops the
 * run with its path in the message.
 */
using CEActFileInsertion.Settings;
using CECommon.Structures;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CEActFileInsertion.Tests
{
    public class FileInserterTests
    {
        [Fact]
        public void FixedList_CopiesDecodedLocalFilesIntoTheBatch()
        {
            TestBatch batch = new TestBatch("doc.pdf");
            string file = batch.MakeFile("cover page.txt");

            // cover%20page.txt must come out as cover page.txt, in both the name and the file.
            batch.Run(TestBatch.Fixed(InsertLocations.EndBatch, file.Replace(" ", "%20")));

            Assert.Equal("doc.pdf cover page.txt", batch.Names());
            WorkflowDocument inserted = batch.Process.Attachments[1];
            Assert.Equal(OriginTypes.Downloaded, inserted.OriginType);
            Assert.Equal(batch.Process.InsertedFilesFolder, Path.GetDirectoryName(inserted.Media[0].FileName));
            Assert.Equal("content of cover page.txt", File.ReadAllText(inserted.Media[0].FileName));
        }

        [Fact]
        public void FixedList_MissingFile_Fails()
        {
            TestBatch batch = new TestBatch("doc.pdf");

            Exception ex = Assert.Throws<Exception>(() => batch.Run(TestBatch.Fixed(InsertLocations.EndBatch, "/nowhere/missing.pdf")));

            Assert.Equal("File not found: /nowhere/missing.pdf", ex.Message);
        }
    }
}
