/*
 * Represents a set of heap instances as one dynamic graph node with no root distance of its own.
 * Membership is filtered through the owning graph: an id belongs only while the graph maps it to
 * nothing or to this node, so instances that get their own nodes drop out. Per-type counts, the
 * instance total and the byte total are computed lazily by EnsureHasData and cached, with a null
 * collapsedTypes marking the cache stale; Initialize, AddParent and AddChild clear it. Copies and
 * merges share the InstanceSet object and take over the cached figures.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Metadata;

namespace GaltaVan.Profiler.Memory
{
    public class RelatedInstancesNode : DynamicGraphNode<TypeInstanceId>, IInstancesNode
    {
        /// <summary>
        /// Null until the copy constructor or Initialize sets it; while it is null, EnsureHasData
        /// computes nothing.
        /// </summary>
        private CollapsedInstanceRootGraph graph;
        private InstanceSet instances;

        private int instanceCount;
        private long bytesCount;
        /// <summary>
        /// Cache of per-type counts. Null means stale, and EnsureHasData then rebuilds it together
        /// with instanceCount and bytesCount.
        /// </summary>
        private Dictionary<ManagedType, CollapsedInstancesData> collapsedTypes;

        internal RelatedInstancesNode(GraphElementType type, InstanceSet instances)
            : base(type)
        {
            this.instances = instances;
        }

        internal RelatedInstancesNode(CollapsedInstanceRootGraph graph, RelatedInstancesNode b)
            : base(b.NodeType)
        {
            this.graph = graph;
            // The InstanceSet and the cached figures are shared with the source rather than
            // recomputed.
            this.instances = b.instances;
            this.collapsedTypes = b.collapsedTypes;
            this.instanceCount = b.instanceCount;
            this.bytesCount = b.bytesCount;
        }

        internal void Initialize(CollapsedInstanceRootGraph graph)
        {
            this.graph = graph;
            this.collapsedTypes = null;
        }

        #region Public Members

        public bool Contains(TypeInstanceId instanceId)
        {
            // An id counts only if it is in the set and no other node of the graph claims it.
            if (this.instances.Contains(instanceId))
            {
                if (graph[instanceId] == null || graph[instanceId] == this)
                {
                    return true;
                }
            }
            return false;
        }

        internal InstanceSet u => this.instances;

        public IEnumerable<TypeInstanceId> Instances
        {
            get
            {
                // Filtered anew on each enumeration, so the result follows the graph's current
                // nodes.
                foreach (TypeInstanceId instId in this.instances)
                {
                    GraphNode<TypeInstanceId> itemNode = this.graph[instId];
                    if (itemNode == null || itemNode == this)
                    {
                        yield return instId;
                    }
                }
            }
        }

        public override int ShortestDistance
        {
            get
            {
                return int.MaxValue;
            }
        }
        public override int MaxShortestDistance
        {
            get
            {
                return int.MaxValue;
            }
        }

        public override CollapseDirection CollapseDirection =>CollapseDirection.Both;

        public IDictionary<ManagedType, CollapsedInstancesData> CollapsedTypes
        {
            get
            {
                this.EnsureHasData();

                return this.collapsedTypes;
            }
        }

        public override int NodesCount
        {
            get
            {
                this.EnsureHasData();

                return this.instanceCount;
            }
        }

        public TypeInstanceId SingleInstance
        {
            get
            {
                // Reads instanceCount directly, so it relies on counts that an earlier read
                // computed or that were copied from another node.
                if (this.instanceCount == 1)
                {
                    foreach(var id in this.instances)
                    {
                        GraphNode<TypeInstanceId> node = this.graph[id];
                        if (node == null || node == this)
                        {
                            return id;
                        }
                    }
                }

                return TypeInstanceId.Empty;
            }
        }

        public ManagedType SingleType
        {
            get
            {
                this.EnsureHasData();
                ManagedType result;
                // Non-null only when every counted instance has the same managed type.
                if (this.collapsedTypes.Count == 1)
                {
                    using (var e = this.collapsedTypes.Keys.GetEnumerator())
                    {
                        e.MoveNext();
                        result = e.Current;
                    }
                }
                else
                {
                    result = null;
                }

                return result;
            }
        }

        public int InstancesCount
        {
            get
            {
                this.EnsureHasData();
                return this.instanceCount;
            }
        }

        public long? BytesCount
        {
            get
            {
                // Always returns a value here, despite the nullable type.
                this.EnsureHasData();
                return this.bytesCount;
            }
        }

        private void EnsureHasData()
        {
            // For example, instances A (24 bytes) and B (32 bytes) of one type, plus C claimed by
            // another node, give one type entry, instanceCount 2 and bytesCount 56.
            if (this.collapsedTypes == null &&
                    this.graph != null)
            {
                ProfilerComparison comparison = this.graph.Comparison;

                this.collapsedTypes = new Dictionary<ManagedType, CollapsedInstancesData>();
                this.instanceCount = 0;
                this.bytesCount = 0;
                ProfilerSession session = comparison.PrimarySession;

                foreach (TypeInstanceId id in this.instances)
                {
                    GraphNode<TypeInstanceId> itemNode = this.graph[id];
                    if (itemNode == null || itemNode == this)
                    {
                        TypeInstanceAccessor accessor = comparison.GetTypeInstanceAccessor(id);
                        ManagedType type = session.GetManagedType(accessor.TypeId);
                        CollapsedInstancesData data;
                        if (!this.collapsedTypes.TryGetValue(type, out data))
                        {
                            data = new CollapsedInstancesData();
                            this.collapsedTypes.Add(type, data);
                        }

                        data.AddInstance(accessor.Size);

                        this.instanceCount++;
                        this.bytesCount += accessor.Size;
                    }
                }
            }
        }

        #endregion

        #region GraphNode Member

        internal override bool AddParent(SingleGraphNode<TypeInstanceId> node)
        {
            ItemGraphNode<TypeInstanceId> itemNode = node as ItemGraphNode<TypeInstanceId>;
            // Accepts only item nodes for instances in the set and clears the cache, so the next
            // read recounts against the graph's current nodes; other nodes return false and leave
            // the cache alone.
            if (itemNode != null && this.instances.Contains(itemNode.NodeId))
            {
                this.collapsedTypes = null;

                return true;
            }
            return false;
        }

        internal override bool AddChild(SingleGraphNode<TypeInstanceId> node)
        {
            ItemGraphNode<TypeInstanceId> itemNode = node as ItemGraphNode<TypeInstanceId>;
            // Follows the same rule as AddParent.
            if (itemNode != null && this.instances.Contains(itemNode.NodeId))
            {
                this.collapsedTypes = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds an instance within the node.
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public override SingleGraphNode<TypeInstanceId> LookupSingleNode(TypeInstanceId itemId)
        {
            if (this.instances.Contains(itemId))
            {
                ItemGraphNode<TypeInstanceId> node = this.graph.RootGraph[itemId];
                if (node != null)
                    return node;
                else
                {
                    // For ids without an item node, a fresh detached node is made on each call,
                    // carrying this node's type and level int.MaxValue; it is not added to the
                    // graph here.
                    return new ItemGraphNode<TypeInstanceId>(NodeType, itemId, int.MaxValue);
                }
            }

            return null;
        }

        internal void MergeWith(RelatedInstancesNode b)
        {
            // Both nodes must share the same InstanceSet object; otherwise
            // InvalidOperationException is thrown.
            if (this.instances != b.instances)
            {
                throw new InvalidOperationException();
            }
            
            // Combines the type flags and keeps the lower non-shortest path level, then adopts b's
            // cached figures.
            base.AddNodeType(b.NodeType, b.NonShortestRootPathLevel);

            this.collapsedTypes = b.collapsedTypes;
            this.instanceCount = b.instanceCount;
            this.bytesCount = b.bytesCount;
        }

        #endregion
    }
}
