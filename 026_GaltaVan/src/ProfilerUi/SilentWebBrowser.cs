namespace ProfilerUi
{
    using System.Windows.Forms;

    /// <summary>
    /// Web browser control, based on the control of the same name in System.Windows.Forms, that 
    /// overrides the refresh behavior to not refresh.
    /// </summary>
    internal sealed class SilentWebBrowser : WebBrowser
    {
        /// <summary>
        /// Empty on purpose: calling Refresh never reloads or redraws the current page.
        /// </summary>
        public override void Refresh()
        {
        }

        internal bool SuppressRefresh = false;
    }

}
