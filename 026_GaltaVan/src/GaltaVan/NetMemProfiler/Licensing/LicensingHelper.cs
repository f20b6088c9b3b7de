using GaltaVan.Licensing;

namespace GaltaVan.NetMemProfiler.Licensing
{
    /// <summary>
    /// What the licence dialogs' presenters need from the application's licensing code
    /// (DependencyConfig): the product name to show and a refresh of the registration state.
    /// </summary>
    public abstract class LicensingHelper
    {
        /// <summary>
        /// The product name of the current edition, as the main window shows it.
        /// </summary>
        internal static string ProductName
        {
            get { return GaltaVan.NetMemProfiler.Application.DependencyConfig.MainWindowTitle; }
        }

        /// <summary>
        /// Refreshes the licence from the license service and returns the registration state
        /// read afterwards.
        /// </summary>
        internal abstract LicensingState RefreshRegState(bool noTrial);
    }
}
