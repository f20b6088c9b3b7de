/*
 * Pairs a graph node with the set of graph node ids it stands for: a single node contributes its
 * own id, and a collapsed node contributes every id it contains. ForEquivalentNode keeps the
 * current node but adds the ids of another node, so one entry can cover equivalent nodes.
 */
using GaltaVan.Collections;
using System;
using System.Collections.Generic;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.NetMemProfiler.Presenters;
using System.Windows.Forms;
using GaltaVan.Drawing;
using GaltaVan.Presenters;

namespace GaltaVan.NetMemProfiler.UI
{
    /// <summary>
    /// Helper struct that encapsulates a graph node together with 
    /// the child type instance ids.
    /// </summary>
    public struct WinGraphNode<TNode>
        where TNode : IEquatable<TNode>
    {
        private GraphNode<TNode> node;
        private SmallSet<GraphNodeId> ids;

        internal WinGraphNode( GraphNode<TNode> node )
        {
            this.node = node;
            // Every field of the struct must be assigned before the constructor may call an
            // instance method such as InitIds.
            this.ids = default( SmallSet<GraphNodeId> );
            InitIds( node );
        }

        /// <summary>
        /// Keeps the other instance's node rather than the passed node; only the passed node's ids
        /// are added.
        /// </summary>
        private WinGraphNode( WinGraphNode<TNode> other, GraphNode<TNode> node )
        {
            this.node = other.node;
            this.ids = other.ids;
            InitIds( node );
        }

        /// <summary>
        /// Node kinds other than single and collapsed nodes add no ids.
        /// </summary>
        private void InitIds( GraphNode<TNode> node )
        {
            SingleGraphNode<TNode> singleNode = node as SingleGraphNode<TNode>;
            if( singleNode != null )
                ids.Add( singleNode.Id );
            else
            {
                CollapsedGraphNode<TNode> collapsedNode = node as CollapsedGraphNode<TNode>;
                if( collapsedNode != null )
                {
                    foreach( GraphNodeId id in collapsedNode.Nodes )
                        ids.Add( id );
                }
            }
        }

        public GraphNode<TNode> Node
        {
            get
            {
                return node;
            }
        }

        public System.Collections.Generic.ICollection<GraphNodeId> TypeInstanceGraphNodeIds
        {
            get
            {
                return ids;
            }
        }

        internal WinGraphNode<TNode> ForEquivalentNode( GraphNode<TNode> other )
        {
            return new WinGraphNode<TNode>( this, other );
        }
    }
}
