/*
 * Represents one type instance, its ItemId, as a graph node. Every instance query (Instances,
 * Contains, ContainsInstance, InstancesCount, SingleInstance) is answered from that single id.
 * Type lookups go through a ProfilerComparison: it first gets an accessor for the instance, then
 * resolves the accessor's TypeId against the primary process. GetCollapsedTypes returns its result
 * as a read-only dictionary that holds exactly one entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GaltaVan.Diagnostics;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Graph
{
    using Services;

    public class InstanceGraphNode : ItemGraphNode<TypeInstanceId>, IInstancesNode
    {
        #region Constructors

        internal InstanceGraphNode(GraphNodeId id, GraphElementType elementType,
            TypeInstanceId selectedId, int instanceCount)
            : base(id, elementType, selectedId, instanceCount)
        {
        }

        internal InstanceGraphNode(GraphNodeId id, GraphElementType elementType,
            TypeInstanceId selectedId, int instanceCount, int internalEdgeCount,
            int externalEdgeCount)
            : base(
                id, elementType, selectedId, instanceCount, internalEdgeCount, externalEdgeCount)
        {
        }

        private InstanceGraphNode(InstanceGraphNode other)
            : base(other)
        {
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Always null here, so this node reports no byte count; the instance's size appears only
        /// through GetCollapsedTypes.
        /// </summary>
        public long? BytesCount => null;

        /// <summary>
        /// A new one-element array is built on every read, so callers never share a buffer.
        /// </summary>
        public IEnumerable<TypeInstanceId> Instances => new TypeInstanceId[] { ItemId };

        public bool ContainsInstance(TypeInstanceId instanceId)
        {
            return instanceId == ItemId;
        }

        public int InstancesCount => 1;

        public TypeInstanceId SingleInstance => ItemId;

        public ManagedType GetSingleType(ProfilerComparison comparison)
        {
            // An origin id has no instance behind it to look up, so the method returns null
            // instead of a type.
            if (!ItemId.IsOriginId)
            {
                var instanceAccessor = comparison.GetTypeInstanceAccessor(ItemId);
                var instanceType = comparison.PrimaryProcess.GetManagedType(instanceAccessor.TypeId);
                return instanceType;
            }
            else
            {
                return null;
            }
        }

        public bool Contains(TypeInstanceId instanceId)
        {
            return instanceId == ItemId;
        }

        /// <summary>
        /// Maps the instance's type to data built from a count of 1 and the accessor's Size. For
        /// example, a single 24-byte instance yields one entry: its type with (1, 24). Unlike
        /// GetSingleType, this method does not test IsOriginId first.
        /// </summary>
        public IDictionary<ManagedType, CollapsedInstancesData> GetCollapsedTypes(ProfilerComparison comparison)
        {
            var instanceAccessor = comparison.GetTypeInstanceAccessor(ItemId);
            var instanceType = comparison.PrimaryProcess.GetManagedType(instanceAccessor.TypeId);

            return new SingleEntryDictionary<ManagedType, CollapsedInstancesData>(instanceType, new CollapsedInstancesData(1, instanceAccessor.Size));
        }


        #endregion

        #region Internal Members

        /// <summary>
        /// Uses the private copy constructor so the clone keeps the concrete InstanceGraphNode
        /// type.
        /// </summary>
        internal override GraphNode<TypeInstanceId> Clone()
        {
            return new InstanceGraphNode(this);
        }

        #endregion

        #region Private Types

        /// <summary>
        /// An immutable IDictionary that holds one key/value pair. Every mutating member throws
        /// NotSupportedException. Lookups compare the stored key using its Equals.
        /// </summary>
        private class SingleEntryDictionary<TKey, TValue> : IDictionary<TKey, TValue>
        {
            private readonly TKey m_key;

            private readonly TValue m_value;

            public SingleEntryDictionary(TKey key, TValue value)
            {
                m_key = key;
                m_value = value;
            }

            public int Count => 1;

            public bool IsReadOnly => true;

            public ICollection<TKey> Keys => new TKey[] { m_key };

            public ICollection<TValue> Values => new TValue[] { m_value };

            public TValue this[TKey key]
            {
                get
                {
                    if (m_key.Equals(key))
                    {
                        return m_value;
                    }

                    throw new KeyNotFoundException();
                }
                set => throw new NotSupportedException();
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
                // The value is compared with the static Equals, so a null stored value matches a
                // null item value.
                return m_key.Equals(item.Key) && Equals(m_value, item.Value);
            }

            public bool ContainsKey(TKey key)
            {
                return m_key.Equals(key);
            }

            public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
            {
                // Writes the single pair at arrayIndex; the only bounds check is the array's own
                // indexing.
                array[arrayIndex] = new KeyValuePair<TKey, TValue>(m_key, m_value);
            }

            public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
            {
                yield return new KeyValuePair<TKey, TValue>(m_key, m_value);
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
                // On a miss, value is set to default(TValue) and the method returns false, where
                // the indexer throws KeyNotFoundException instead.
                if (m_key.Equals(key))
                {
                    value = m_value;
                    return true;
                }

                value = default(TValue);
                return false;
            }

            /// <summary>
            /// The non-generic enumerator yields the same single pair, boxed as an object.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                yield return new KeyValuePair<TKey, TValue>(m_key, m_value);
            }
        }

        #endregion
    }
}
