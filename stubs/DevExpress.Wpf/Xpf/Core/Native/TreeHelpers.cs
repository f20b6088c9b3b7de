// Stand-in for DevExpress WPF Core: walks the visual tree (ancestors, descendants) of an element.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Core.Native
{
    /// <summary>Enumerates an element and its visual descendants, depth first.</summary>
    public class VisualTreeEnumerator : IEnumerator<DependencyObject>
    {
        readonly DependencyObject root;
        readonly Stack<DependencyObject> pending = new Stack<DependencyObject>();

        public VisualTreeEnumerator(DependencyObject root)
        {
            this.root = root;
            Reset();
        }

        public DependencyObject Current { get; private set; }

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            if (pending.Count == 0)
            {
                Current = null;
                return false;
            }
            Current = pending.Pop();
            int count = Current is Visual || Current is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(Current) : 0;
            for (int i = count - 1; i >= 0; i--)
                pending.Push(VisualTreeHelper.GetChild(Current, i));
            return true;
        }

        public void Reset()
        {
            pending.Clear();
            pending.Push(root);
            Current = null;
        }

        public void Dispose()
        {
        }
    }
}

namespace DevExpress.Xpf.Core
{
    using DevExpress.Xpf.Core.Native;

    public static class LayoutTreeHelper
    {
        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject child)
        {
            for (DependencyObject p = VisualTreeHelper.GetParent(child); p != null; p = VisualTreeHelper.GetParent(p))
                yield return p;
        }

        /// <summary>All descendants, depth first.</summary>
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject parent)
        {
            var e = new VisualTreeEnumerator(parent);
            e.MoveNext();
            while (e.MoveNext())
                yield return e.Current;
        }
    }
}
