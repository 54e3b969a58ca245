// Stand-in for the host's library CECommon: progress and validation messages, settings loading, enum
// helpers, file formats, the deep copy and the zip extractor, with the members the activity calls.
using CECommon.Interfaces;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

namespace CECommon
{
    public enum ProgressTypes
    {
        Message,
        BatchUpdate
    }

    public class ProgressMessage
    {
        public ProgressMessage(string message, int processId = 0, ProgressTypes progressType = ProgressTypes.Message)
        {
            this.Message = message;
            this.ProcessId = processId;
            this.ProgressType = progressType;
        }

        public string Message { get; }
        public int ProcessId { get; }
        public ProgressTypes ProgressType { get; }
    }

    public class ValidateResult
    {
        public ValidateResult(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }

    public enum RulePasteLogic
    {
        Overwrite,
        CreateNew,
        ReplaceScript
    }

    public enum ExecutingAssembly
    {
        Runtime,
        Designer
    }

    public static class Global
    {
        public static ExecutingAssembly ExecutingAssembly { get; set; } = ExecutingAssembly.Runtime;
    }

    public enum SupportedFileFormats
    {
        PDF, TIF, TIFF, JPG, JPEG, PNG, BMP, GIF, TXT, RTF, DOC, DOCX, XLS, XLSX, CSV, XML, HTML, MSG, EML
    }

    public enum ZipFileFormats
    {
        [Description("zip")]
        Zip
    }

    public enum UnsupportedContentLogics
    {
        ImportWithoutContent,
        Allow,
        Move
    }

    public enum ZipFileHandling
    {
        UnzipOriginalFileAndAdditionalFiles
    }

    public static class SettingsLoader
    {
        public static string LoadString(XmlNode parent, string name, bool optional)
        {
            XmlNode xn = parent.SelectSingleNode(name);

            if (xn == null)
            {
                if (optional)
                {
                    return null;
                }

                throw new Exception("Setting '" + name + "' is missing in " + parent.Name);
            }

            return xn.InnerText;
        }

        public static int LoadInteger(XmlNode parent, string name, bool optional)
        {
            string s = LoadString(parent, name, optional);
            return s == null ? 0 : int.Parse(s, CultureInfo.InvariantCulture);
        }

        public static bool LoadBoolean(XmlNode parent, string name, bool optional)
        {
            string s = LoadString(parent, name, optional);
            return s != null && bool.Parse(s);
        }
    }

    public static class EnumHelper
    {
        public static List<string> GetAllValues<T>() where T : struct, Enum
        {
            return Enum.GetNames<T>().ToList();
        }

        public static List<KeyValuePair<T, string>> GetAllValuesAndDescriptions<T>() where T : struct, Enum
        {
            return Enum.GetValues<T>().Select(p => new KeyValuePair<T, string>(p, typeof(T).GetField(p.ToString()).GetCustomAttribute<DescriptionAttribute>()?.Description ?? p.ToString())).ToList();
        }
    }

    public static class ObjectCopier
    {
        public static T Clone<T>(T source)
        {
            AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
#pragma warning disable SYSLIB0011
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
#pragma warning restore SYSLIB0011
        }
    }

    public class ZipExtractor
    {
        private IProgress<ProgressMessage> progress;
        private int processId;

        public ZipExtractor(IProgress<ProgressMessage> progress, int processId)
        {
            this.progress = progress;
            this.processId = processId;
        }

        public void ExtractZip(string zipFile, string targetFolder, IBaseContentSettings contentSettings, WorkflowDocument docInfo)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries.Where(p => p.Name.Length > 0))
                {
                    if (contentSettings.IsIgnoredFileFormat(entry.Name))
                    {
                        this.progress.Report(new ProgressMessage("Ignored file in zip: " + entry.FullName, this.processId));
                        continue;
                    }

                    string target = Path.Combine(targetFolder, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);

                    docInfo.ExportDocuments.Add(new WorkflowDocument(entry.Name, target));
                }
            }
        }
    }
}
