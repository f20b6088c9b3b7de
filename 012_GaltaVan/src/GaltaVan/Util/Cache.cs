/*
 * Fixed-capacity key/value cache that evicts the least recently used entry. A dictionary maps each
 * key to an entry that also sits in a doubly linked list between two sentinel nodes. Every read or
 * write moves that key's entry next to the head sentinel, so the entry after the tail sentinel is
 * always the oldest. When a new key arrives and the cache is full, that oldest entry is unlinked
 * and reused.
 */
using System.Collections.Generic;

namespace GaltaVan.Util
{
    public class Cache<T,S>
    {
        private int size;
        private Dictionary<T,Entry> entries;
        private int nEntries;
        private Entry entryHead = new Entry(); // most recent
        private Entry entryTail = new Entry(); // least recent (about to be discarded)

        public Cache(int size)
        {
            this.size = size;
            entries = new Dictionary<T,Entry>();
            // Linking the sentinels to each other forms the empty list, so unlinking and inserting
            // real entries never needs a null check.
            entryHead.prevEntry = entryTail;
            entryTail.nextEntry = entryHead;
        }
        public bool ContainsKey(T key) 
        {
            return entries.ContainsKey(key);
        }
        public S this[T key] 
        {
            get
            {
                // A missing key throws from the dictionary indexer, so check ContainsKey first; a
                // successful read also counts as use and moves the entry to the head.
                Entry e = entries[key];

                Entry next = e.nextEntry;
                Entry prev = e.prevEntry;
                prev.nextEntry = next;
                next.prevEntry = prev;

                Entry pp = entryHead.prevEntry;
                e.prevEntry = pp;
                e.nextEntry = entryHead;
                pp.nextEntry = e;
                entryHead.prevEntry = e;

                return e.obj;
            }
            set
            {
                Entry e;

                if (!entries.ContainsKey(key)) 
                {
                    if (nEntries < size) 
                    {
                        e = new Entry();
                        nEntries++;
                    } 
                    else 
                    {
                        // At capacity the oldest entry is recycled: with size 2, setting A, then
                        // B, then C drops A and reuses its entry for C.
                        e = entryTail.nextEntry;
                        entries.Remove(e.key);

                        Entry next = e.nextEntry;
                        Entry prev = e.prevEntry;
                        prev.nextEntry = next;
                        next.prevEntry = prev;
                    }
                    e.key = key;
                    entries[key] = e;
                }
                else 
                {
                    e = entries[key];

                    Entry next = e.nextEntry;
                    Entry prev = e.prevEntry;
                    prev.nextEntry = next;
                    next.prevEntry = prev;
                }

                e.obj = value;

                // Inserting just before the head sentinel marks this entry as the most recently
                // used.
                Entry pp = entryHead.prevEntry;
                e.prevEntry = pp;
                e.nextEntry = entryHead;
                pp.nextEntry = e;
                entryHead.prevEntry = e;
            }
        }
        public void Remove(T key) 
        {
            if (!entries.ContainsKey(key))
                return;

            Entry e = entries[key];
            if (e == null)
                return;
            entries.Remove(key);
            Entry next = e.nextEntry;
            Entry prev = e.prevEntry;

            prev.nextEntry = next;
            next.prevEntry = prev;
            
            // Lowering the count lets the next new key allocate a fresh entry instead of evicting
            // one.
            nEntries--;
        }
        public void Clear()
        {
            entryHead.prevEntry = entryTail;
            entryTail.nextEntry = entryHead;
            entries.Clear();
            nEntries = 0;
        }

        class Entry
        {
            internal T key;
            internal S obj;
            internal Entry prevEntry;
            internal Entry nextEntry;
        }
    }
}
