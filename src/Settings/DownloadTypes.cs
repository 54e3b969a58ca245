/*
 * Settings objects for how FileInserter downloads URLs. The base and default types carry no data,
 * while the script type names a class in the scripting solution that does the download. The script
 * type writes and reads that name as a ScriptClass child of a DownloadTypeObject element and
 * validates it. It also keeps the script text for pasting rules, re-adding it under the
 * FileInsertion scripting folder, and counts or renames references to a script class.
 */
using CECommon;
using CECommon.Interfaces;
using CEScripting;
using System;
using System.Collections.Generic;
using System.Xml;

namespace CEActFileInsertion.Settings
{
    [Serializable()]
    public class DownloadTypeBase
    {
        /// <summary>
        /// Subclasses call this to get the container element and then append their own children to
        /// it.
        /// </summary>
        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            return xml.CreateElement("DownloadTypeObject");
        }

        /// <summary>
        /// Returns the same instance, so a subclass override can call it first and then read its
        /// own fields.
        /// </summary>
        public virtual DownloadTypeBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            return this;
        }

        public virtual List<ValidateResult> Validate()
        {
            return new List<ValidateResult>();
        }

        public virtual void StoreItems() { }
        public virtual void UnStoreItems() { }

        public virtual void UpdateFromStored(RulePasteLogic logic) { }

        public virtual int HasScriptCnt(string scriptClass)
        {
            return 0;
        }

        public virtual void ReplaceScript(string oldName, string newName) { }
    }

    [Serializable()]
    public class DownloadTypeDefault : DownloadTypeBase
    {

    }

    [Serializable()]
    public class DownloadTypeScript : DownloadTypeBase
    {
        public const string FolderName = "FileInsertion";
        public const string DefaultName = "SampleFileInsertion";

        public string ScriptClass { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xe = base.SaveToXml(xml);

            XmlElement xeScript = xml.CreateElement("ScriptClass");
            xeScript.InnerText = this.ScriptClass;
            xe.AppendChild(xeScript);

            return xe;
        }

        public override DownloadTypeBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            // The optional flag is passed to SettingsLoader.LoadString for the ScriptClass
            // element.
            this.ScriptClass = SettingsLoader.LoadString(xnMain, "ScriptClass", optional);

            return this;
        }

        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> alErrors = new List<ValidateResult>();

            if (string.IsNullOrWhiteSpace(this.ScriptClass))
            {
                alErrors.Add(new ValidateResult("File insertion download script class cannot be empty"));
            }

            // The existence check runs only in the designer; an empty name can produce both errors
            // at once.
            if (Global.ExecutingAssembly == ExecutingAssembly.Designer && !Scripting.ClassNameExists(this.ScriptClass))
            {
                alErrors.Add(new ValidateResult("File insertion script class is selected but cannot be found in the script solution."));
            }

            return alErrors;
        }

        public string StoredScript { get; set; }
        /// <summary>
        /// Captures the script text for a later UpdateFromStored, which writes it back under
        /// FolderName; UnStoreItems clears it again.
        /// </summary>
        public override void StoreItems()
        {
            this.StoredScript = Scripting.DocumentLoadAndGetText(this.ScriptClass, DownloadTypeScript.FolderName, "", true);
        }

        public override void UnStoreItems()
        {
            this.StoredScript = null;
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
            // Overwrite adds the stored text under the same class name; CreateNew stores whatever
            // name AddDocument returns in ScriptClass; ReplaceScript overwrites the existing
            // document. Any other value does nothing.
            switch (logic)
            {
                case RulePasteLogic.Overwrite:
                    Scripting.AddDocument(DownloadTypeScript.FolderName, this.ScriptClass, this.StoredScript, false); //Script overwrite, don't rename
                    break;
                case RulePasteLogic.CreateNew:
                    this.ScriptClass = Scripting.AddDocument(DownloadTypeScript.FolderName, this.ScriptClass, this.StoredScript, true); //Script overwrite, rename if bool true
                    break;
                case RulePasteLogic.ReplaceScript:
                    Scripting.OverwriteDocument(DownloadTypeScript.FolderName, this.ScriptClass, this.StoredScript);
                    break;
            }
        }

        public override int HasScriptCnt(string scriptClass)
        {
            // Counts one reference when ScriptClass equals the name, ignoring case; a null
            // ScriptClass counts as zero.
            if (this.ScriptClass?.Equals(scriptClass, StringComparison.InvariantCultureIgnoreCase) ?? false)
            {
                return 1;
            }

            return 0;
        }

        public override void ReplaceScript(string oldName, string newName) 
        {
            // A null ScriptClass or a different name leaves the setting unchanged.
            if (this.ScriptClass?.Equals(oldName, StringComparison.InvariantCultureIgnoreCase) ?? false)
            {
                this.ScriptClass = newName;
            }
        }
    }
}
