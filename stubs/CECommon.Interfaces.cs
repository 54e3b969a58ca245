// Stand-in for the host's library CECommon.Interfaces: the host is not to be had, so this holds only
// the interfaces and members that the activity calls.
using CECommon.Settings;
using CECommon.Structures;
using System.Collections.Generic;

namespace CECommon.Interfaces
{
    public interface IActivity
    {
        bool Execute(IDocumentProcess docProcess, SettingsProfile settings, IFieldPopulator pop);
    }

    public interface IFieldPopulator
    {
    }

    public interface ISettingsObject
    {
    }

    public interface IBaseContentSettings
    {
        bool IsIgnoredFileFormat(string sFileName);
    }

    public interface IExtractionResult
    {
        ExtractionField ExtractionField { get; }
        string Value { get; }
    }

    public interface IDocumentProcess
    {
        List<WorkflowDocument> Attachments { get; }
        List<WorkflowDocument> CurrentExportDocuments { get; }
        ExtractionResults ExtractionResults { get; }
        string InsertedFilesFolder { get; }

        void FlattenDocumentStructure();
        void UpdateMediaNames(WorkflowDocument doc, string oldFileName, string newFileName);
    }
}
