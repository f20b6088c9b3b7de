using System;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Raised when the data access library matching the runtime of a memory dump cannot be found.
    /// A handler that sets <see cref="Settings"/> asks for another try with those settings.
    /// </summary>
    public class RuntimeVersionMismatchEventArgs : EventArgs
    {
        internal RuntimeVersionMismatchEventArgs(RuntimeInfo runtimeInfo, string libraryName, bool downloadFailed)
        {
            this.RuntimeInfo = runtimeInfo;
            this.LibraryName = libraryName;
            this.DownloadFailed = downloadFailed;
        }

        public RuntimeInfo RuntimeInfo { get; }

        public string LibraryName { get; }

        public bool DownloadFailed { get; }

        public DataAccessLibrarySettings Settings { get; set; }
    }
}
