/*
 * Models a collapsed graph node that stands for a whole InstanceSet at once, rather than one node
 * per instance. Membership is the set minus a private set of excluded ids: AddInternal moves an
 * instance into that excluded set, RemoveInternal takes it back out, and Visit clears it. Per-type
 * data, byte totals and the node key are derived lazily and dropped when membership changes, so
 * the next read rebuilds them from the current members. Lookups of single nodes defer to the
 * owning CollapsedInstanceRootGraph.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Represents an node in a CollapsedInstanceRootGraph collecting multiple instances.
    /// </summary>
    /// <remarks>
    /// Currently only the basic functionality of the <see cref="IGraphNode"/> is exposed and it is not a 
    /// particularly efficient class, particularly when traversing the graph will be rather slow.
    /// </remarks>
    public class RelatedInstancesNode : DynamicGraphNode<TypeInstanceId>, IInstancesNode
    {
        /// <summary>
        /// A null set is rejected. Each new node takes a fresh collapsed id from root and starts
        /// with no excluded instances.
        /// </summary>
        internal RelatedInstancesNode(CollapsedInstanceRootGraph root, GraphElementType type, InstanceSet instances)
            : base(root.AllocateCollapsedId(), type)
        {
            if (instances == null)
                throw new ArgumentNullException();

            _root = root;
            _instancesSet = instances;
            _removedInstances = root.Comparison.CreateInstanceSet();
        }


        /// <summary>
        /// The copy shares the same InstanceSet object, which UnionWith requires. It keeps the
        /// other node's key object, so both report the same NodeKey until membership changes. The
        /// excluded set is built anew from the other's through CreateInstanceSet, and the type
        /// cache dictionary is duplicated.
        /// </summary>
        internal RelatedInstancesNode(CollapsedInstanceRootGraph root, RelatedInstancesNode other)
            : base(other.Id, other.NodeType)
        {
            _root = root;
            _instancesSet = other._instancesSet;
            _removedInstances = root.Comparison.CreateInstanceSet(other._removedInstances);
            if (other._cachedTypes != null)
            {
                _cachedTypes = new Dictionary<ManagedType, CollapsedInstancesData>(other._cachedTypes);
            }

            _cachedInstanceCount = other._cachedInstanceCount;
            _cachedBytesCount = other._cachedBytesCount;
            _lockObject = other._lockObject;
        }

        #region IInstancesNode Members
        /// <summary>
        /// Triggers the lazy type scan, so the first read after a membership change walks the whole
        /// set.
        /// </summary>
        public long? BytesCount
        {
            get
            {
                CacheTypes();
                return _cachedBytesCount;
            }
        }


        public override CollapseDirection CollapseDirection
        {
            get
            {
                return CollapseDirection.Both;
            }
        }


        public IEnumerable<TypeInstanceId> Instances
        {
            get
            {
                // Members are filtered against the excluded set lazily, as the caller iterates.
                foreach (TypeInstanceId instance in _instancesSet)
                {
                    if (!_removedInstances.Contains(instance))
                        yield return instance;
                }
            }
        }


        public bool ContainsInstance(TypeInstanceId instanceId)
        {
            return _instancesSet.Contains(instanceId) && !_removedInstances.Contains(instanceId);
        }


        public int InstancesCount
        {
            get
            {
                // This assumes every removed instance is also in _instancesSet. AddInternal only
                // records instances found there, which keeps that true.
                return _instancesSet.Count - _removedInstances.Count;
            }
        }

        /// <summary>
        /// Distances are not tracked for a collapsed node, so both distance properties report
        /// Int32.MaxValue, the value that means unknown.
        /// </summary>
        public override int MaxShortestDistance
        {
            get { return Int32.MaxValue; }
        }


        public override int NodesCount
        {
            get { return _instancesSet.Count - _removedInstances.Count; }
        }


        public override int ShortestDistance
        {
            get { return Int32.MaxValue; }
        }

        public TypeInstanceId SingleInstance
        {
            get
            {
                // Returns the one remaining member, or TypeInstanceId.Empty when the node holds
                // zero or several instances.
                if (InstancesCount == 1)
                {
                    foreach (TypeInstanceId instance in _instancesSet)
                    {
                        if (!_removedInstances.Contains(instance))
                            return instance;
                    }
                }

                return TypeInstanceId.Empty;
            }
        }


        public override object NodeKey
        {
            get
            {
                // The key object is created on first use and set back to null when membership
                // changes, so a changed node gets a new identity on its next read.
                if (_lockObject == null)
                    _lockObject = new object();
                return _lockObject;
            }
        }


        internal InstanceSet InstancesSet
        {
            get { return _instancesSet; }
        }


        #endregion

        #region IInstancesNode Members




        public bool Contains(TypeInstanceId instanceId)
        {
            return _instancesSet.Contains(instanceId) && !_removedInstances.Contains(instanceId);
        }


        /// <summary>
        /// Returns the cached dictionary itself, not a copy. The comparison argument is ignored in
        /// favour of the root's.
        /// </summary>
        public IDictionary<ManagedType, CollapsedInstancesData> GetCollapsedTypes(ProfilerComparison comparison)
        {
            CacheTypes();
            return _cachedTypes;
        }


        public ManagedType GetSingleType(ProfilerComparison comparison)
        {
            CacheTypes();

            // Only a node whose members all have one type yields that type; zero or several types
            // give null.
            if (_cachedTypes.Count == 1)
            {
                using (Dictionary<ManagedType, CollapsedInstancesData>.KeyCollection.Enumerator enumerator = _cachedTypes.Keys.GetEnumerator())
                {
                    enumerator.MoveNext();
                    return enumerator.Current;
                }
            }
            else
                return null;
        }


        #endregion


        public override SingleGraphNode<TypeInstanceId> LookupSingleNode(TypeInstanceId itemId)
        {
            // Only the full set is checked, so an excluded instance is still looked up. An
            // existing node in the root graph is preferred; otherwise the root's LookupNode is
            // asked. Items outside the set give null.
            if (_instancesSet.Contains(itemId))
            {
                ItemGraphNode<TypeInstanceId> node = _root.RootGraph[itemId];
                if (node != null)
                    return node;

                return _root.LookupNode(this, itemId);
            }
            else
            {
                return null;
            }
        }


        internal override bool RemoveInternal(SingleGraphNode<TypeInstanceId> item)
        {
            ItemGraphNode<TypeInstanceId> node = item as ItemGraphNode<TypeInstanceId>;
            // Succeeds only for an item node whose id is in the set and currently excluded. That
            // instance then counts as a member again, so the caches and the key are reset.
            if (node != null && _instancesSet.Contains(node.ItemId) &&
                _removedInstances.Remove(node.ItemId))
            {
                _cachedTypes = null;
                _lockObject = null;
                return true;
            }
            else
                return false;
        }


        internal void UnionWith(RelatedInstancesNode node)
        {
            // Both nodes must share the very same InstanceSet object; any other pair throws
            // InvalidOperationException.
            if (!ReferenceEquals(_instancesSet, node._instancesSet))
                throw new InvalidOperationException();

            CloneIfModified(node.NodeType, node.NonShortestRootPathLevel);
            // After the merge, this node adopts the other node's key, so both share one identity,
            // and rebuilds its caches from its own membership.
            _cachedTypes = null;
            _lockObject = node.NodeKey;
            _cachedInstanceCount = node._cachedInstanceCount;
            _cachedBytesCount = node._cachedBytesCount;
        }


        internal override bool AddInternal(SingleGraphNode<TypeInstanceId> item)
        {
            ItemGraphNode<TypeInstanceId> node = item as ItemGraphNode<TypeInstanceId>;
            // Succeeds only for an item node whose id is in the set and not yet excluded. The
            // instance is then excluded, and the caches and the key are reset. Non-item nodes and
            // ids outside the set return false.
            if (node != null && _instancesSet.Contains(node.ItemId) &&
                _removedInstances.Add(node.ItemId))
            {
                _lockObject = null;
                _cachedTypes = null;
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// An item of the set that has a node of its own in the root graph is shown by that node,
        /// so it leaves this node's contents.
        /// </summary>
        internal void UpdateNode(ItemGraphNode<TypeInstanceId> node)
        {
            AddInternal(node);
        }

        /// <summary>
        /// Works out the per-type data ahead, so that a search can read it.
        /// </summary>
        internal void UpdateForSearch()
        {
            CacheTypes();
        }

        private void CacheTypes()
        {
            // Rebuilds only when the type cache has been cleared. Example: in a set of three
            // instances with one excluded, the other two having 24 and 40 bytes, the scan ends
            // with _cachedInstanceCount 2 and _cachedBytesCount 64.
            if (_cachedTypes == null && _root != null)
            {
                ProfilerComparison comparison = _root.Comparison;
                _cachedTypes = new Dictionary<ManagedType, CollapsedInstancesData>();
                _cachedInstanceCount = 0;
                _cachedBytesCount = 0;
                ProfiledProcess session = comparison.PrimaryProcess;
                
                foreach (TypeInstanceId instance in _instancesSet)
                {
                    if (!_removedInstances.Contains(instance))
                    {
                        TypeInstanceAccessor tia = comparison.GetTypeInstanceAccessor( instance );
                        ManagedType managedType = session.GetManagedType(tia.TypeId);
                        
                        CollapsedInstancesData cid;
                        // The first instance of a type creates that type's entry; later instances
                        // of the same type add to it.
                        if( !_cachedTypes.TryGetValue( managedType, out cid ) )
                        {
                            cid = new CollapsedInstancesData();
                            _cachedTypes.Add( managedType, cid );
                        }
                        cid.AddInstance( tia.Size );
                        _cachedInstanceCount++;
                        _cachedBytesCount += tia.Size;
                    }
                }
            }
        }
        internal void Visit()
        {
            // Clearing the excluded set returns every instance of the set to this node. The caches
            // and the key are reset only when something was excluded.
            if (_removedInstances.Count > 0)
            {
                _cachedTypes = null;
                _lockObject = null;
                _removedInstances.Clear();
            }
        }


        private Dictionary<ManagedType, CollapsedInstancesData> _cachedTypes;
        private readonly InstanceSet _instancesSet;
        private readonly InstanceSet _removedInstances;


        /// <summary>
        /// Holds the sum of member sizes from the last CacheTypes run; BytesCount reads it right
        /// after calling CacheTypes.
        /// </summary>
        private long _cachedBytesCount;


        private int _cachedInstanceCount;
        private CollapsedInstanceRootGraph _root;
        private object _lockObject;
    }
}
