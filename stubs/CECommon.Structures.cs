// Stand-in for the host's library CECommon.Structures: the batch's documents and the host's own batch
// (DocumentProcess), with the members that the activity, the example and the tests call.
using CECommon.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CECommon.Structures
{
    public enum OriginTypes
    {
        Original,
        Imported,
        Inserted,
        Split,
        Duplicated,
        Downloaded
    }

    [Serializable]
    public class Medium
    {
        public Medium(string fileName)
        {
            this.FileName = fileName;
        }

        public string FileName { get; set; }
    }

    [Serializable]
    public class DocumentType
    {
        public string Name { get; set; }
    }

    [Serializable]
    public class DocumentState
    {
        public enum DocumentStates
        {
            None,
            Inserted,
            ContentError
        }

        public DocumentStates State { get; set; }
    }

    [Serializable]
    public class ExtractionField
    {
        public string Name { get; set; }
    }

    [Serializable]
    public class ExtractionResult : IExtractionResult
    {
        public ExtractionResult(string name, string value)
        {
            this.ExtractionField = new ExtractionField() { Name = name };
            this.Value = value;
        }

        public ExtractionField ExtractionField { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public class ExtractionResults
    {
        public List<IExtractionResult> Results { get; set; } = new List<IExtractionResult>();
    }

    [Serializable]
    public class WorkflowDocument
    {
        public WorkflowDocument(string name, string fileName)
        {
            this.Name = name;
            this.Media.Add(new Medium(fileName));
        }

        public string Name { get; set; }
        public OriginTypes OriginType { get; set; }
        public ExtractionResults ExtractionResults { get; set; }
        public DocumentState DocumentState { get; set; } = new DocumentState();
        public List<DocumentType> DocumentTypes { get; set; } = new List<DocumentType>();
        public List<Medium> Media { get; set; } = new List<Medium>();
        public WorkflowDocument Parent { get; set; }
        public List<WorkflowDocument> Children { get; set; } = new List<WorkflowDocument>();
        public List<WorkflowDocument> ExportDocuments { get; set; } = new List<WorkflowDocument>();
    }

    public class DocumentProcess : IDocumentProcess
    {
        public List<WorkflowDocument> Attachments { get; set; } = new List<WorkflowDocument>();
        public List<WorkflowDocument> CurrentExportDocuments { get; set; } = new List<WorkflowDocument>();
        public ExtractionResults ExtractionResults { get; set; } = new ExtractionResults();
        public string InsertedFilesFolder { get; set; }

        public void FlattenDocumentStructure()
        {
            List<WorkflowDocument> flat = new List<WorkflowDocument>();
            this.AddFlat(this.Attachments, flat);

            this.Attachments.Clear();
            this.Attachments.AddRange(flat);
        }

        private void AddFlat(List<WorkflowDocument> docs, List<WorkflowDocument> flat)
        {
            foreach (WorkflowDocument wd in docs)
            {
                flat.Add(wd);
                this.AddFlat(wd.Children, flat);

                wd.Children.ForEach(p => p.Parent = null);
                wd.Children.Clear();
            }
        }

        public void UpdateMediaNames(WorkflowDocument doc, string oldFileName, string newFileName)
        {
            foreach (WorkflowDocument wd in doc == null ? this.Attachments : new List<WorkflowDocument>() { doc })
            {
                wd.Media.Where(p => p.FileName == oldFileName).ToList().ForEach(p => p.FileName = newFileName);

                wd.Children.ForEach(p => this.UpdateMediaNames(p, oldFileName, newFileName));
            }
        }
    }
}
