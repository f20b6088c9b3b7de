/*
 * Provides a WebBrowser control that ignores Refresh calls.
 */
namespace GaltaVan.NetMemProfilerApp.Forms
{
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    internal sealed class NoRefreshWebBrowser : WebBrowser
    {
        internal bool IsMarked;

        /// <summary>
        /// Skips the base call, so Refresh never reloads the displayed page.
        /// </summary>
        public override void Refresh()
        {
        }
    }
}
