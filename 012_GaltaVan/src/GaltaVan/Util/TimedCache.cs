/*
 * LRU cache whose entries also expire maxAge after they were last set. Lookups treat expired
 * entries as absent and drop them. When full, the cache first sweeps out all expired entries, at
 * most once per cleanupInterval, and only then evicts the least recently used entry. Entries sit
 * in a doubly linked list from entryTail (least recent) to entryHead (most recent), indexed by a
 * Hashtable.
 */
using System;
using System.Collections;

namespace GaltaVan.Util {
	public class TimedCache
	{
		private int size;
		private Hashtable entries;

		private int nEntries=0;

		private TimeSpan maxAge;
		private Entry entryHead=new Entry();
		private Entry entryTail=new Entry();

		private TimeSpan cleanupInterval;
		private TickCount tickCountLastCleanup;
		private bool hasTickCountLastCleanup=false;

		public TimedCache(int size, TimeSpan maxAge)
		{
			this.size=size;
			entries=new Hashtable();

			entryHead.prevEntry=entryTail;
			entryTail.nextEntry=entryHead;

			this.maxAge=maxAge;
			
			// Arbitrarily set cleanup interval to age/10
			this.cleanupInterval=TimeSpan.FromSeconds(maxAge.TotalSeconds/10.0);
		}

		public void CleanupEntries()
		{
			Entry entry=entryTail.nextEntry;
			TickCount now=TickCount.Now;
			
			tickCountLastCleanup=now;
			hasTickCountLastCleanup=true;

			// The whole list is scanned because gets reorder entries without refreshing
			// creationTime, so list order does not follow age.
			while (entry!=entryHead) {
				Entry next=entry.nextEntry;
				if (now-entry.creationTime>=maxAge) {

					Entry prev=entry.prevEntry;
					prev.nextEntry=next;
					next.prevEntry=prev;

					entries.Remove(entry.key);
					nEntries--;
				}
				entry=next;
			}
		}

		public object this[object key]
		{
			get
			{
				Entry entry=(Entry)entries[key];
				if (entry==null)
					return null;
				
				Entry next=entry.nextEntry;
				Entry prev=entry.prevEntry;
				
				prev.nextEntry=next;
				next.prevEntry=prev;

				// Age counts from the last set, not the last get.
				TimeSpan age=TickCount.Now-entry.creationTime;

				if (age<maxAge) {
				
					Entry oldHeadEntryPrevEntry=entryHead.prevEntry;

					entry.prevEntry=oldHeadEntryPrevEntry;
					entry.nextEntry=entryHead;

					oldHeadEntryPrevEntry.nextEntry=entry;
					entryHead.prevEntry=entry;

					return entry.obj;
				}
				else {
					// The expired entry, already unlinked above, is dropped from the map and from
					// the count.
					entries.Remove(key);
					nEntries--;
					return null;
				}
			}

			set
			{
				Entry entry=(Entry)entries[key];
				if (entry==null) {
					if (nEntries>=size) {
						// A sweep runs only if none has run yet or the last one is older than
						// cleanupInterval (maxAge/10, e.g. 6 s for a 60 s maxAge), which limits
						// the cost of repeated inserts into a full cache.
						if (!hasTickCountLastCleanup || TickCount.Now-tickCountLastCleanup>cleanupInterval)
							CleanupEntries();
					}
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
				// Every set, including an update of an existing key, restarts the entry's age.
				entry.creationTime=TickCount.Now;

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

		public bool Contains(object key)
		{
			// Checks only the map, so an expired entry that no get, Remove or sweep has dropped
			// yet still counts as present.
			return entries.Contains(key);
		}

		private class Entry
		{
			internal object key;
			internal object obj;
			internal Entry prevEntry;
			internal Entry nextEntry;

			internal TickCount creationTime;
		}
	}
}
