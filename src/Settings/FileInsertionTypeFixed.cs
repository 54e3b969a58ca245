/*
 * Settings for the Fixed insertion type: a list of strings stored as one semicolon-separated Files
 * element and split back on load.
 */
using System.Collections.Generic;
using CECommon;
using CECommon.Settings;
using System;
using System.Xml;
using System.Linq;

namespace CEActFileInsertion.Settings
{
    [Serializable]
    public class FileInsertionTypeFixed : ActivityProcessType
    {
        public FileInsertionTypeFixed()
        {
            this.Files = new List<string>();
        }

        public List<string> Files { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement ret = base.SaveToXml(xml);

            XmlElement xnSub = xml.CreateElement("Files");
            // For example ["a.pdf","b.pdf"] becomes "a.pdf;b.pdf"; an entry containing ';' would
            // come back as two entries.
            xnSub.InnerText = string.Join(";", this.Files);
            ret.AppendChild(xnSub);

            return ret;
        }

        public override ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            string s = SettingsLoader.LoadString(xnMain, "Files", optional);
            // A missing or empty value leaves the current list, empty for a new object, unchanged.
            if (!string.IsNullOrEmpty(s))
            {
                // RemoveEmptyEntries drops blanks, so "a;;b;" loads as two entries.
                this.Files = s.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return this;
        }
    }
}
