/*
 * Shows the browser-already-running dialog, putting the process name into the {0} placeholders
 * that the designer sets in both label texts.
 */
using System;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    public partial class SingleProcessBrowserForm : BaseForm
    {
        public SingleProcessBrowserForm(string processName)
        {
            InitializeComponent();

            this.titleLabel.Text = String.Format(titleLabel.Text, processName);
            this.msgLabel.Text = String.Format(msgLabel.Text, processName);
        }
    }
}
