using System;
using System.Collections;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Internal.Collections;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A graph node that has its own list of references and referrers.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class SingleGraphNode<T> : GraphNode<T>
        where T : IEquatable<T>
    {        
        /// <summary>
        /// The second argument is the non-shortest path level passed to the base node; callers pass
        /// int.MaxValue when no such level applies.
        /// </summary>
        internal SingleGraphNode(GraphElementType nodeType, int maxShortestNodeDistance) : base(nodeType, maxShortestNodeDistance)
        {

        }
        
        /// <summary>
        /// Gets the nodes referenced by this node.
        /// </summary>
        /// <value>The references.</value>
        public abstract IList<GraphNode<T>> References { get; internal set; }

        /// <summary>
        /// Internal support function for adding a reference.
        /// </summary>
        /// <param name="reference">The reference to add to the references list.</param>
        internal abstract void AddReference(ItemGraphNode<T> reference);

        internal abstract void RemoveReference(ItemGraphNode<T> reference);

        /// <summary>
        /// Gets the nodes referring to this node.
        /// </summary>
        /// <value>The referrers.</value>
        public abstract IList<GraphNode<T>> Referrers { get; internal set; }
    }

    /// <summary>
    /// Represents an item node in a root path graph.
    /// </summary>
    public class ItemGraphNode<T> : SingleGraphNode<T>
        where T : IEquatable<T>
    {
        private T nodeId;
        private int minShortestNodeDistance;
        private int maxShortestNodeDistance;
        private CompactList<GraphNode<T>> references;
        private CompactList<GraphNode<T>> referrers;
        private bool hasRootReferrers;

        /// <summary>
        /// Used for nodes on a shortest path only: min and max shortest distance both start at
        /// prevShortestLevel, and the non-shortest level is int.MaxValue.
        /// </summary>
        internal ItemGraphNode(GraphElementType nodeType, T instanceId, int prevShortestLevel)
            : base(nodeType, int.MaxValue)
        {
            this.nodeId = instanceId;
            this.minShortestNodeDistance = this.maxShortestNodeDistance = prevShortestLevel;
        }

        internal ItemGraphNode(GraphElementType nodeType, T instanceId, int minShortestLevel, int maxShortestLeve, int nonShortestLevel)
            : base(nodeType, nonShortestLevel)
        {
            this.nodeId = instanceId;
            this.minShortestNodeDistance = minShortestLevel;
            this.maxShortestNodeDistance = maxShortestLeve;

            // On a root path, int.MaxValue in either shortest level means the distance is unknown,
            // which marks the node as having root referrers.
            if ((nodeType & GraphElementType.AnyRootPath) != 0)
            {
                if (minShortestLevel == int.MaxValue || maxShortestLeve == int.MaxValue)
                {
                    this.hasRootReferrers = true;
                }
            }
        }

        /// <summary>
        /// Returns true if anything changed, so callers can tell whether to propagate the update.
        /// Shortest distances are only replaced while the node was not already on a shortest path,
        /// so the first shortest distances recorded are never overwritten here.
        /// </summary>
        internal bool UpdateInternal(GraphElementType nodeType, int newMinShortestLevel, int newMaxShortestLevel, int newNonShortestPathLevel)
        {
            var oldNodeType = this.NodeType;
            bool retValue = base.UpdateInternal(nodeType, newNonShortestPathLevel);


            // Checks the type from before base.UpdateInternal, because the base call may already
            // have added ShortestPath to NodeType.
            if ((oldNodeType & GraphElementType.ShortestPath) == 0)
            {
                // Old node is not a shortest path node
                if ((nodeType & GraphElementType.AnyRootPath) != 0)
                {
                    // New node is on a root path.

                    if (newMinShortestLevel == int.MaxValue
                        || newMaxShortestLevel == int.MaxValue)
                    {
                        // If one is unknown, both are undefined
                        newMinShortestLevel = int.MaxValue;
                        newMaxShortestLevel = int.MaxValue;
                        this.hasRootReferrers = true;
                    }

                    // Each distance is compared on its own so retValue reports a real change and
                    // not just a call.
                    if (this.minShortestNodeDistance != newMinShortestLevel)
                    {
                        this.minShortestNodeDistance = newMinShortestLevel;
                        retValue = true;
                    }

                    if (this.maxShortestNodeDistance != newMaxShortestLevel)
                    {
                        this.maxShortestNodeDistance = newMaxShortestLevel;
                        retValue = true;
                    }
                }
            }
            return retValue;
        }


        /// <summary>
        /// Gets the node id.
        /// </summary>
        /// <value>
        /// The identifier of the instance.
        /// </value>
        public T NodeId
        {
            get { return this.nodeId; }
        }

        /// <summary>
        /// Gets the shortest distance from a root.
        /// </summary>
        /// <value>The shortest rooted node distance.</value>
        public override int ShortestDistance
        {
            get { return this.minShortestNodeDistance; }
        }

        /// <summary>
        /// Setting an explicit distance means it is known again, so the unknown-distance flag is
        /// cleared.
        /// </summary>
        internal void SetShortestRootPath(int value)
        {
            this.hasRootReferrers = false;
            this.minShortestNodeDistance = value;
        }

        /// <summary>
        /// Gets the maximum shortest distance from a root.
        /// </summary>
        /// <value>The maximum shortest rooted node distance.</value>
        public override int MaxShortestDistance
        {
            get { return this.maxShortestNodeDistance; }
        }

        /// <summary>
        /// Clears the flag for the same reason as SetShortestRootPath; the minimum distance is left
        /// unchanged.
        /// </summary>
        internal void SetMaxShortestPath(int value)
        {
            this.hasRootReferrers = false;
            this.maxShortestNodeDistance = value;
        }

        /// <summary>
        /// Gets the nodes referenced by this node.
        /// </summary>
        /// <value>The references.</value>
        public override IList<GraphNode<T>> References
        {
            // Returns the CompactList itself, while Referrers returns its List property; both hold
            // the same nodes.
            get { return this.references; }
            // The setter copies the given list into a new CompactList rather than keeping the
            // caller's list.
            internal set { this.references = new CompactList<GraphNode<T>>(value); }
        }

        internal override void AddReference(ItemGraphNode<T> reference)
        {
            this.references.Add(reference);
        }
        
        internal override void RemoveReference(ItemGraphNode<T> reference)
        {
            this.references.Remove(reference);
        }

        /// <summary>
        /// Gets the nodes referring to this node.
        /// </summary>
        /// <value>The referrers.</value>
        public override IList<GraphNode<T>> Referrers
        {
            get { return this.referrers.List; }
            internal set { this.referrers = new CompactList<GraphNode<T>>(value); }
        }

        internal void AddReferrer(SingleGraphNode<T> referrer)
        {
            this.referrers.Add(referrer);
        }

        internal void RemoveReferrer(SingleGraphNode<T> referrer)
        {
            this.referrers.Remove(referrer);
        }


        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return "NodeId = " + this.NodeId.ToString();
        }
    }
    
#region InstanceGraphNode
    /// <summary>
    /// Represents a node for a single type instance in a root path graph.
    /// </summary>
    public class InstanceGraphNode : ItemGraphNode<TypeInstanceId>, IInstancesNode
    {
        internal InstanceGraphNode(GraphElementType nodeType, TypeInstanceId instanceId, int prevShortestLevel)
            : base(nodeType, instanceId, prevShortestLevel)
        {
        }

        internal InstanceGraphNode(GraphElementType nodeType, TypeInstanceId instanceId, int minShortestLevel, int maxShortestLevel, int nonShortestLevel)
            : base(nodeType, instanceId, minShortestLevel, maxShortestLevel, nonShortestLevel)
        {
        }

        /// <summary>
        /// Gets the type of the single instance.
        /// </summary>
        /// <value>The type of the single.</value>
        public ManagedType SingleType
        {
            // An instance node holds exactly one instance, so there is no separate type, size or
            // collapsed-type data; callers must handle these nulls.
            get { return null; }
        }
        /// <summary>
        /// Gets the single instance, if this class contains one specific instance.
        /// </summary>
        public TypeInstanceId SingleInstance
        {
            get { return this.NodeId; }
        }

        /// <summary>
        /// Gets the instances represented by this node.
        /// </summary>
        public IEnumerable<TypeInstanceId> Instances
        {
            // A new one-element array is made on every call.
            get { return new TypeInstanceId[] { this.NodeId }; }
        }

        /// <summary>Determines whether this node represents the specified instance.</summary>
        /// <param name="instanceId">The instance Id to test.</param>
        /// <returns><see langword="true" /> if this node represents the specified instance id, otherwise <see langword="false" />.</returns>
        public bool Contains(TypeInstanceId instanceId)
        {
            return instanceId == this.NodeId;
        }

        /// <summary>
        /// Gets the number of instances represented by this nodes.
        /// </summary>
        public int InstancesCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the total size in bytes of all the instances represented by this node.
        /// </summary>
        public long? BytesCount
        {
            get { return null; }
        }
        /// <summary>
        /// Gets dictionary of collapsed types.
        /// </summary>
        public IDictionary<ManagedType, CollapsedInstancesData> CollapsedTypes
        {
            get { return null; }
        }
    }
#endregion

    /// <summary>
    /// Represents a root node in a root path graph.
    /// </summary>
    public sealed class RootGraphNode<T> : SingleGraphNode<T>
        where T : IEquatable<T>
    {
        private RootReferrer root;
        private int shortestDistance;
        private CompactList<GraphNode<T>> references;

        /// <summary>
        /// Weak roots get Weak and all other roots ShortestPath, so a weak root never starts a
        /// shortest path on its own. The distance stays 0 until the other constructor sets it.
        /// </summary>
        internal RootGraphNode(RootReferrer root)
            : base(GraphElementType.Root | (root.IsWeak ? GraphElementType.Weak : GraphElementType.ShortestPath), int.MaxValue)
        {
            this.root = root;
        }

        internal RootGraphNode(RootReferrer root, int shortestDistance)
            : base(GraphElementType.Root | (root.IsWeak ? GraphElementType.Weak : GraphElementType.ShortestPath), int.MaxValue)
        {
            this.root = root;
            this.shortestDistance = shortestDistance;
        }

        /// <summary>
        /// Gets the root represented by this node.
        /// </summary>
        public RootReferrer Root
        {
            get { return this.root; }
        }

        /// <summary>
        /// Gets the shortest distance of this root node.
        /// </summary>
        public override int ShortestDistance
        {
            // Min and max are the same for a root, since it has one fixed distance.
            get { return this.shortestDistance; }
        }

        /// <summary>
        /// Gets the maximum shortest distance of this root node.
        /// </summary>
        public override int MaxShortestDistance
        {
            get { return this.shortestDistance; }
        }

        /// <summary>
        /// Gets the nodes referenced by this node.
        /// </summary>
        /// <value>The references.</value>
        public override IList<GraphNode<T>> References
        {
            get { return this.references.List; }
            internal set { this.references = new CompactList<GraphNode<T>>(value); }
        }

        internal override void AddReference(ItemGraphNode<T> reference)
        {
            this.references.Add(reference);
        }

        internal override void RemoveReference(ItemGraphNode<T> reference)
        {
            this.references.Remove(reference);
        }

        /// <summary>
        /// Gets the nodes referring to this node. A root has no referrers.
        /// </summary>
        /// <value>The referrers.</value>
        public override IList<GraphNode<T>> Referrers
        {
            // A root never has referrers, so an empty list is returned and the setter only accepts
            // null or empty.
            get { return ArrayUtilities<GraphNode<T>>.Empty; }
            internal set
            {
                if (value != null && value.Count > 0)
                {
                    throw new InvalidOperationException("Cannot add a referrer to a Root");
                }
            }
        }
    }

}
