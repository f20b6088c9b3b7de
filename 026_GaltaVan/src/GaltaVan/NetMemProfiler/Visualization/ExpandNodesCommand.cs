/*
 * Holds the graph nodes for one expand request together with the ExpandAsCollapsed flag. The
 * constructor keeps the collection reference it is given rather than a copy, so later changes the
 * caller makes to that collection show through Nodes.
 */
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.UI;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Visualization
{
    internal class ExpandNodesCommand<T> : UICommand where T : System.IEquatable<T>
    {
        private ICollection<GraphNode<T>> m_nodes;
        private bool m_expandAsCollapsed;

        internal ExpandNodesCommand(ICollection<GraphNode<T>> nodes, bool expandAsCollapsed)
        {
            m_nodes = nodes;
            m_expandAsCollapsed = expandAsCollapsed;
        }

        internal ICollection<GraphNode<T>> Nodes
        {
            get { return m_nodes; }
        }

        internal bool ExpandAsCollapsed
        {
            get { return m_expandAsCollapsed; }
        }
    }
}
