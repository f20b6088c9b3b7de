/*
 * Represents a collapsed graph node made of type instances and reports which managed types its
 * instances have, with per-type counts and sizes. The per-type dictionary is built lazily on the
 * first read of CommonType, CollapsedTypes or BytesCount. That build walks Nodes and resolves each
 * instance's type through the comparison's primary process. Once built, OnNodeAdded and
 * OnNodeRemoved update the dictionary in place; before that, both hooks skip work because the
 * dictionary is still null.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;

using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.Memory
{
    public class InstanceCollapsedGraphNode : CollapsedGraphNode<TypeInstanceId>, IInstancesNode
    {
        /// <summary>
        /// Null means not yet built; the add and remove hooks rely on this to do nothing until a
        /// reader forces the build.
        /// </summary>
        Dictionary<ManagedType, Graph.CollapsedInstancesData>? collapsedTypes;
        /// <summary>
        /// Summed from instance sizes during the lazy build in EnsureCollapsedTypes.
        /// </summary>
        long bytesCount;
        /// <summary>
        /// Cached only while exactly one type is present; cleared whenever a second type appears
        /// or the cached type's last instance is removed.
        /// </summary>
        ManagedType? commonType;
        readonly ProfilerComparison comparison;

        /// <summary>
        /// The comparison comes from the collapsed graph and is used to turn instance ids into
        /// accessors and managed types.
        /// </summary>
        internal InstanceCollapsedGraphNode(GraphNodeId id, CollapsedInstanceRootGraph collapsedGraph)
            : base(id, collapsedGraph)
        {
            this.comparison = collapsedGraph.Comparison;
        }

        /// <summary>
        /// Copy constructor: each Graph.CollapsedInstancesData is cloned, so later adds or removes on the
        /// copy do not change this node's tallies.
        /// </summary>
        InstanceCollapsedGraphNode(InstanceCollapsedGraphNode node, CollapsedRootGraph<TypeInstanceId> collapsedGraph) : base(node, collapsedGraph)
        {
            this.comparison = node.comparison;

            if (node.collapsedTypes != null)
            {
                this.collapsedTypes = new Dictionary<ManagedType, Graph.CollapsedInstancesData>();
                foreach (var item in node.collapsedTypes)
                {
                    this.collapsedTypes.Add(item.Key, new Graph.CollapsedInstancesData(item.Value));
                }
            }

            this.commonType = node.commonType;
            this.bytesCount = node.bytesCount;
        }

        internal override CollapsedGraphNode<TypeInstanceId> CopyForRoot(CollapsedRootGraph<TypeInstanceId> collapsedGraph)
        {
            return new InstanceCollapsedGraphNode(this, collapsedGraph);
        }

        /// <summary>
        /// The dictionary is emptied but kept non-null, so the hooks go on updating it as nodes are
        /// added again.
        /// </summary>
        internal override void ClearInternal()
        {
            base.ClearInternal();
            if (this.collapsedTypes != null)
                this.collapsedTypes.Clear();
            this.commonType = null;
        }

        public ManagedType? CommonType
        {
            get
            {
                this.EnsureCollapsedTypes();

                // Fills the cache only when exactly one type is present: one key gets cached and
                // returned, while two keys leave it null and null is returned.
                if (this.commonType == null && this.collapsedTypes!.Count == 1)
                {
                    // The loop with break takes the single key out of the key collection.
                    foreach (var type in this.collapsedTypes.Keys)
                    {
                        this.commonType = type;
                        break;
                    }
                }

                return this.commonType;
            }
        }

        /// <summary>
        /// Hands out the live dictionary itself, so callers see later adds and removes.
        /// </summary>
        public IDictionary<ManagedType, Graph.CollapsedInstancesData> CollapsedTypes
        {
            get
            {
                this.EnsureCollapsedTypes();
                return this.collapsedTypes!;
            }
        }

        /// <summary>
        /// Nullable in signature, but this getter always returns a value once the build has run.
        /// </summary>
        public long? BytesCount
        {
            get
            {
                this.EnsureCollapsedTypes();
                return this.bytesCount;
            }
        }

        protected override void OnNodeAdded(SingleGraphNode<TypeInstanceId> node)
        {
            // Update collapsed types
            if (this.collapsedTypes != null)
            {
                // The cast assumes every single node passed in is an
                // ItemGraphNode<TypeInstanceId>; any other kind throws InvalidCastException.
                var typeNode = ((ItemGraphNode<TypeInstanceId>) node);
                var instance = this.comparison.GetTypeInstanceAccessor(typeNode.ItemId);
                var type = this.comparison.PrimaryProcess.GetManagedType(instance.TypeId);

                if (!this.collapsedTypes.TryGetValue(type, out var data))
                {
                    data = new Graph.CollapsedInstancesData();
                    this.collapsedTypes.Add(type, data);
                    // A second distinct type means the instances no longer share one type, so the
                    // cached type is dropped.
                    if (this.collapsedTypes.Count > 1)
                        this.commonType = null;
                }

                var size = instance.Size;
                data.AddInstance(size);
            }
        }

        protected override void OnNodeRemoved(SingleGraphNode<TypeInstanceId> node)
        {
            // Update collapsed types
            if (this.collapsedTypes != null)
            {
                var typeNode = ((ItemGraphNode<TypeInstanceId>)node);
                var instance = this.comparison.GetTypeInstanceAccessor(typeNode.ItemId);
                var type = this.comparison.PrimaryProcess.GetManagedType(instance.TypeId);

                // A type that is not in the dictionary is ignored.
                if (this.collapsedTypes.TryGetValue(type, out var data))
                {
                    data.RemoveInstance(instance.Size);
                    // Empty types are removed so that Count counts only types still present; for
                    // example, with two types where one drops to zero, one key is left and the
                    // next CommonType read caches it.
                    if (data.InstancesCount == 0)
                    {
                        this.collapsedTypes.Remove(type);
                        if (this.commonType == type)
                            this.commonType = null;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the dictionary once; later calls return at once because the field is no longer
        /// null.
        /// </summary>
        void EnsureCollapsedTypes()
        {
            if (this.collapsedTypes == null)
            {
                this.collapsedTypes = new Dictionary<ManagedType, Graph.CollapsedInstancesData>();
                this.bytesCount = 0;
                foreach (GraphNodeId nodeId in this.Nodes)
                {
                    // Node ids are resolved through BaseGraph to reach the item id of each
                    // instance.
                    var node = (ItemGraphNode<TypeInstanceId>)this.BaseGraph.GetNode(nodeId);
                    var instance = this.comparison.GetTypeInstanceAccessor(node.ItemId);
                    var type = this.comparison.PrimaryProcess.GetManagedType(instance.TypeId);

                    if (!this.collapsedTypes.TryGetValue(type, out var data))
                    {
                        data = new Graph.CollapsedInstancesData();
                        this.collapsedTypes.Add(type, data);
                        if (this.collapsedTypes.Count > 1)
                            this.commonType = null;
                    }

                    data.AddInstance(instance.Size);
                    this.bytesCount += instance.Size;
                }
            }
        }

        public ManagedType? SingleType
        {
            get
            {
                return this.CommonType;
            }
        }

        /// <summary>
        /// Always Empty, since this node stands for a group of instances rather than a single one.
        /// </summary>
        public TypeInstanceId SingleInstance
        {
            get
            {
                return TypeInstanceId.Empty;
            }
        }

        /// <summary>
        /// A lazy iterator: ids are resolved from Nodes afresh on each enumeration.
        /// </summary>
        public IEnumerable<TypeInstanceId> Instances
        {
            get
            {
                foreach (GraphNodeId nodeId in this.Nodes)
                {
                    yield return ((ItemGraphNode<TypeInstanceId>)this.BaseGraph.GetNode(nodeId)).ItemId;
                }
            }
        }

        /// <summary>
        /// Each member node is one instance, so the node count is the instance count.
        /// </summary>
        public int InstancesCount
        {
            get
            {
                return this.NodesCount;
            }
        }

        public bool ContainsInstance(TypeInstanceId instanceId)
        {
            return this.LookupSingleNode(instanceId) != null;
        }

        /// <summary>
        /// The comparison argument is not used; the node's own comparison from construction is used
        /// instead.
        /// </summary>
        public ManagedType? GetSingleType(ProfilerComparison comparison)
        {
            return this.CommonType;
        }

        public IDictionary<ManagedType, Graph.CollapsedInstancesData> GetCollapsedTypes(ProfilerComparison comparison)
        {
            return this.CollapsedTypes;
        }
    }
}
