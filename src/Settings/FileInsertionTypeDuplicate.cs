/*
 * Settings for the Duplicate insertion type: a document type name and a remove-original flag. Both
 * are written as child elements under the element the base class creates and are read back after
 * the base fields. Validate returns an empty list, so these settings never add validation results.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Collections.Generic;
using System.Xml;

namespace CEActFileInsertion.Settings
{
    [Serializable]
    public class FileInsertionTypeDuplicate : ActivityProcessType
    {
        public const string DocumentTypeNameAllType = "--";

        public string DocumentTypeName { get; set; }
        public bool RemoveOriginalDoc { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement ret = base.SaveToXml(xml);

            XmlElement xnSub = xml.CreateElement("DocumentTypeName");
            xnSub.InnerText = this.DocumentTypeName;
            ret.AppendChild(xnSub);

            xnSub = xml.CreateElement("RemoveOriginalDoc");
            // bool.ToString writes "True" or "False".
            xnSub.InnerText = this.RemoveOriginalDoc.ToString();
            ret.AppendChild(xnSub);

            return ret;
        }

        public override ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            // Base fields load first, then this method overlays its two own fields on the same
            // object.
            base.LoadFromXml(xnMain, optional);

            this.DocumentTypeName = SettingsLoader.LoadString(xnMain, "DocumentTypeName", optional);
            this.RemoveOriginalDoc = SettingsLoader.LoadBoolean(xnMain, "RemoveOriginalDoc", optional);

            return this;
        }

        public override List<ValidateResult> Validate()
        {
            return new List<ValidateResult>();
        }
    }
}
