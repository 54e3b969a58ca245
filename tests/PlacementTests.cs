using CEActFileInsertion.Settings;
using CECommon.Structures;
using System.IO;
using System.Linq;
using Xunit;

namespace CEActFileInsertion.Tests
{
    public class PlacementTests
    {
        [Theory]
        [InlineData(InsertLocations.Start, "flat", "A I B C D")]
        [InlineData(InsertLocations.End, "flat", "A B C I D")]
        [InlineData(InsertLocations.BeforeEveryDoc, "flat", "A I B I C D")]
        [InlineData(InsertLocations.AfterEveryDoc, "flat", "A B I C I D")]
        [InlineData(InsertLocations.StartBatch, "flat", "I A B C D")]
        [InlineData(InsertLocations.EndBatch, "flat", "A B C D I")]
        [InlineData(InsertLocations.Start, "parent", "A P(I B C) D")]
        [InlineData(InsertLocations.AfterEveryDoc, "parent", "A P(B I C I) D")]
        [InlineData(InsertLocations.StartBatch, "empty", "I")]
        [InlineData(InsertLocations.EndBatch, "empty", "I")]
        public void InsertLocation_PlacesTheFilesAroundTheCurrentExportDocuments(InsertLocations location, string layout, string expected)
        {
            // With no documents at all, both batch locations still insert I.
            TestBatch batch = layout == "empty" ? new TestBatch() : new TestBatch("A", "B", "C", "D");
            if (layout != "empty")
            {
                batch.Process.CurrentExportDocuments.RemoveAll(p => p.Name == "A" || p.Name == "D");
            }
            if (layout == "parent")
            {
                WorkflowDocument parent = new WorkflowDocument("P", batch.MakeFile("P"));
                batch.Process.CurrentExportDocuments.ForEach(p => p.Parent = parent);
                parent.Children.AddRange(batch.Process.CurrentExportDocuments);
                batch.Process.Attachments.RemoveAll(p => p.Parent != null);
                batch.Process.Attachments.Insert(1, parent);
            }

            batch.Run(TestBatch.Fixed(location, batch.MakeFile("I")));

            Assert.Equal(expected, batch.Names());
        }

        [Fact]
        public void ExtractionField_InsertsEveryPipeDelimitedFile()
        {
            TestBatch batch = new TestBatch("doc.pdf");
            // Two paths joined by a pipe in one field value become two inserted documents.
            batch.Process.ExtractionResults.Results.Add(new ExtractionResult("Attach", batch.MakeFile("one.txt") + "|" + batch.MakeFile("two.txt")));
            // The field is named ATTACH in the settings and Attach in the batch, so the lookup
            // ignores case.
            FileInsertionSettings settings = new FileInsertionSettings() { FileInsertionType = FileInsertionTypes.ExtractionField, InsertLocation = InsertLocations.EndBatch };
            (settings.FileInsertionTypeObject as FileInsertionTypeField).ExtractionFieldName = "ATTACH";

            batch.Run(settings);

            Assert.Equal("doc.pdf one.txt two.txt", batch.Names());
        }

        [Theory]
        [InlineData("Missing", "Batch Extractionfield Missing does not exist and will be ignored")]
        [InlineData("Attach", null)]
        public void ExtractionField_UnknownOrEmpty_InsertsNothing(string fieldName, string message)
        {
            TestBatch batch = new TestBatch("doc.pdf");
            // An unknown field reports a message, while an empty one stays silent; neither inserts
            // anything.
            batch.Process.ExtractionResults.Results.Add(new ExtractionResult("Attach", ""));
            FileInsertionSettings settings = new FileInsertionSettings() { FileInsertionType = FileInsertionTypes.ExtractionField };
            (settings.FileInsertionTypeObject as FileInsertionTypeField).ExtractionFieldName = fieldName;

            batch.Run(settings);

            Assert.Equal("doc.pdf", batch.Names());
            Assert.Equal(message, batch.Messages.SingleOrDefault());
        }

        [Theory]
        [InlineData("invoice", true, "P other.pdf imported.pdf child_2.pdf in_1.pdf")]
        [InlineData(FileInsertionTypeDuplicate.DocumentTypeNameAllType, false, "P child_2.pdf in_1.pdf other.pdf imported.pdf P child_2.pdf in_1.pdf other.pdf")]
        public void Duplicate_CopiesTheMatchingDocumentsAndMovesUnderscoredMedia(string typeName, bool removeOriginal, string expected)
        {
            // P has no type and holds child_2.pdf; in_1.pdf and imported.pdf are invoices,
            // other.pdf is a letter, and imported.pdf is marked imported.
            TestBatch batch = new TestBatch("P", "in_1.pdf", "other.pdf", "imported.pdf");
            batch.Process.Attachments.ForEach(p => p.DocumentTypes.Add(new DocumentType() { Name = p.Name == "other.pdf" ? "Letter" : "Invoice" }));
            batch.Process.Attachments[3].OriginType = OriginTypes.Imported;
            batch.Process.Attachments[0].DocumentTypes.Clear();
            WorkflowDocument child = new WorkflowDocument("child_2.pdf", batch.MakeFile("child_2.pdf")) { Parent = batch.Process.Attachments[0] };
            child.DocumentTypes.Add(new DocumentType() { Name = "Invoice" });
            batch.Process.Attachments[0].Children.Add(child);
            FileInsertionSettings settings = new FileInsertionSettings() { FileInsertionType = FileInsertionTypes.Duplicate, InsertLocation = InsertLocations.EndBatch };
            (settings.FileInsertionTypeObject as FileInsertionTypeDuplicate).DocumentTypeName = typeName;
            (settings.FileInsertionTypeObject as FileInsertionTypeDuplicate).RemoveOriginalDoc = removeOriginal;

            batch.Run(settings);

            // No parentheses remain, so the batch comes out flat; imported.pdf is never copied,
            // the invoice type matches in any case, and with RemoveOriginalDoc the copied
            // originals are gone.
            Assert.Equal(expected, batch.Names());
            // Skips the originals that are left, three or five, so only the copies are checked for
            // the Duplicated origin.
            Assert.All(batch.Process.Attachments.Skip(removeOriginal ? 3 : 5), p => Assert.Equal(OriginTypes.Duplicated, p.OriginType));
            Assert.All(batch.Process.Attachments.SelectMany(p => p.Media), p => Assert.True(File.Exists(p.FileName), p.FileName));
            // The copy of in_1.pdf gets its own file, in_1_dup.pdf.
            Assert.EndsWith("in_1_dup.pdf", batch.Process.Attachments.Last(p => p.Name == "in_1.pdf").Media[0].FileName);
        }
    }
}
