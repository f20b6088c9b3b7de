using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// Base of the profiler's WinForms user controls: scales with the system font.
    /// </summary>
    public class BaseUserControl : UserControl
    {
        public BaseUserControl()
        {
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
