using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Keeps a plain WPF TreeView and a view model's expanded-nodes list and selected node in step,
    /// for the tree views whose view models track them as node lists rather than node properties.
    /// </summary>
    internal static class TreeViewExpansion
    {
        /// <summary>
        /// The node of the tree item that raised a routed event (Expanded, Collapsed).
        /// </summary>
        public static object NodeOf(RoutedEventArgs e)
        {
            return (e.OriginalSource as TreeViewItem)?.DataContext;
        }

        /// <summary>
        /// A new array of the expanded nodes with the node added or removed; false when the list
        /// already says so, so the view model is not handed an equal list again.
        /// </summary>
        public static bool TryToggle(IEnumerable expandedNodes, object node, bool isExpanded, out object[] newExpandedNodes)
        {
            object[] current = expandedNodes?.Cast<object>().ToArray() ?? new object[0];
            newExpandedNodes = null;
            if (node == null || current.Contains(node) == isExpanded)
                return false;

            newExpandedNodes = isExpanded ? current.Concat(new[] { node }).ToArray() : current.Where(n => !Equals(n, node)).ToArray();
            return true;
        }

        /// <summary>
        /// Expands and selects the generated items below the control whose nodes the view model
        /// lists; items generated later are handled from their Loaded event.
        /// </summary>
        public static void Apply(ItemsControl parent, IEnumerable expandedNodes, object selectedNode)
        {
            foreach (object node in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(node) is TreeViewItem item)
                {
                    Apply(item, expandedNodes, selectedNode);
                }
            }
        }

        public static void Apply(TreeViewItem item, IEnumerable expandedNodes, object selectedNode)
        {
            object node = item.DataContext;
            if (node == null)
                return;

            if (expandedNodes != null && expandedNodes.Cast<object>().Contains(node))
                item.IsExpanded = true;
            if (Equals(node, selectedNode))
                item.IsSelected = true;

            if (item.IsExpanded)
                Apply((ItemsControl)item, expandedNodes, selectedNode);
        }
    }
}
