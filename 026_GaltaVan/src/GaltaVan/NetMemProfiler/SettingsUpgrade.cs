namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Carries the user's settings over from the previous version of the profiler.
    /// </summary>
    internal static class SettingsUpgrade
    {
        /// <summary>
        /// Runs once per version: a new version starts with UpgradeRequired at its default, true,
        /// and copies the previous version's values before clearing the flag.
        /// </summary>
        public static void Upgrade()
        {
            var settings = Properties.Settings.Default;
            if (settings.UpgradeRequired)
            {
                settings.Upgrade();
                settings.UpgradeRequired = false;
                settings.Save();
            }
        }
    }
}
