// Stand-in for the host's library CECommon.Settings: the base classes of an activity's settings
// profile, with the members the activity calls.
using CECommon.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml;

namespace CECommon.Settings
{
    [Serializable]
    public abstract class SettingsProfile : ISettingsObject
    {
        public Guid ProjectId { get; set; }

        public abstract XmlElement SaveToXml(XmlDocument xml);
        public abstract ISettingsObject LoadFromXml(XmlNode xnMain, bool optional);
        public abstract List<ValidateResult> Validate();

        protected XmlElement SaveBaseToXml(XmlDocument xml, XmlElement xn)
        {
            XmlElement xnId = xml.CreateElement("ProjectId");
            xnId.InnerText = this.ProjectId.ToString();
            xn.AppendChild(xnId);

            return xn;
        }

        protected void LoadBaseToXml(XmlNode xn)
        {
            string id = SettingsLoader.LoadString(xn, "ProjectId", true);
            this.ProjectId = string.IsNullOrWhiteSpace(id) ? Guid.Empty : Guid.Parse(id);
        }
    }

    [Serializable]
    public class ActivityProcessType
    {
        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            return xml.CreateElement("ActivityProcessType");
        }

        public virtual ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            return this;
        }

        public virtual List<ValidateResult> Validate()
        {
            return new List<ValidateResult>();
        }
    }

    [Serializable]
    public class ActivityProcessTypeField : ActivityProcessType
    {
        public string ExtractionFieldName { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement ret = base.SaveToXml(xml);

            XmlElement xnSub = xml.CreateElement("ExtractionFieldName");
            xnSub.InnerText = this.ExtractionFieldName;
            ret.AppendChild(xnSub);

            return ret;
        }

        public override ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            this.ExtractionFieldName = SettingsLoader.LoadString(xnMain, "ExtractionFieldName", optional);

            return this;
        }

        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> result = new List<ValidateResult>();

            if (string.IsNullOrWhiteSpace(this.ExtractionFieldName))
            {
                result.Add(new ValidateResult("Extraction field name cannot be empty"));
            }

            return result;
        }
    }
}
