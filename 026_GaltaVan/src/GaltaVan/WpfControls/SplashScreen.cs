using System.Windows;

using GaltaVan.NetMemProfiler.Views;

namespace GaltaVan.WpfControls
{
    /// <summary>
    /// The splash screen window of the application, while one is open.
    /// </summary>
    public static class SplashScreen
    {
        /// <summary>
        /// Makes the open splash screen window owned by the main window, so that it stays in front
        /// of it until it closes.
        /// </summary>
        public static void SetOwner(Window owner)
        {
            if (Application.Current == null)
                return;

            foreach (Window window in Application.Current.Windows)
            {
                if (window != owner && window.Content is SplashScreenView)
                    window.Owner = owner;
            }
        }
    }
}
