using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// Base of the profiler's WinForms dialogs and windows: scales with the system font.
    /// </summary>
    public class BaseForm : DevExpress.XtraEditors.XtraForm
    {
        public BaseForm()
        {
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
