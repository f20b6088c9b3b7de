/*
 * Node comparer built from a DockLayoutStore and a node collection. Its explicit non-generic
 * IComparer implementation passes every comparison to the base NodesComparer.Compare.
 */
using System.Collections;

namespace ProfilerUi {
    using DevExpress.XtraTreeList;

    /// <summary>
    /// Custom tree node comparer.
    /// </summary>
    internal sealed class ProfilerNodesComparer :
        NodesComparer, IComparer
    {
        internal ProfilerNodesComparer (DockLayoutStore owner, ICollection nodes) :
            base (owner, nodes)
        { }

        /// <summary>
        /// Explicit implementation, so callers holding an IComparer reach the base comparison.
        /// </summary>
        int IComparer.Compare (object o1, object o2) {
            return base.Compare (o1, o2);
        }
    }
}
