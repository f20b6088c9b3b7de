/*
 * WinForms WebBrowser subclass whose empty Refresh override keeps calls to Refresh from reloading
 * the page.
 */
using System.Windows.Forms;

namespace MemoryProfilerUi
{
    internal sealed class CustomWebBrowser : WebBrowser
    {
        internal bool IsActive = false;
        public override void Refresh()
        {
        }
        public CustomWebBrowser()
        {
        }
    }
}
