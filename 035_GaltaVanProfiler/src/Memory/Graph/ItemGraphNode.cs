using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Represents an item node in the graph, i.e. a node representing an instance of a named object,
    /// such as an object type. References and referrers are kept as node ids.
    /// </summary>
    /// <typeparam name="T">The item identifier type.</typeparam>
    public abstract class ItemGraphNode<T> : SingleGraphNode<T>
        where T : IEquatable<T>
    {
        private int maxShortestDistance;
        private int shortestDistance;
        private ArrayList<GraphNodeId> references;
        private ArrayList<GraphNodeId> referrers;
        private readonly T itemId;

        /// <summary>
        /// Copies the node; the id lists are copied, so changing the copy's links leaves the source
        /// unchanged. The copy is not frozen.
        /// </summary>
        protected ItemGraphNode(ItemGraphNode<T> other)
            : base(other.Id, other.NodeType, other.NonShortestRootPathLevel)
        {
            this.itemId = other.itemId;
            this.shortestDistance = other.shortestDistance;
            this.maxShortestDistance = other.maxShortestDistance;
            this.references = new ArrayList<GraphNodeId>(other.references);
            this.referrers = new ArrayList<GraphNodeId>(other.referrers);
        }

        /// <summary>
        /// A node with no non-shortest root path level and equal shortest and max distances.
        /// </summary>
        internal ItemGraphNode(GraphNodeId id, GraphElementType type, T item, int maxShortestDistance)
            : base(id, type, int.MaxValue)
        {
            this.itemId = item;
            this.shortestDistance = this.maxShortestDistance = maxShortestDistance;
        }

        internal ItemGraphNode(GraphNodeId id, GraphElementType type, T item, int shortestDistance,
            int maxShortestDistance, int nonShortestRootPathLevel)
            : base(id, type, nonShortestRootPathLevel)
        {
            this.itemId = item;
            this.shortestDistance = shortestDistance;
            this.maxShortestDistance = maxShortestDistance;
        }

        /// <summary>
        /// Gets the item identifier for the node.
        /// </summary>
        public T ItemId
        {
            get { return this.itemId; }
        }

        public override object NodeKey
        {
            get { return this.itemId; }
        }

        public override int ShortestDistance
        {
            get { return this.shortestDistance; }
        }

        public override int MaxShortestDistance
        {
            get { return this.maxShortestDistance; }
        }

        public override IList<GraphNodeId> References
        {
            get { return this.references.List; }
            internal set
            {
                OnCacheInvalidate();
                this.references = new ArrayList<GraphNodeId>(value);
            }
        }

        public override IList<GraphNodeId> Referrers
        {
            get { return this.referrers.List; }
            internal set
            {
                OnCacheInvalidate();
                this.referrers = new ArrayList<GraphNodeId>(value);
            }
        }

        internal override void AddReference(ItemGraphNode<T> referencedNode)
        {
            OnCacheInvalidate();
            this.references.Add(referencedNode.Id);
        }

        internal override void RemoveReference(ItemGraphNode<T> referencedNode)
        {
            OnCacheInvalidate();
            this.references.Remove(referencedNode.Id);
        }

        internal void AddReferrer(SingleGraphNode<T> referrer)
        {
            OnCacheInvalidate();
            this.referrers.Add(referrer.Id);
        }

        internal void RemoveReferrer(SingleGraphNode<T> referrer)
        {
            OnCacheInvalidate();
            this.referrers.Remove(referrer.Id);
        }

        internal void SetDistance(int shortestDistance, int maxShortestDistance)
        {
            OnCacheInvalidate();
            this.shortestDistance = shortestDistance;
            this.maxShortestDistance = maxShortestDistance;
        }

        public override string ToString()
        {
            return "NodeId = " + this.itemId;
        }
    }
}
