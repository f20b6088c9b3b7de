namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// The link handlers that the licence screens share.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// The "manage your licenses online" link: opens the online licence manager.
        /// </summary>
        internal static void LicenseManagerLink_LinkClicked()
        {
            LicenseLinks.OpenLicenseManager();
        }
    }
}
