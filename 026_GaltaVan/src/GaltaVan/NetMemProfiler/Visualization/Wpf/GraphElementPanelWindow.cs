/*
 * A hover window for the element panel that closes itself once the pointer has left and no context
 * menu is open, unless a bound closing command cancels. MouseEntered follows whether the pointer
 * is over the window and is cleared when the window closes. Leaving the window and any change in
 * context-menu state both run CheckClose, which sets IsOpen to false when nothing keeps the window
 * open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    public class GraphElementPanelWindow : GaltaVan.Wpf.HoverWindow
    {
        public GraphElementPanelWindow()
        {
        }

        /// <summary>
        /// A dependency property, defaulting to false, so bindings and triggers can react while the
        /// pointer is over the window.
        /// </summary>
        public static readonly DependencyProperty MouseEnteredProperty = DependencyProperty.Register("MouseEntered", typeof(bool), typeof(GraphElementPanelWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty ClosingCommandProperty = DependencyProperty.Register("ClosingCommand", typeof(DevExpress.Mvvm.DelegateCommand<CancelEventArgs>), typeof(GraphElementPanelWindow), new PropertyMetadata(null));

        public bool MouseEntered
        {
            get
            {
                return (bool)GetValue(MouseEnteredProperty);
            }
            set
            {
                this.SetValue(MouseEnteredProperty, value);
            }
        }

        public DevExpress.Mvvm.DelegateCommand<CancelEventArgs> ClosingCommand
        {
            get
            {
                return (DevExpress.Mvvm.DelegateCommand<CancelEventArgs>)GetValue(ClosingCommandProperty);
            }
            set
            {
                this.SetValue(ClosingCommandProperty, value);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            MouseEntered = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            MouseEntered = false;

            CheckClose();
        }

        private void CheckClose()
        {
            // These checks run before the command is asked, so an open context menu or a pointer
            // still inside keeps the window open without consulting it.
            if (this.HasContextMenu || this.MouseEntered)
                return;

            if (ClosingCommand != null)
            {
                // The command gets a fresh CancelEventArgs and can set Cancel to keep the window
                // open; with no command bound, the window closes directly.
                CancelEventArgs cancelEvent = new CancelEventArgs();
                ClosingCommand.Execute(cancelEvent);

                if (cancelEvent.Cancel)
                    return;
            }

            this.IsOpen = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clears the flag so a window opened again does not start as if the pointer were over
            // it.
            this.MouseEntered = false;
        }

        protected override void OnHasContextMenuChanged(EventArgs e)
        {
            base.OnHasContextMenuChanged(e);

            // Must use Background here to check Mouse position.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(CheckClose));
        }
    }
}
