using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Shows files of the program through the Windows shell, in the program that the shell
    /// associates with them.
    /// </summary>
    internal static class WinShellView
    {
        /// <summary>
        /// Opens the LICENSE file beside the program; a missing file or a failed launch shows
        /// nothing.
        /// </summary>
        internal static Task ShowLicenseAsync()
        {
            string licensePath = Path.Combine(ProfilerFolders.GetProfilerBasePath(), "LICENSE");
            return Task.Run(() =>
            {
                if (!File.Exists(licensePath))
                    return;

                try
                {
                    using (Process.Start(new ProcessStartInfo(licensePath) { UseShellExecute = true })) { }
                }
                catch (Win32Exception)
                {
                }
            });
        }
    }
}
