/*
 * Popup that tracks whether a context menu is open inside it and raises HasContextMenuChanged
 * whenever that changes. Standard context-menu opening and closing, together with the routed
 * PopupMenuEx PopupOpening and PopupClosed events that reach this popup, all feed the same flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.Wpf
{
    public class HoverWindow : Popup
    {
        public event EventHandler HasContextMenuChanged;

        private bool hasContextMenu;

        public HoverWindow()
        {
            this.AddHandler(PopupMenuEx.PopupOpening, new RoutedEventHandler(PopupMenuOpening));
            this.AddHandler(PopupMenuEx.PopupClosed, new RoutedEventHandler(PopupMenuClosed));
        }

        public bool HasContextMenu
        {
            get { return this.hasContextMenu; }
            private set
            {
                // The event fires only on an actual change. Because this is a single flag rather
                // than a count, the most recent opening or closing from either source decides its
                // value.
                if(this.hasContextMenu != value)
                {
                    this.hasContextMenu = value;
                    this.OnHasContextMenuChanged(EventArgs.Empty);
                }
            }            
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            base.OnContextMenuClosing(e);

            this.HasContextMenu = false;
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);

            this.HasContextMenu = true;
         }

        protected virtual void OnHasContextMenuChanged(EventArgs e)
        {
            if (this.HasContextMenuChanged != null)
                this.HasContextMenuChanged(this, e);
         }

        private void PopupMenuClosed(object sender, RoutedEventArgs e)
        {
            this.HasContextMenu = false;
        }

        private void PopupMenuOpening(object sender, RoutedEventArgs e)
        {
            this.HasContextMenu = true;
        }
    }
}
