using System.Collections.Generic;

namespace GaltaVan.Util.Collections
{
	/// <summary>
	/// A doubly linked list whose entries the caller keeps, so that an entry is removed in constant
	/// time. Removed entries can be handed back with Deallocate, for reuse by later adds when the list
	/// pools its entries.
	/// </summary>
	public sealed class LinkedList
	{
		private readonly bool poolEntries;
		private readonly Stack<LinkedListEntry> pool = new Stack<LinkedListEntry>();
		private LinkedListEntry head;

		public LinkedList(bool poolEntries)
		{
			this.poolEntries = poolEntries;
		}

		public LinkedListEntry Head
		{
			get { return head; }
		}

		public LinkedListEntry AddFirst(object value)
		{
			LinkedListEntry entry = pool.Count > 0 ? pool.Pop() : new LinkedListEntry();
			entry.Value = value;
			entry.prev = null;
			entry.next = head;
			if (head != null)
				head.prev = entry;
			head = entry;
			return entry;
		}

		public void Remove(LinkedListEntry entry)
		{
			if (entry.prev != null)
				entry.prev.next = entry.next;
			else
				head = entry.next;
			if (entry.next != null)
				entry.next.prev = entry.prev;
			entry.next = null;
			entry.prev = null;
		}

		/// <summary>
		/// Hands back a removed entry; its value is cleared.
		/// </summary>
		public void Deallocate(LinkedListEntry entry)
		{
			entry.Value = null;
			if (poolEntries)
				pool.Push(entry);
		}
	}
}
