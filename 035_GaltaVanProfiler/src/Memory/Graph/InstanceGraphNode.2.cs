/*
 * Represents a graph node that stands for exactly one type instance and answers the multi-instance
 * node interface using that single id. Every instance query (count, membership, enumeration,
 * single instance) is derived from the inherited ItemId, so the node adds no state of its own.
 * Type lookups go through a ProfilerComparison, which resolves the instance id to an accessor
 * whose TypeId is then looked up in the primary process. The collapsed-type summary is returned as
 * a private read-only dictionary holding one entry.
 */
namespace GaltaVan.Profiler.Memory.Graph {
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    
    
    public class InstanceGraphNode : ItemGraphNode<TypeInstanceId>, IInstancesNode {
        
        /// <summary>
        /// Passes every layout value unchanged to the base node.
        /// </summary>
        internal InstanceGraphNode(GraphNodeId graphId, GraphElementType elementType, TypeInstanceId itemId, int groupWidth, int width, int weight) : 
                base(graphId, elementType, itemId, groupWidth, width, weight) {
        }
        
        /// <summary>
        /// Used only by Clone; base(orig) carries over the node's state.
        /// </summary>
        private InstanceGraphNode(InstanceGraphNode orig) : 
                base(orig) {
        }
        
        /// <summary>
        /// Always null, so callers must handle a node that reports no byte count.
        /// </summary>
        public System.Nullable<long> BytesCount {
            get {
                return null;
            }
        }
        
        /// <summary>
        /// Builds a new one-element array on each read, holding just ItemId.
        /// </summary>
        public IEnumerable<TypeInstanceId> Instances {
            get {
                return new TypeInstanceId[] {
                        this.ItemId};
            }
        }
        
        /// <summary>
        /// Same test as Contains below: true only for an id equal to ItemId.
        /// </summary>
        public bool ContainsInstance(TypeInstanceId instanceId) {
            return (instanceId == this.ItemId);
        }
        
        public int InstancesCount {
            get {
                return 1;
            }
        }
        
        public TypeInstanceId SingleInstance {
            get {
                return this.ItemId;
            }
        }
        
        /// <summary>
        /// Returns null when ItemId is a freed instance id, and no accessor lookup is attempted in
        /// that case.
        /// </summary>
        public ManagedType GetSingleType(ProfilerComparison comparison) {
            if (!this.ItemId.IsFreedInstanceId()) {
                TypeInstanceAccessor typeInfo = comparison.GetTypeInstanceAccessor(this.ItemId);
                return comparison.PrimaryProcess.GetManagedType(typeInfo.TypeId);
            }
            return null;
        }
        
        public bool Contains(TypeInstanceId instanceId) {
            return (instanceId == this.ItemId);
        }
        
        /// <summary>
        /// For example, an instance of type T with size 24 yields the single entry T →
        /// CollapsedInstancesData(1, 24).
        /// </summary>
        public IDictionary<ManagedType, CollapsedInstancesData> GetCollapsedTypes(ProfilerComparison comparison) {
            TypeInstanceAccessor typeInfo = comparison.GetTypeInstanceAccessor(this.ItemId);
            ManagedType type = comparison.PrimaryProcess.GetManagedType(typeInfo.TypeId);
            return new SingleEntryDictionary<ManagedType, CollapsedInstancesData>(type, new CollapsedInstancesData(1, typeInfo.Size));
        }
        
        /// <summary>
        /// Returns a new node built through the private copy constructor.
        /// </summary>
        internal override GraphNode<TypeInstanceId> Clone() {
            return new InstanceGraphNode(this);
        }
        
        /// <summary>
        /// Holds exactly one key/value pair, so Count is always 1 and IsReadOnly is true. Every
        /// mutating member throws NotSupportedException.
        /// </summary>
        private sealed class SingleEntryDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
            
            private readonly TKey key;
            
            private readonly TValue value;
            
            public SingleEntryDictionary(TKey key, TValue value) {
                this.key = key;
                this.value = value;
            }
            
            public int Count {
                get {
                    return 1;
                }
            }
            
            public bool IsReadOnly {
                get {
                    return true;
                }
            }
            
            public ICollection<TKey> Keys {
                get {
                    return new TKey[] {
                            this.key};
                }
            }
            
            public ICollection<TValue> Values {
                get {
                    return new TValue[] {
                            this.value};
                }
            }
            
            /// <summary>
            /// Matches by calling Equals on the stored key; any other key throws
            /// KeyNotFoundException.
            /// </summary>
            public TValue this[TKey key] {
                get {
                    if (this.key.Equals(key)) {
                        return this.value;
                    }
                    throw new KeyNotFoundException();
                }
                set {
                    throw new NotSupportedException();
                }
            }
            
            public void Add(TKey key, TValue value) {
                throw new NotSupportedException();
            }
            
            public void Add(KeyValuePair<TKey, TValue> item) {
                throw new NotSupportedException();
            }
            
            public void Clear() {
                throw new NotSupportedException();
            }
            
            /// <summary>
            /// Compares the value with object.Equals, so two null values count as a match.
            /// </summary>
            public bool Contains(KeyValuePair<TKey, TValue> item) {
                return (this.key.Equals(item.Key) && object.Equals(this.value, item.Value));
            }
            
            public bool ContainsKey(TKey key) {
                return this.key.Equals(key);
            }
            
            /// <summary>
            /// Writes only the one pair at arrayIndex, so the array must have room at that index.
            /// </summary>
            public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
                array[arrayIndex] = new KeyValuePair<TKey, TValue>(this.key, this.value);
            }
            
            /// <summary>
            /// The iterator yields the single pair once and then ends.
            /// </summary>
            public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
                yield return new KeyValuePair<TKey, TValue>(this.key, this.value);
            }
            
            public bool Remove(TKey key) {
                throw new NotSupportedException();
            }
            
            public bool Remove(KeyValuePair<TKey, TValue> item) {
                throw new NotSupportedException();
            }
            
            /// <summary>
            /// On a miss, sets value to default and returns false instead of throwing as the
            /// indexer does.
            /// </summary>
            public bool TryGetValue(TKey key, out TValue value) {
                if (this.key.Equals(key)) {
                    value = this.value;
                    return true;
                }
                value = default(TValue);
                return false;
            }
            
            /// <summary>
            /// The non-generic enumerator yields the same single pair, boxed.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator() {
                yield return new KeyValuePair<TKey, TValue>(this.key, this.value);
            }
        }
    }
}
