/*
 * Models a graph node that stands for exactly one object instance, identified by the ItemId
 * inherited from ItemGraphNode. The IInstancesNode members answer from that one id: the instance
 * list, the count and the membership tests need no lookups. The type and size are resolved on
 * demand through the ProfilerComparison passed in. GetCollapsedTypes wraps its single type entry
 * in a small read-only dictionary nested here, so callers get the same IDictionary shape as nodes
 * that hold many instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Represents an instance node in an instance graph, i.e. a node representing a unique instance in the graph.
    /// </summary>
    /// <remarks>
    /// Currently only the basic functionality of the <see cref="IGraphNode"/> is exposed and it is not a 
    /// particularly efficient class, particularly when traversing the graph will be rather slow.
    /// </remarks>
    public class InstanceGraphNode : ItemGraphNode<TypeInstanceId>, IInstancesNode
    {
        /// <summary>
        /// The base sets both the shortest and the max shortest distance to maxShortestDistance,
        /// and gives int.MaxValue as the non-shortest root path level.
        /// </summary>
        internal InstanceGraphNode(GraphNodeId id, GraphElementType type, TypeInstanceId item, int maxShortestDistance)
            : base(id, type, item, maxShortestDistance)
        {
        }


        /// <summary>
        /// When type includes RootReferrer and either distance is int.MaxValue, the base marks the
        /// node as outside.
        /// </summary>
        internal InstanceGraphNode(GraphNodeId id, GraphElementType type, TypeInstanceId item, int shortestDistance,
                                   int maxShortestDistance, int nonShortestRootPathLevel)
            : base(id, type, item, shortestDistance, maxShortestDistance, nonShortestRootPathLevel)
        {
        }


        /// <summary>
        /// Used by CopyNode. The base constructor gives the copy its own reference and referrer
        /// lists, so later edits to one node leave the other unchanged.
        /// </summary>
        private InstanceGraphNode(InstanceGraphNode other)
            : base(other)
        {
        }


        /// <summary>
        /// No byte count is reported for a single instance node; the instance's size is available
        /// through GetCollapsedTypes instead.
        /// </summary>
        public long? BytesCount
        {
            get { return null; }
        }


        public IEnumerable<TypeInstanceId> Instances
        {
            get
            {
                // A new one-element array is built on each read.
                return new[] {ItemId};
            }
        }


        public bool ContainsInstance(TypeInstanceId instanceId)
        {
            return instanceId == ItemId;
        }


        public int InstancesCount
        {
            get { return 1; }
        }


        public TypeInstanceId SingleInstance
        {
            get { return ItemId; }
        }


        /// <summary>
        /// Reads the instance's type id through the comparison's accessor and resolves it in the
        /// primary session; a single instance always has exactly one type.
        /// </summary>
        public ManagedType GetSingleType(ProfilerComparison comparison)
        {
            TypeInstanceAccessor tia = comparison.GetTypeInstanceAccessor( ItemId );
            return comparison.PrimarySession.GetManagedType( tia.TypeId );
        }

        public bool Contains(TypeInstanceId instanceId)
        {
            return instanceId == ItemId;
        }

        public IDictionary<ManagedType, CollapsedInstancesData> GetCollapsedTypes(ProfilerComparison comparison)
        {
            TypeInstanceAccessor tia = comparison.GetTypeInstanceAccessor( ItemId );
            ManagedType managedType = comparison.PrimarySession.GetManagedType( tia.TypeId );

            // The single entry is built from a count of 1 and the instance's own size, as read
            // from the accessor.
            return new SingleValueDictionary<ManagedType, CollapsedInstancesData>( managedType, new CollapsedInstancesData(1, tia.Size));
        }

        internal override GraphNode<TypeInstanceId> CopyNode()
        {
            return new InstanceGraphNode(this);
        }


        /// <summary>
        /// A read-only dictionary containing a single key/value pair.
        /// </summary>
        private class SingleValueDictionary<TKey, TValue> : IDictionary<TKey, TValue>
        {
            private readonly TKey _key;
            private readonly TValue _value;

            /// <summary>
            /// Holds one fixed pair. Every mutating member throws NotSupportedException, and
            /// IsReadOnly reports true.
            /// </summary>
            public SingleValueDictionary(TKey key, TValue value)
            {
                _key = key;
                _value = value;
            }


            public int Count
            {
                get { return 1; }
            }


            public bool IsReadOnly
            {
                get { return true; }
            }


            public ICollection<TKey> Keys
            {
                // Keys and Values each build a new one-element array on every call.
                get { return new[] {_key}; }
            }


            public ICollection<TValue> Values
            {
                get { return new[] {_value}; }
            }


            public TValue this[TKey key]
            {
                get
                {
                    // A lookup of any other key throws KeyNotFoundException, as Dictionary does.
                    if (_key.Equals(key))
                        return _value;

                    throw new KeyNotFoundException();
                }
                set
                {
                    throw new NotSupportedException();
                }
            }


            public void Add(TKey key, TValue value)
            {
                throw new NotSupportedException();
            }


            public void Add(KeyValuePair<TKey, TValue> item)
            {
                throw new NotSupportedException();
            }


            public void Clear()
            {
                throw new NotSupportedException();
            }


            public bool Contains(KeyValuePair<TKey, TValue> item)
            {
                // Values are compared with object.Equals, so a null value can still match.
                return _key.Equals(item.Key) && object.Equals(_value, item.Value);
            }


            public bool ContainsKey(TKey key)
            {
                return _key.Equals(key);
            }


            public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
            {
                // Writes the one pair at arrayIndex only.
                array[arrayIndex] = new KeyValuePair<TKey, TValue>(_key, _value);
            }


            public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
            {
                yield return new KeyValuePair<TKey, TValue>(_key, _value);
            }


            public bool Remove(TKey key)
            {
                throw new NotSupportedException();
            }


            public bool Remove(KeyValuePair<TKey, TValue> item)
            {
                throw new NotSupportedException();
            }


            public bool TryGetValue(TKey key, out TValue value)
            {
                // On a miss, value is set to default(TValue) and false is returned.
                if (_key.Equals(key))
                {
                    value = _value;
                    return true;
                }

                value = default(TValue);
                return false;
            }


            IEnumerator IEnumerable.GetEnumerator()
            {
                yield return new KeyValuePair<TKey, TValue>(_key, _value);
            }
        }
    }
}
