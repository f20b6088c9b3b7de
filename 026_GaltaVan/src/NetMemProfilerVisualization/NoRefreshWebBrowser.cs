/*
 * A Windows Forms web browser control whose parameterless Refresh does nothing.
 */
namespace NetMemProfilerVisualization {
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    internal sealed class NoRefreshWebBrowser : WebBrowser {
        internal bool Marked;

        /// <summary>
        /// The base reload is skipped because this body never calls it.
        /// </summary>
        public override void Refresh() {
        }
    }
}
