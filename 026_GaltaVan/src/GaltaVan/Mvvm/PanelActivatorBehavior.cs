/*
 * Keeps the attached Activator properties on LayoutPanels in step with a docking layout manager,
 * and routes closing and closed events to commands. UpdateVisibility walks the manager's items and
 * writes each panel's Visible and Active values; it runs on attach, on Loaded, on
 * DockLayoutManagerEx's LayoutLoaded and on each activation. In the other direction, the static
 * metadata override makes setting Active to true on a panel activate it through the manager's
 * DockController. OnDetaching removes every handler that OnAttached adds.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using GaltaVan.NetMemProfiler.WpfControls;
using System;
using System.ComponentModel;
using System.Windows;

namespace GaltaVan.Mvvm
{
    public class PanelActivatorBehavior : Behavior<DockLayoutManager>
    {
        /// <summary>
        /// Metadata overrides apply per type for the whole process, so they are registered once
        /// here rather than per attached instance.
        /// </summary>
        static PanelActivatorBehavior()
        {
            Activator.ActiveItemProperty.OverrideMetadata(typeof(DockLayoutManager), new PropertyMetadata((DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
            }));

            Activator.ActiveProperty.OverrideMetadata(typeof(LayoutPanel), new PropertyMetadata((DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
                LayoutPanel item = s as LayoutPanel;
                // Only a change to true on a panel with a parent acts; the IsActive check skips
                // panels already active, so the SetActive calls in UpdateVisibility do not trigger
                // activation again.
                if (item != null && (bool)e.NewValue && item.Parent != null)
                {
                    DockLayoutManager manager = item.GetDockLayoutManager();
                    if (manager != null)
                    {
                        if (item.IsActive == false)
                        {
                            manager.DockController.Activate(item);
                        }
                    }
                }
            }));

            Activator.VisibleProperty.OverrideMetadata(typeof(LayoutPanel), new PropertyMetadata((DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
            }));
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.DockItemClosing += AssociatedObject_DockItemClosing;
            AssociatedObject.DockItemClosed += AssociatedObject_DockItemClosed;
            AssociatedObject.DockItemActivated += AssociatedObject_DockItemActivated;

            AssociatedObject.Loaded += AssociatedObject_Loaded;
            var currentLayoutManager = AssociatedObject as DockLayoutManagerEx;
            if (currentLayoutManager != null)
                currentLayoutManager.LayoutLoaded += layoutManagerEx_LayoutLoaded;

            this.UpdateVisibility();
        }

        private void layoutManagerEx_LayoutLoaded(object sender, EventArgs e)
        {
            this.UpdateVisibility();
        }

        private void AssociatedObject_DockItemClosing(object sender, ItemCancelEventArgs e)
        {
            // The command receives a CancelEventArgs and may set Cancel, which is copied back so
            // the command can veto the close.
            var closingCommand = Activator.GetClosingCommand(e.Item);
            if (closingCommand != null)
            {
                CancelEventArgs arg = new CancelEventArgs();
                closingCommand.Execute(arg);

                e.Cancel = arg.Cancel;
            }
        }

        private void AssociatedObject_DockItemClosed(object sender, DockItemClosedEventArgs e)
        {
            // The closed command also receives a fresh CancelEventArgs, but its Cancel value is
            // not read back.
            var panelCommand = Activator.GetClosedCommand(e.Item);
            if (panelCommand != null)
            {
                CancelEventArgs arg = new CancelEventArgs();
                panelCommand.Execute(arg);
            }
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateVisibility();
        }

        protected override void OnDetaching()
        {
            var currentLayoutManager = AssociatedObject as DockLayoutManagerEx;
            if (currentLayoutManager != null)
                currentLayoutManager.LayoutLoaded -= layoutManagerEx_LayoutLoaded;

            AssociatedObject.DockItemClosing -= AssociatedObject_DockItemClosing;
            AssociatedObject.DockItemClosed -= AssociatedObject_DockItemClosed;
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.DockItemActivated -= AssociatedObject_DockItemActivated;
           
            base.OnDetaching();
        }

        /// <summary>
        /// Per-thread flag shared by all behavior instances, guarding against activation events
        /// that arrive while UpdateVisibility is already running on the same thread.
        /// </summary>
        [ThreadStatic()]
        static bool updating;

        void AssociatedObject_DockItemActivated(object sender, DockItemActivatedEventArgs ea)
        {
            if (updating)
                return;

            updating = true;
            this.UpdateVisibility();

            updating = false;
        }

        void UpdateVisibility()
        {
            foreach (var childItem in AssociatedObject.GetItems())
            {
                LayoutPanel item = childItem as LayoutPanel;
                if (item != null)
                {
                    // Example: in a TabbedGroup holding tabs A and B with B selected, A gets
                    // Visible false and B true; a panel outside any TabbedGroup is always visible.
                    if (item.Parent is TabbedGroup && item.Parent.SelectedItem != childItem)
                        Activator.SetVisible(item, false);
                    else
                        Activator.SetVisible(item, true);

                    Activator.SetActive(item, childItem.IsActive);
                }
            }
        }
    }
}
