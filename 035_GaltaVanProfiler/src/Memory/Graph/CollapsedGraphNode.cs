/*
 * Represents a graph node made of a set of member node ids from an underlying root graph, and
 * derives from those members a distance range and whether the collapse is vertical, horizontal or
 * both. The copy constructor shares the member set with its source and marks it shared; the first
 * add or remove then makes a private copy, so the two nodes do not alter each other. Distances and
 * direction are computed lazily from the base graph and cached until membership changes, the node
 * is cleared or ForceGraphUpdate runs.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Graph
{
	/// <summary>
	/// Base class for nodes that combine several collapsed nodes.
	/// </summary>
	/// <typeparam name="T">The <see cref="IEquatable{T}"/> type that identifies the items in the node graph.</typeparam>
	public abstract class CollapsedGraphNode<T> : CombinedGraphNode<T>
		where T : IEquatable<T>
	{
		object? nodeKey;
		volatile RootGraph<T> baseGraph;
		/// <summary>
		/// Sentinels meaning no members seen; recomputation starts from these so Min and Max take
		/// the first member's values.
		/// </summary>
		int maxShortestDistance = int.MinValue;
		int minShortestDistance = int.MaxValue;
		CollapseDirection collapseDirection;
		bool collapseDirectionUpdated;

		/// <summary>
		/// True while nodes is the same set object as another node's, as set up by the copy
		/// constructor.
		/// </summary>
		bool hasBeenSharedNodes;
		HashSet<GraphNodeId>? nodes;

		internal CollapsedGraphNode( GraphNodeId id, CollapsedRootGraph<T> collapsedGraph )
			: base( id, (GraphElementType)0 )
		{
			GaltaVan.Diagnostics.ArgumentChecker.NotNull( collapsedGraph, "collapsedGraph" );

			this.baseGraph = collapsedGraph.RootGraph;
		}

		internal CollapsedGraphNode( CollapsedGraphNode<T> other, CollapsedRootGraph<T> collapsedGraph )
			: base( other.Id, other.NodeType, other.NonShortestRootPathLevel )
		{
			GaltaVan.Diagnostics.ArgumentChecker.NotNull( collapsedGraph, "collapsedGraph" );

			this.baseGraph = collapsedGraph.RootGraph;

			this.minShortestDistance = other.minShortestDistance;
			this.maxShortestDistance = other.maxShortestDistance;
			this.collapseDirectionUpdated = other.collapseDirectionUpdated;
			this.collapseDirection = other.collapseDirection;

			if (other.nodes != null)
			{
				// The set is shared, not copied; hasBeenSharedNodes makes the first mutation here
				// clone it.
				this.nodes = other.nodes;
				this.hasBeenSharedNodes = true;
			}

			// The copy keeps the same key object until its membership changes.
			this.nodeKey = other.nodeKey;
		}

		public override CollapseDirection CollapseDirection
		{
			get
			{
				this.UpdateCollapseDirection();
				return this.collapseDirection;
			}
		}

		public ICollection<GraphNodeId> Nodes
		{
			get
			{
				return this.nodes ?? (ICollection<GraphNodeId>)GaltaVan.Collections.ArrayUtilities<GraphNodeId>.Empty;
			}
		}

		public override int NodesCount
		{
			get
			{
				if ( this.nodes == null )
				{
					return 0;
				}

				return this.nodes.Count;
			}
		}

		public override int ShortestDistance
		{
			get
			{
				this.UpdateCollapseDirection();
				return this.minShortestDistance;
			}
		}

		public override int MaxShortestDistance
		{
			get
			{
				this.UpdateCollapseDirection();
				return this.maxShortestDistance;
			}
		}

		public override object NodeKey
		{
			get
			{
				if ( this.nodeKey == null )
				{
					// Created on demand and cleared whenever membership changes, so two reads give
					// the same object only if no node was added or removed in between.
					this.nodeKey = new object();
				}

				return this.nodeKey;
			}
		}

		protected RootGraph<T> BaseGraph
		{
			get
			{
				return this.baseGraph;
			}
		}

        public override SingleGraphNode<T>? LookupSingleNode( T itemId )
        {
            ItemGraphNode<T>? node = this.baseGraph[itemId];

            // Returns the base graph's node only when its id is a member here; an item that exists
            // in the base graph but is not a member yields null.
            if ( node != null && this.nodes != null && this.nodes.Contains(node.Id ) )
            {
                return node;
            }

            return null;
        }

		public override string ToString()
		{
			return this.NodesCount + " collapsed nodes";
		}

		/// <summary>
		/// Adds a node to this node.
		/// </summary>
		/// <param name="singleNode">The node to add.</param>
		/// <returns>True if the node was added to this node; otherwise false.</returns>
		internal override bool AddInternal( SingleGraphNode<T> singleNode )
		{
			this.EnsureNodesCreated();
			// Must run before the add so the set shared with a copy source stays unchanged.
			this.EnsureNodesNotShared();

			if ( this.nodes == null )
			{
				this.nodes = new HashSet<GraphNodeId>();
			}

			// A duplicate id returns false and leaves the cached direction, key and type
			// references untouched.
			if (this.nodes.Add( singleNode.Id ) )
			{
				this.collapseDirectionUpdated = false;
				this.collapseDirection = CollapseDirection.None;
				this.nodeKey = null;

				this.AddTypeRefs( singleNode.NodeType, singleNode.NonShortestRootPathLevel );
				this.OnNodeAdded( singleNode );
				return true;
			}
			else
			{
				return false;
			}
		}

        /// <summary>
        /// Clears this node.
        /// </summary>
        internal override void ClearInternal()
        {
            base.ClearInternal();
            // Dropping the set ends any sharing, so hasBeenSharedNodes is reset with it, and the
            // distance sentinels return to their initial values.
            this.nodes = null;

            this.collapseDirectionUpdated = false;
			this.hasBeenSharedNodes = false;
			this.collapseDirection = CollapseDirection.None;
            this.nodeKey = null;

            this.maxShortestDistance = int.MinValue;
            this.minShortestDistance = int.MaxValue;
        }

		internal void ForceGraphUpdate()
		{
			// Marks the cached distances and direction stale so the next read recomputes them from
			// the base graph's current member data.
			this.EnsureNodesCreated();
			this.collapseDirectionUpdated = false;
		}

		/// <summary>
		/// Removes a node from this node.
		/// </summary>
		/// <param name="singleNode">The node that should be removed.</param>
		/// <returns>True if the node was removed; otherwise false.</returns>
		internal override bool RemoveInternal( SingleGraphNode<T> singleNode )
		{
			this.EnsureNodesCreated();
			this.EnsureNodesNotShared();

			// The cache is marked stale even when the id is not a member and nothing is removed.
			this.collapseDirectionUpdated = false;

			this.collapseDirection = CollapseDirection.None;
			if ( this.nodes != null && this.nodes.Remove( singleNode.Id ) )
			{
				this.nodeKey = null;
				this.OnNodeRemoved( singleNode );
				return true;
			}
			else
			{
				return false;
			}
		}

		protected virtual void OnNodeAdded( SingleGraphNode<T> node )
		{
		}

		protected virtual void OnNodeRemoved( SingleGraphNode<T> node )
		{
		}

		/// <summary>
		/// An empty node gets its set.
		/// </summary>
		void EnsureNodesCreated()
		{
			if ( this.nodes == null )
			{
				this.nodes = new HashSet<GraphNodeId>();
			}
		}

		void EnsureNodesNotShared()
		{
			if (this.hasBeenSharedNodes)
			{
				// Clones the shared set so later adds and removes change only this node.
				var tmp = new HashSet<GraphNodeId>();
				tmp.UnionWith(this.nodes!);
				this.nodes = tmp;
				this.hasBeenSharedNodes = false;
			}
		}

		void UpdateCollapseDirection()
		{
			if ( !this.collapseDirectionUpdated )
			{

				// For an empty node the flag stays false, so each read takes the else branch and
				// reports distance 0 and direction None.
				if ( this.NodesCount > 0 )
				{
					this.minShortestDistance = int.MaxValue;
					this.maxShortestDistance = int.MinValue;

					foreach ( GraphNodeId nodeId in this.nodes! )
					{
						SingleGraphNode<T> node = (SingleGraphNode<T>)this.baseGraph.GetNode( nodeId );
						if ( node.IsRootPathNode || node.IsRootNode )
						{
							this.minShortestDistance =
								Math.Min( node.ShortestDistance, this.minShortestDistance );
							this.maxShortestDistance =
								Math.Max( node.MaxShortestDistance, this.maxShortestDistance );
						}
						else
						{
							// One member that is neither a root path node nor a root node makes
							// both bounds int.MaxValue, which forces the equal-bounds branch
							// below.
							this.minShortestDistance = this.maxShortestDistance = int.MaxValue;
							break;
						}
					}

					this.collapseDirectionUpdated = true;
				}
				else
				{
					this.minShortestDistance = this.maxShortestDistance = 0;
				}

				if ( this.minShortestDistance != this.maxShortestDistance )
				{
					this.collapseDirection = CollapseDirection.Vertical;
					// One slot per distance in the range: members at shortest distances 2, 3 and 3
					// give min 2 and max 3, so two slots and indexes 0, 1, 1, and the repeated 1
					// adds Horizontal to Vertical.
					bool[] bdArray = new bool[this.maxShortestDistance - this.minShortestDistance + 1];

					if ( this.nodes != null )
					{
						// Check array of shortest distances for duplicates
						foreach ( GraphNodeId nodeId in this.nodes )
						{
							int bdIndex = this.baseGraph.GetNode( nodeId ).ShortestDistance - this.minShortestDistance;

							if ( bdArray[bdIndex] )
							{
								this.collapseDirection |= CollapseDirection.Horizontal;
								break;
							}

							bdArray[bdIndex] = true;
						}
					}
				}
				else
				{
					// Single node or node in horizontal collapse with multiple nodes, both assumed to be collapsed horizontally
					this.collapseDirection = (this.nodes == null || this.nodes.Count <= 1) ? CollapseDirection.None : CollapseDirection.Horizontal;
				}
			}
		}

		/// <summary>
		/// Subclasses return a copy of this node tied to the given collapsed graph.
		/// </summary>
		internal abstract CollapsedGraphNode<T> CopyForRoot( CollapsedRootGraph<T> collapsedGraph );
	}
}
