/*
 * Hosts the toolbar, title panel and info tab that InitializeComponent builds. Its only handler
 * makes the "Align root path" button switch the bar controller's paint style between two named
 * styles.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;


namespace SharedPresentation
{
    public partial class InstanceToolsControl : DevExpress.XtraEditors.XtraUserControl
    {
        public InstanceToolsControl()
        {
            InitializeComponent();
        }

        private void barButtonItem_AlignRoot_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Any style other than "Default", including an unrecognised one, counts as the second
            // state, so that click switches to "Default".
            if (barAndDockingController1.PaintStyleName == "Default")
                barAndDockingController1.PaintStyleName = "OfficeXP";
            else
                barAndDockingController1.PaintStyleName = "Default";
        }
    }
}
