/*
 * Enumerations for insertion type, insert location and download method. Their integer values are
 * what the settings XML stores, so renumbering would change the meaning of saved profiles. The
 * Description attributes hold readable labels.
 */
using System.ComponentModel;

namespace CEActFileInsertion.Settings
{
    public enum FileInsertionTypes
    {
        Fixed = 0,
        ExtractionField = 1,
        Duplicate = 2,
    }

    public enum InsertLocations
    {
        [Description("Before first document")]
        Start = 0,

        [Description("After last document")]
        End = 1,

        [Description("Before every document")]
        BeforeEveryDoc = 2,

        [Description("After every document")]
        AfterEveryDoc = 3,

        [Description("First in batch")]
        StartBatch = 4,

        [Description("Last in batch")]
        EndBatch = 5
    }

    public enum DownloadTypes
    {
        [Description("Default")]
        Default = 0,

        [Description("Script")]
        Script = 1
    }

}
