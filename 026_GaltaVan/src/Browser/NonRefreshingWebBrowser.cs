/*
 * WebBrowser subclass whose Refresh override does nothing, plus an unused public Flag field.
 */
#region Using directives

using System.Windows.Forms;



#endregion

namespace Browser {
    internal sealed class NonRefreshingWebBrowser : WebBrowser {
        public override void Refresh() {
        }

        internal bool Flag = false;
    }
}
