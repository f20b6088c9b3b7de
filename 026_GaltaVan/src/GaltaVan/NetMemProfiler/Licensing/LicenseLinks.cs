using System.ComponentModel;
using System.Diagnostics;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// The licence screens' links to the online licence manager.
    /// </summary>
    internal static class LicenseLinks
    {
        internal const string LicenseManagerUrl = "https://licensing.example/LicenseManager";

        /// <summary>
        /// Opens the online licence manager in the default browser; a failed launch (no handler
        /// for the address) leaves the screen as it is.
        /// </summary>
        internal static void OpenLicenseManager()
        {
            var startInfo = new ProcessStartInfo(LicenseManagerUrl) { UseShellExecute = true };
            try
            {
                using (Process.Start(startInfo)) { }
            }
            catch (Win32Exception)
            {
            }
        }
    }
}
