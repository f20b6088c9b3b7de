/*
 * Represents a memory-graph node that stands for exactly one type instance, held as its ItemId.
 * The IInstancesNode members report that instance, a count of one and no byte count. Type and size
 * lookups go through the comparison's instance accessor and the primary process. GetCollapsedTypes
 * returns its one result in a private read-only dictionary that holds a single entry. Clone goes
 * through the private copy constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
	/// <summary>
	/// Graph node related to a specific instance specified by <c>Instances</c>.
	/// </summary>
	public class InstanceGraphNode : ItemGraphNode<TypeInstanceId>, IInstancesNode
	{
		#region Construction

		internal InstanceGraphNode(
			GraphNodeId nodeId,
			GraphElementType nodeType,
			TypeInstanceId itemId,
			int generationXValue,
			int totalCount,
			int graphId) : base(nodeId, nodeType, itemId, generationXValue, totalCount, graphId)
		{

		}

		private InstanceGraphNode(InstanceGraphNode template)
			:base(template)
		{
		}

		#endregion

		#region IInstancesNode Members

		/// <summary>
		/// No byte total is given on this node; the instance's size is available through
		/// GetCollapsedTypes instead.
		/// </summary>
		public long? BytesCount => null;
		/// <summary>
		/// A new one-element array is built on every access, so callers cannot change the node
		/// through it.
		/// </summary>
		public IEnumerable<TypeInstanceId> Instances => new[] { ItemId };

		public bool ContainsInstance(TypeInstanceId instanceId)
		{
			return (instanceId == this.ItemId);
		}

		public int InstancesCount => 1;

		public TypeInstanceId SingleInstance => ItemId;

		/// <summary>
		/// Returns null when ItemId is the null id; otherwise it reads the instance's TypeId
		/// through the comparison and resolves it in the primary process.
		/// </summary>
		public ManagedType GetSingleType(ProfilerComparison comparison)
		{
			if (!ItemId.IsNull)
			{
				var typeInstance = comparison.GetTypeInstanceAccessor(ItemId);
				return comparison.PrimaryProcess.GetManagedType(typeInstance.TypeId);
			}
			else
				return null;
		}

		public bool Contains(TypeInstanceId instanceId)
		{
			return ItemId == instanceId;
		}

        /// <summary>
        /// Yields one entry keyed by the instance's managed type, with a count of 1 and the
        /// instance's own Size.
        /// </summary>
        public IDictionary<ManagedType, CollapsedInstancesData> GetCollapsedTypes(ProfilerComparison comparison)
        {
            var instance = comparison.GetTypeInstanceAccessor(ItemId);
            ManagedType type = comparison.PrimaryProcess.GetManagedType(instance.TypeId);
            return new SingleEntryDictionary<ManagedType, CollapsedInstancesData>(type, new CollapsedInstancesData(1, instance.Size));
        }

		#endregion

		/// <summary>
		/// Uses the copy constructor so the clone keeps the InstanceGraphNode type rather than the
		/// base type.
		/// </summary>
		internal override GraphNode<TypeInstanceId> Clone()
		{
			return new InstanceGraphNode(this);
		}

		/// <summary>
		/// Read-only dictionary holding exactly one entry.
		/// </summary>
		private sealed class SingleEntryDictionary<TKey, TValue> : IDictionary<TKey, TValue>
		{
			private readonly TKey key;
			private readonly TValue value;

			public SingleEntryDictionary(TKey key, TValue value)
			{
				this.key = key;
				this.value = value;
			}

			public int Count => 1;

			public bool IsReadOnly => true;

			public ICollection<TKey> Keys => new[] { this.key };

			public ICollection<TValue> Values => new[] { this.value };

			/// <summary>
			/// The getter returns the value only for a key equal to the stored one and otherwise
			/// throws KeyNotFoundException; the setter throws like every other mutator.
			/// </summary>
			public TValue this[TKey key]
			{
				get
				{
					if (this.key.Equals(key))
						return this.value;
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

			/// <summary>
			/// The key is matched with the stored key's Equals, and the value with object.Equals,
			/// so a null stored value matches a null item value.
			/// </summary>
			public bool Contains(KeyValuePair<TKey, TValue> item)
			{
				return this.key.Equals(item.Key) && object.Equals(this.value, item.Value);
			}

			public bool ContainsKey(TKey key)
			{
				return this.key.Equals(key);
			}

			/// <summary>
			/// Writes the single pair at arrayIndex; range checking is left to the array's own
			/// indexer.
			/// </summary>
			public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
			{
				array[arrayIndex] = new KeyValuePair<TKey, TValue>(this.key, this.value);
			}

			/// <summary>
			/// The generic and non-generic enumerators both yield the same single pair.
			/// </summary>
			public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
			{
				yield return new KeyValuePair<TKey, TValue>(this.key, this.value);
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
				if (this.key.Equals(key))
				{
					value = this.value;
					return true;
				}
				value = default(TValue);
				return false;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				yield return new KeyValuePair<TKey, TValue>(this.key, this.value);
			}
		}
	}

    public partial class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId => this.resourceInstanceId;
    }
}
