/*
 * Holds one file-insertion profile and round-trips it through XML. Each enum setter,
 * FileInsertionType and DownloadType, replaces its companion object (FileInsertionTypeObject,
 * DownloadTypeObject) with a fresh instance of the matching class. SaveToXml writes the enums as
 * integers and then appends each companion's own element. LoadFromXml must set each enum before
 * loading that companion's child node, or the loaded values would be discarded. Validate delegates
 * entirely to the two companion objects.
 */
using System.Collections.Generic;
using System.Xml;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon;
using System;

namespace CEActFileInsertion.Settings
{
    [Serializable]
    public class FileInsertionSettings : SettingsProfile
    {
        public FileInsertionSettings()
        {
            // Setting the types also creates the matching FileInsertionTypeObject and DownloadTypeObject,
            // so a new profile always has a fixed-list object and a default download object ready to edit or save.
            this.FileInsertionType = FileInsertionTypes.Fixed;
            // The field initializer already holds Default, but only the setter creates
            // DownloadTypeObject, so this assignment is still needed.
            this.DownloadType = DownloadTypes.Default;
            this.ContentSettings = new ContentSettings() { UnsupportedContentLogic = UnsupportedContentLogics.Move, ZipFileHandling = ZipFileHandling.UnzipOriginalFileAndAdditionalFiles };
        }

        public ContentSettings ContentSettings { get; set; }

        public InsertLocations InsertLocation { get; set; }

        public string Proxy { get; set; }

        /// <summary>
        /// Parses by enum name through Enum.Parse, e.g. "Duplicate" selects Duplicate and builds a
        /// new FileInsertionTypeDuplicate; an unknown name throws before the type changes.
        /// </summary>
        public string FileInsertionTypeString
        {
            get { return this.FileInsertionType.ToString(); }
            set { this.FileInsertionType = (FileInsertionTypes)Enum.Parse(typeof(FileInsertionTypes), value); }
        }

        private FileInsertionTypes fileInsertionType;
        public FileInsertionTypes FileInsertionType
        {
            get { return fileInsertionType; }
            // Every assignment, even of the current value, replaces FileInsertionTypeObject, so
            // any list or settings held by the old object are lost.
            set
            {
                fileInsertionType = value;
                switch (fileInsertionType)
                {
                    case FileInsertionTypes.ExtractionField:
                        this.FileInsertionTypeObject = new FileInsertionTypeField();
                        break;
                    case FileInsertionTypes.Fixed:
                        this.FileInsertionTypeObject = new FileInsertionTypeFixed();
                        break;
                    case FileInsertionTypes.Duplicate:
                        this.FileInsertionTypeObject = new FileInsertionTypeDuplicate();
                        break;
                    // Reached when an out-of-range integer is cast in, e.g. a stored
                    // FileInsertionType of 3; the field already holds the bad value when this
                    // throws.
                    default:
                        throw new Exception("Unknown file insertion type: " + this.fileInsertionType.ToString());
                }
            }
        }
        public ActivityProcessType FileInsertionTypeObject { get; set; }

        private DownloadTypes downloadType = DownloadTypes.Default;
        public DownloadTypes DownloadType
        {
            get { return downloadType; }
            // Same replacement rule as FileInsertionType: assigning Default or Script always
            // creates a new DownloadTypeObject.
            set
            {
                downloadType = value;
                switch (downloadType)
                {
                    case DownloadTypes.Default:
                        this.DownloadTypeObject = new DownloadTypeDefault();
                        break;
                    case DownloadTypes.Script:
                        this.DownloadTypeObject = new DownloadTypeScript();
                        break;
                    default:
                        throw new Exception("Unknown classification type: " + downloadType.ToString());
                }
            }
        }
        public DownloadTypeBase DownloadTypeObject { get; set; }
        public string DownloadTypeString
        {
            get { return this.DownloadType.ToString(); }
            set { this.DownloadType = (DownloadTypes)Enum.Parse(typeof(DownloadTypes), value); }
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = xml.CreateElement(this.GetType().FullName);
            xn = SaveBaseToXml(xml, xn);

            XmlElement xnType = xml.CreateElement("FileInsertionType");
            // Enums are stored as their integer values, e.g. Duplicate is written as "2", so the
            // numbering in the enum declarations must stay stable for saved profiles to load.
            xnType.InnerText = ((int)this.FileInsertionType).ToString();
            xn.AppendChild(xnType);

            xnType = xml.CreateElement("InsertLocation");
            xnType.InnerText = ((int)this.InsertLocation).ToString();
            xn.AppendChild(xnType);

            xnType = xml.CreateElement("Proxy");
            xnType.InnerText = this.Proxy;
            xn.AppendChild(xnType);

            xnType = xml.CreateElement("DownloadType");
            xnType.InnerText = ((int)this.DownloadType).ToString();
            xn.AppendChild(xnType);


            // Each companion object writes its own element; on load they are found by child name,
            // not by position.
            xn.AppendChild(this.DownloadTypeObject.SaveToXml(xml));

            xn.AppendChild(this.FileInsertionTypeObject.SaveToXml(xml));
            return xn;
        }

        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadBaseToXml(xnMain);

            // Assigning the type here creates the empty companion object that the
            // ActivityProcessType node, if present, is loaded into below.
            this.FileInsertionType = (FileInsertionTypes)SettingsLoader.LoadInteger(xnMain, "FileInsertionType", optional);
            this.InsertLocation = (InsertLocations)SettingsLoader.LoadInteger(xnMain, "InsertLocation", optional);
            this.Proxy = SettingsLoader.LoadString(xnMain, "Proxy", optional);
            // When no such child exists, the fresh defaults from the setter remain, e.g. an empty
            // file list for Fixed.
            XmlNode xn = xnMain.SelectSingleNode("ActivityProcessType");
            if (xn != null)
            {
                this.FileInsertionTypeObject.LoadFromXml(xn, optional);
            }

            // Read after the insertion object is filled but independent of it; the setter again
            // creates the object that the DownloadTypeObject node then fills.
            this.DownloadType = (DownloadTypes)SettingsLoader.LoadInteger(xnMain, "DownloadType", optional);
            xn = xnMain.SelectSingleNode("DownloadTypeObject");
            if (xn != null)
            {
                this.DownloadTypeObject.LoadFromXml(xn, optional);
            }

            return this;
        }

        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> result = new List<ValidateResult>();

            // The insertion and download type objects contribute results here; the scalar fields add none.
            result.AddRange(this.FileInsertionTypeObject.Validate());
            result.AddRange(this.DownloadTypeObject.Validate());


            // Insertion results come first, then download results; an empty list means neither
            // object reported anything.
            return result;
        }
    }
}
