#region Using directives

using System.Windows.Forms;

#endregion

namespace GaltaVan.UI
{
    /// <summary>
    /// OutlookTabPage is a base class for tabpages in OutlookTabControl.
    /// </summary>
    public class OutlookTabPage: ScrollableControl
    {
        private int imageIndex;

        public OutlookTabPage()
        {
            // Clears any explicit ForeColor so the page takes its colour from its parent.
            this.ResetForeColor();
        }

        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; }
        }
    }
}
