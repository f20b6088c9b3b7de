using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// Base of the profiler's WinForms dialogs and windows: scales with the system font.
    /// </summary>
    public class BaseForm : Form
    {
        public BaseForm()
        {
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
