/*
 * Window whose BeforeClose event fires only after the base closing handlers leave the close
 * uncancelled.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class DialogWindow : ThemedWindow
    {
        public DialogWindow()
        {
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            if (!e.Cancel)
            {
                BeforeClose?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler BeforeClose;
    }
}
