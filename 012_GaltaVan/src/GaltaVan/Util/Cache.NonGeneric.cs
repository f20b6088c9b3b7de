/*
 * Keeps up to size key/value pairs and, once full, reuses the least recently used entry for each
 * new key. A Hashtable maps keys to Entry nodes, and the nodes form a doubly linked list between
 * two sentinels. entryTail.nextEntry is the least recently used entry and entryHead.prevEntry the
 * most recent. Every get hit and every set moves the entry to just before entryHead.
 */
using System.Collections;

namespace GaltaVan.Util {
	public class Cache
	{
		private int size;
		private Hashtable entries;

		private int nEntries=0;

		private Entry entryHead=new Entry();
		private Entry entryTail=new Entry();
		

		public Cache(int size)
		{
			this.size=size;
			entries=new Hashtable();

			// An empty list is just the two sentinels pointing at each other.
			entryHead.prevEntry=entryTail;
			entryTail.nextEntry=entryHead;
		}
		public object this[object key]
		{
			get
			{
				Entry entry=(Entry)entries[key];
				// A missing key and a stored null value both read as null.
				if (entry==null)
					return null;
				
				Entry next=entry.nextEntry;
				Entry prev=entry.prevEntry;
				
				prev.nextEntry=next;
				next.prevEntry=prev;

				Entry oldHeadEntryPrevEntry=entryHead.prevEntry;

				entry.prevEntry=oldHeadEntryPrevEntry;
				entry.nextEntry=entryHead;

				oldHeadEntryPrevEntry.nextEntry=entry;
				entryHead.prevEntry=entry;

				return entry.obj;
			}

			set
			{
				Entry entry=(Entry)entries[key];
				if (entry==null) {
					if (nEntries<size) {
						entry=new Entry();
						nEntries++;
					}
					else {
						entry=entryTail.nextEntry;
						entries.Remove(entry.key);

						Entry next=entry.nextEntry;
						Entry prev=entry.prevEntry;
						
						prev.nextEntry=next;
						next.prevEntry=prev;
					}
					entry.key=key;
					entries[key]=entry;
				}
				else {
					Entry next=entry.nextEntry;
					Entry prev=entry.prevEntry;
						
					prev.nextEntry=next;
					next.prevEntry=prev;
				}
				entry.obj=value;

				Entry oldHeadEntryPrevEntry=entryHead.prevEntry;

				entry.prevEntry=oldHeadEntryPrevEntry;
				entry.nextEntry=entryHead;

				oldHeadEntryPrevEntry.nextEntry=entry;
				entryHead.prevEntry=entry;

			}
		}
		public void Remove(object key)
		{
			Entry entry=(Entry)entries[key];
			if (entry==null)
				return;
			entries.Remove(key);

			Entry next=entry.nextEntry;
			Entry prev=entry.prevEntry;
						
			prev.nextEntry=next;
			next.prevEntry=prev;

			nEntries--;

		}
		
		private class Entry
		{
			internal object key;
			internal object obj;
			internal Entry prevEntry;
			internal Entry nextEntry;
		}
	}
}
