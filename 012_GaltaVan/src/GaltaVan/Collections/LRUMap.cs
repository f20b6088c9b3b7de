using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Collections
{
	/// <summary>
	/// A map of limited capacity: setting a new key when it is full drops the least recently used
	/// entry. Reading or setting a key makes it the most recently used one. Not thread safe.
	/// </summary>
	public class LRUMap
	{
		private readonly int capacity;
		private readonly Hashtable entries = new Hashtable();
		private readonly LinkedList<DictionaryEntry> order = new LinkedList<DictionaryEntry>();

		public LRUMap(int capacity)
		{
			this.capacity = capacity;
		}

		/// <summary>
		/// The value of the key, or null when it is not in the map.
		/// </summary>
		public object this[object key]
		{
			get
			{
				LinkedListNode<DictionaryEntry> node = (LinkedListNode<DictionaryEntry>)entries[key];
				if (node == null)
					return null;
				order.Remove(node);
				order.AddFirst(node);
				return node.Value.Value;
			}
			set
			{
				Remove(key);
				if (entries.Count >= capacity && order.Last != null)
					Remove(order.Last.Value.Key);
				entries[key] = order.AddFirst(new DictionaryEntry(key, value));
			}
		}

		public void Remove(object key)
		{
			LinkedListNode<DictionaryEntry> node = (LinkedListNode<DictionaryEntry>)entries[key];
			if (node != null)
			{
				order.Remove(node);
				entries.Remove(key);
			}
		}
	}
}
