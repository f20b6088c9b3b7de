// Stand-in for DevExpress WPF Core: walks up the visual (or logical) tree.
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Core.Native
{
    public static class LayoutHelper
    {
        /// <summary>The visual parent of an element, else its logical parent (only the logical one when asked).</summary>
        public static DependencyObject GetParent(DependencyObject element, bool logicalTreeOnly)
        {
            if (element == null)
                return null;
            if (!logicalTreeOnly && (element is Visual || element is System.Windows.Media.Media3D.Visual3D))
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                    return parent;
            }
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
