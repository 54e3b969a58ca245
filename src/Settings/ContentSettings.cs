/*
 * Holds the content options for inserted files: which formats count as valid content, which file
 * names are ignored by whole-name regular expressions, how unsupported content and zip archives
 * are handled, and a list of zip passwords. The constructor starts with no ignored patterns, no
 * selected formats and unsupported content imported without content.
 */
using CECommon;
using CECommon.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CEActFileInsertion.Settings
{
    [Serializable()]
    public class ContentSettings : IBaseContentSettings
    {
        public ContentSettings()
        {
            IgnoredFileFormats = new List<string>();

            SelectedFileFormats = new List<SupportedFileFormats>();

            // Assigned through the property, but the Allow side effect below does not apply to
            // this default.
            UnsupportedContentLogic = UnsupportedContentLogics.ImportWithoutContent;

            ZipFilePassWords = new List<string>();
            ZipFilePassWords.Add("");
        }

        public bool ImportOriginals { get; set; }
        public List<string> IgnoredFileFormats { get; set; }

        private UnsupportedContentLogics unsupportedContentLogic;
        public UnsupportedContentLogics UnsupportedContentLogic
        {
            get
            {
                return unsupportedContentLogic;
            }
            set
            {
                unsupportedContentLogic = value;

                // Choosing Allow replaces the selected formats with every SupportedFileFormats
                // value, while other choices leave the list as it is; a later assignment to
                // SelectedFileFormats replaces that list again.
                if (value == UnsupportedContentLogics.Allow)
                {
                    SelectedFileFormats.Clear();

                    SelectedFileFormats.AddRange(Enum.GetValues(typeof(SupportedFileFormats)).Cast<SupportedFileFormats>().ToList());
                }
            }
        }
        public ZipFileHandling ZipFileHandling { get; set; }
        public List<string> ZipFilePassWords { get; set; }
        public List<SupportedFileFormats> SelectedFileFormats { get; set; }

        public bool IsValidContent(string sFileName)
        {
            // Path.GetExtension returns null only for a null name, so a null name gives false.
            if (Path.GetExtension(sFileName) != null)
            {
                string ext = Path.GetExtension(sFileName).ToUpper().Replace(".", "");
                return this.SelectedFileFormats.Any(p => p.ToString().ToUpper().Equals(ext.ToUpper()));
            }

            return false;
        }

        public bool IsIgnoredFileFormat(string sFileName)
        {
            foreach (string str in this.IgnoredFileFormats)
            {
                // Each pattern is anchored at both ends and must match the whole name; for
                // example, .*\.tmp matches a.tmp but not a.tmp.bak. Patterns are used as regular
                // expressions without escaping.
                Regex r = new Regex(@"\A" + str + @"\z", RegexOptions.IgnoreCase);
                if (r.Match(sFileName).Success)
                {
                    return true;
                }
            }
            return false;
        }

        public string ReplaceExtension(string sFileName)
        {
            return sFileName;
        }
    }
}
