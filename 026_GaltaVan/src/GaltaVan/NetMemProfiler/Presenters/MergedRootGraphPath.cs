/*
 * Wraps each node of a root graph path, in the same order, as a single-node item. Items is an
 * array sized to the node count, so its entries can be replaced but never added or removed.
 */
using GaltaVan.Profiler.Memory.Graph;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// <see cref="RootGraphPath{T}"/> whose nodes are wrapped in <see cref="MergedRootGraphPathItem{T}"/> items.
    /// </summary>
    public class MergedRootGraphPath<T> where T : System.IEquatable<T>
    {
        public readonly IList<MergedRootGraphPathItem<T>> Items;

        internal MergedRootGraphPath(RootGraphPath<T> path)
        {
            this.Items = new MergedRootGraphPathItem<T>[path.Nodes.Count];
            for (int i = 0; i < path.Nodes.Count; i++)
            {
                this.Items[i] = new MergedRootGraphPathItem<T>(path.Nodes[i]);
            }
        }
    }
}
