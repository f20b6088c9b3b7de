using System;
using System.IO;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A WPF browser application (XBAP) runs in the WPF presentation host, which the .NET
    /// Framework installs in the system folder; without it such applications cannot be profiled.
    /// </summary>
    public static class WpfBrowserHelper
    {
        private const string PresentationHostFileName = "PresentationHost.exe";

        /// <summary>
        /// The path of the WPF presentation host; an empty string when it is not installed.
        /// </summary>
        public static string RetrieveWpfPresentationHost()
        {
            string systemFolder = Environment.SystemDirectory;
            if (string.IsNullOrEmpty(systemFolder))
                return string.Empty;

            string path = Path.Combine(systemFolder, PresentationHostFileName);
            return File.Exists(path) ? path : string.Empty;
        }
    }
}
