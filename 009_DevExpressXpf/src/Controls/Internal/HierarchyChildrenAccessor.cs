/*
 * Delegate signature that returns the child objects of a given item as a sequence.
 */
using System.Collections.Generic;

namespace DevExpress.Xpf.Controls.Internal {
    public delegate IEnumerable<object> HierarchyChildrenAccessor(object item);
}
