// Stand-in for the host's library CEScriptObjects: the base class of a project's download scripts.
using System;
using System.Threading;

namespace CEScriptObjects
{
    public abstract class FileInsertionDownloadScriptBase
    {
        public Action<string> LogInfo { get; set; }
        public Action<string> LogMsg { get; set; }
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Writes the file at storeFileName and returns its original file name.
        /// </summary>
        public abstract string DownloadFile(string url, string storeFileName);
    }
}
