using GaltaVan.Collections;
using GaltaVan.Profiler.Memory.Graph;
using System;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Single item in a <see cref="MergedRootGraphPath{T}"/>.
    /// </summary>
    public struct MergedRootGraphPathItem<T> where T : System.IEquatable<T>
    {
        /// <summary>
        /// For a default-constructed struct this is null, and MergedNodes then returns the empty
        /// array.
        /// </summary>
        private GraphNode<T> m_node;

        /// <summary>
        /// The ids of all the nodes merged into this item by Merge; null for an item of one node.
        /// </summary>
        private ICollection<GraphNodeId> m_mergedNodes;

        internal MergedRootGraphPathItem(GraphNode<T> node)
        {
            this.m_node = node;
        }

        private MergedRootGraphPathItem(MergedRootGraphPathItem<T> other, GraphNode<T> node)
        {
            this.m_node = other.m_node;
            var mergedNodes = new List<GraphNodeId>(other.MergedNodes);
            mergedNodes.AddRange(new MergedRootGraphPathItem<T>(node).MergedNodes);
            this.m_mergedNodes = mergedNodes;
        }

        /// <summary>
        /// Gets the actual <see cref="GraphNode{T}"/> in the profiler graph.
        /// </summary>
        public GraphNode<T> Node
        {
            get { return m_node; }
        }

        /// <summary>
        /// Gets the IDs of the merged nodes.
        /// </summary>
        /// <inheritdoc cref="GraphNode{T}.Id"/>
        public ICollection<GraphNodeId> MergedNodes
        {
            // An item built by Merge reports the ids of all the nodes merged into it. Otherwise a
            // single node reports only its own id, and a collapsed node reports the ids it
            // groups. Any other node kind, or no node, gives an empty collection. For a single
            // node a new one-element array is allocated on each call.
            get
            {
                if (m_mergedNodes != null)
                    return m_mergedNodes;
                else if (m_node is SingleGraphNode<T> singleNode)
                    return new[] { singleNode.Id };
                else if (m_node is CollapsedGraphNode<T> collpasedNode)
                    return collpasedNode.Nodes;
                else
                    return ArrayUtilities<GraphNodeId>.Empty;
            }
        }

        internal MergedRootGraphPathItem<T> Merge(GraphNode<T> node) => new MergedRootGraphPathItem<T>(this, node);
    }
}
