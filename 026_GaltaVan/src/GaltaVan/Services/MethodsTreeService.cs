using System.Windows.Controls;
using DevExpress.Mvvm.UI;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.Services
{
    /// <summary>
    /// The methods tree service over a plain WPF TreeView: the element it is attached to. Every call
    /// does nothing while that is no TreeView.
    /// </summary>
    public class MethodsTreeService : ServiceBase, IMethodsTreeService
    {
        private int updateCount;
        private bool refreshPending;

        public MethodsTreeService()
        {
        }

        protected TreeView ActualTreeView
        {
            get { return this.AssociatedObject as TreeView; }
        }

        /// <summary>
        /// Collapses every generated item, the deepest first, so that the items left expanded below
        /// an already collapsed item are collapsed too. Each item raises Collapsed, through which
        /// the view hands the change on to the view model's expanded nodes.
        /// </summary>
        public void CollapseAll()
        {
            var treeView = this.ActualTreeView;
            if (treeView != null)
                Collapse(treeView);
        }

        private static void Collapse(ItemsControl parent)
        {
            foreach (object node in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(node) is TreeViewItem item)
                {
                    Collapse(item);
                    item.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Regenerates the tree's items from its source; between BeginUpdate and EndUpdate this is
        /// deferred to the last EndUpdate.
        /// </summary>
        public void RefreshData()
        {
            if (this.updateCount > 0)
            {
                this.refreshPending = true;
                return;
            }

            this.ActualTreeView?.Items.Refresh();
        }

        /// <summary>
        /// Pair with EndUpdate; the pairs may nest.
        /// </summary>
        public void BeginUpdate()
        {
            this.updateCount++;
        }

        public void EndUpdate()
        {
            if (this.updateCount == 0 || --this.updateCount > 0)
                return;

            if (this.refreshPending)
            {
                this.refreshPending = false;
                this.RefreshData();
            }
        }

        /// <summary>
        /// Nothing to prepare here. The plain tree binds to the view model's nodes themselves
        /// (RootItems, and each node's Children), which are all built before this is called, and it
        /// has no search of its own over nodes it hasn't generated. The items that it generates
        /// later are expanded and selected from the view model's ExpandedNodes and SelectedItem by
        /// the view (TreeViewExpansion), so the GotoFunction and view state that follow need no
        /// nodes made ready beforehand.
        /// </summary>
        public void PrepareSearchNodes()
        {
        }
    }
}
