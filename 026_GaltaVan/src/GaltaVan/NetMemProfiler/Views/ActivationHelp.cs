namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// The help of the licence activation screen.
    /// </summary>
    internal static class ActivationHelp
    {
        /// <summary>
        /// How to renew without an Internet connection: shown in the program's help; nothing
        /// happens when the host has no help.
        /// </summary>
        internal static void ShowOfflineInfo()
        {
            ProfilerApplication.Current?.HelpProvider?.ShowHelpContents();
        }
    }
}
