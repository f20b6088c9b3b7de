/*
 * Implements hashtables whose entries are Link structs pooled in a shared Context instead of
 * per-table objects. Each table keeps bucket heads in hashArray and the head of a doubly linked
 * list of its entries in indexEnumHead, both holding link indices, with 0 meaning none because
 * slot 0 of the pool is never handed out. Every table operation locks the Context, so tables
 * sharing one Context run one at a time. When enough links are free, the Context compacts the pool
 * and renumbers every index array registered with it, which is why tables register their arrays
 * when built and unregister them when finalized.
 */
using System;
using System.Collections;

namespace GaltaVan.Util
{
	public class GarbageConservativeHashtable
	{
		/// <summary>
		/// Owns the link pool and a stack of free slots, freeLinkIndices[0..nFreeLinks), popped by
		/// put and pushed by remove and flush; indexArrays holds, by reference, every int array
		/// whose values are link indices.
		/// </summary>
		public class Context
		{
			internal class Test
			{
				~Test()
				{
				}
			}

			private Hashtable indexArrays = new Hashtable();
			internal int initialLinkArraySize;
			internal Link[] linkArray;
			internal int[] freeLinkIndices;
			internal int nFreeLinks;
			internal int shrinkThreshold;
			public Context(int initialLinkArraySize)
			{
				this.initialLinkArraySize = initialLinkArraySize;
				linkArray = new Link[initialLinkArraySize];
				freeLinkIndices = new int[initialLinkArraySize];
                // Pushes slots from initialLinkArraySize-1 down to 1, so slot 0 is never free and
                // the first pop returns 1; a size of 64 gives 63 free links.
                for (int ii = initialLinkArraySize; --ii > 0; )
                {
                    freeLinkIndices[nFreeLinks++] = ii;
                }
                calculateShrinkThreshold();
			}

			internal void addIndexArray(int[] indexArray)
			{
				lock (this)
				{
					indexArrays[indexArray] = indexArray;
				}
			}

			internal void removeIndexArray(int[] indexArray)
			{
				lock (this)
				{
					indexArrays.Remove(indexArray);
				}
			}
			private void calculateShrinkThreshold()
			{
				// For a 64-slot pool created with 64 this is 96, above the 63 links that can be
				// free, so compaction can only trigger once the pool has grown past about twice
				// its initial size.
				shrinkThreshold = linkArray.Length / 2 + initialLinkArraySize;
			}

			/// <summary>
			/// Moves used links to the front of a new array of nUsedLinks + spareCapacity slots,
			/// records each old index's new index in linkIndexMap, and rewrites links and
			/// registered arrays through that map; with slots 1 and 3 in use they become 1 and 2,
			/// and a chain 3→1 becomes 2→1.
			/// </summary>
			internal void collectGarbage(int spareCapacity)
			{
				lock (this)
				{
					int nUsedLinks = linkArray.Length - nFreeLinks - 1;
					int[] linkIndexMap = new int[linkArray.Length];
					Link[] newLinks = new Link[nUsedLinks + spareCapacity];
					int nUsedIndices = 1;
					bool[] isFreeLink = new bool[linkArray.Length];
					for (int i = 0; i < nFreeLinks; i++)
					{
						isFreeLink[freeLinkIndices[i]] = true;
					}
					// Create link index map and addd used links to the new linkList
					for (int i = 1; i < linkArray.Length; i++)
					{
						if (!isFreeLink[i])
						{
							newLinks[nUsedIndices] = linkArray[i];
							linkIndexMap[i] = nUsedIndices++;
						}
					}
					// Update link indices linked lists
					for (int i = 0; i < nUsedIndices; i++)
					{
						// linkIndexMap[0] is never assigned, so neighbour index 0 stays 0 and slot
						// 0 of newLinks is a default link.
						newLinks[i].indexNextEnumLink = linkIndexMap[newLinks[i].indexNextEnumLink];
						newLinks[i].indexNextLink = linkIndexMap[newLinks[i].indexNextLink];
						newLinks[i].indexPrevEnumLink = linkIndexMap[newLinks[i].indexPrevEnumLink];
					}
					// Arrays are rewritten in place, so each table keeps the same hashArray and
					// indexEnumHead objects and only their contents change.
					foreach (int[] indexArray in indexArrays.Values)
					{
						for (int i = 0; i < indexArray.Length; i++)
						{
							indexArray[i] = linkIndexMap[indexArray[i]];
						}
					}
					freeLinkIndices = new int[newLinks.Length];
					nFreeLinks = 0;
                    for (int ii = nUsedIndices; ii < newLinks.Length; ii++)
                    {
                        freeLinkIndices[nFreeLinks++] = ii;
                    }
					linkArray = newLinks;
					calculateShrinkThreshold();
				}
			}
			internal void collectGarbage()
			{
				collectGarbage(initialLinkArraySize);
			}

			internal void expandLinkArray()
			{
				lock (this)
				{
					int oldSize = linkArray.Length;
					// Grows by half plus 5, so 64 slots become 101 with 37 new free indices;
					// existing links keep their indices and no registered array needs rewriting.
					int newSize = oldSize * 3 / 2 + 5;
					Link[] newLinkArray = new Link[newSize];
					int[] newFreeLinkIndices = new int[newSize];
					linkArray.CopyTo(newLinkArray, 0);
					freeLinkIndices.CopyTo(newFreeLinkIndices, 0);
					linkArray = newLinkArray;
					freeLinkIndices = newFreeLinkIndices;
                    for (int ii = oldSize; ii < newSize; ii++)
                    {
                        freeLinkIndices[nFreeLinks++] = ii;
                    }
					calculateShrinkThreshold();
				}
			}


		}
		internal struct Link
		{
			internal object key;
			internal int hashCode;
			internal object _object;
			internal int indexNextLink;
			internal int indexNextEnumLink;
			internal int indexPrevEnumLink;
		}
		/// <summary>
		/// The bucket is hashCode &amp; hashArrayMask, so initialCapacity must be a power of two
		/// for all buckets to be used; 128 gives mask 127, which also maps negative hash codes into
		/// range.
		/// </summary>
		public GarbageConservativeHashtable(int initialCapacity, bool freeOnEmpty, Context context)
		{
			currentCapacity = initialCapacity;
			this.freeOnEmpty = freeOnEmpty;
			this.context = context;
			hashArrayMask = initialCapacity -1;
			hashArray = new int[initialCapacity];
			context.addIndexArray(hashArray);
			context.addIndexArray(indexEnumHead);
		}

		public GarbageConservativeHashtable() : this(128, true, new Context(64))
		{}

		/// <summary>
		/// Returns this table's links to the shared pool and unregisters its arrays so later
		/// compactions stop rewriting them.
		/// </summary>
		~GarbageConservativeHashtable()
		{
			inDestruct++;
			numDestructs++;
			lock (context)
			{
				flush();
				context.removeIndexArray(hashArray);
				context.removeIndexArray(indexEnumHead);
			}
			inDestruct--;
		}

		private void rehash(int newSize)
		{
			lock (context)
			{
				context.removeIndexArray(hashArray);
				context.addIndexArray(hashArray);
			}
		}

		/// <summary>
		/// Takes a free slot, growing the pool first if none is left, and links it at the front of
		/// its bucket chain and of the enumeration list. An existing entry is not replaced: a
		/// second put with an equal key adds a newer link that get finds first.
		/// </summary>
		public void put(Object key, Object _object)
		{
			lock (context)
			{
				if (context.nFreeLinks == 0)
				{
					context.expandLinkArray();
				}
				int freeLinkIndex = context.freeLinkIndices[--context.nFreeLinks];
				Link[] linkArray = context.linkArray;
				int hashCode = key.GetHashCode();
				linkArray[freeLinkIndex].key = key;
				linkArray[freeLinkIndex].hashCode = hashCode;
				linkArray[freeLinkIndex]._object = _object;
				int hashArrayIndex = hashCode & hashArrayMask;
				linkArray[freeLinkIndex].indexNextLink = hashArray[hashArrayIndex];
				hashArray[hashArrayIndex] = freeLinkIndex;
				linkArray[freeLinkIndex].indexPrevEnumLink = 0;
				linkArray[freeLinkIndex].indexNextEnumLink = indexEnumHead[0];
				// When the list was empty the head is 0, so this writes into the reserved slot 0,
				// which is never treated as an entry.
				linkArray[indexEnumHead[0]].indexPrevEnumLink = freeLinkIndex;
				indexEnumHead[0] = freeLinkIndex;
			}
		}

		/// <summary>
		/// Stores the integer as the hash code and leaves key unset; get(int) matches on that value
		/// alone.
		/// </summary>
		public void put(int integerKey, Object _object)
		{
			lock (context)
			{
				if (context.nFreeLinks == 0)
				{
					context.expandLinkArray();
				}
				int freeLinkIndex = context.freeLinkIndices[--context.nFreeLinks];
				Link[] linkArray = context.linkArray;
				linkArray[freeLinkIndex].hashCode = integerKey;
				linkArray[freeLinkIndex]._object = _object;
				int hashArrayIndex = integerKey & hashArrayMask;
				linkArray[freeLinkIndex].indexNextLink = hashArray[hashArrayIndex];
				hashArray[hashArrayIndex] = freeLinkIndex;
				linkArray[freeLinkIndex].indexPrevEnumLink = 0;
				linkArray[freeLinkIndex].indexNextEnumLink = indexEnumHead[0];
				linkArray[indexEnumHead[0]].indexPrevEnumLink = freeLinkIndex;
				indexEnumHead[0] = freeLinkIndex;
			}

		}
		/// <summary>
		/// Walks the chain with idx as the previous link (0 at the head), unlinks the match from
		/// the chain and the enumeration list, clears its references and frees the slot; an absent
		/// key changes nothing.
		/// </summary>
		public void remove(object key)
		{
			lock (context)
			{
				int hashCode = key.GetHashCode();
				int entry = hashArray[hashCode & hashArrayMask];
				Link[] linkArray = context.linkArray;
				// This may or may not be a generic Hashtable. 
				int idx = 0;
				while (entry != 0)
				{
					if (linkArray[entry].hashCode == hashCode && key.Equals(linkArray[entry].key))
					{
						linkArray[entry].key = null;
						linkArray[entry]._object = null;

						int nextLink = linkArray[entry].indexNextLink;
						if (idx == 0)
						{
							hashArray[hashCode & hashArrayMask] = nextLink;
						}
						else
						{
							linkArray[idx].indexNextLink = nextLink;
						}
						int indexNextLink = linkArray[entry].indexNextEnumLink;
						int indexPrevLink = linkArray[entry].indexPrevEnumLink;
						if (indexPrevLink == 0)
						{
							indexEnumHead[0] = indexNextLink;
						}
						else
						{
							linkArray[indexPrevLink].indexNextEnumLink = indexNextLink;
						}
						linkArray[indexNextLink].indexPrevEnumLink = indexPrevLink;
						// Add link to free indices
						context.freeLinkIndices[context.nFreeLinks++] = entry;
						if (context.nFreeLinks > context.shrinkThreshold)
						{
							// Compaction renumbers all indices, so the locals entry and linkArray
							// are stale afterwards; the immediate return keeps them unused.
							context.collectGarbage();
						}
						return;
					}
					// Link prev link to next link
					idx = entry;
					entry = linkArray[entry].indexNextLink;
				}
			}
		}

		/// <summary>
		/// Compares the stored hash before calling Equals; a missing key and a stored null value
		/// both return null.
		/// </summary>
		public Object get(Object key)
		{
			lock (context)
			{
				int hashCode = key.GetHashCode();
				int entry = hashArray[hashCode & hashArrayMask];
				// This may or may not be a generic Hashtable. 
				Link[] linkArray = context.linkArray;
				while (entry != 0)
				{
					if (linkArray[entry].hashCode == hashCode && key.Equals(linkArray[entry].key))
					{
						return linkArray[entry]._object;
					}
					entry = linkArray[entry].indexNextLink;
				}
			}
			return null;
		}
		public Object get(int integerKey)
		{
			lock (context)
			{
				int entry = hashArray[integerKey & hashArrayMask];
				Link[] linkArray = context.linkArray;
				while (entry != 0)
				{
					if (linkArray[entry].hashCode == integerKey)
					{
						return linkArray[entry]._object;
					}
					entry = linkArray[entry].indexNextLink;
				}
			}
			return null;
		}

		/// <summary>
		/// Frees every link reached through the enumeration list, resets the head and buckets, then
		/// compacts if the pool has crossed its threshold.
		/// </summary>
		public void flush()
		{
			lock (context)
			{
				int entry = indexEnumHead[0];
				Link[] linkArray = context.linkArray;
				while (entry != 0)
				{
					linkArray[entry]._object = null;
					linkArray[entry].key = null;
					context.freeLinkIndices[context.nFreeLinks++] = entry;
					entry = linkArray[entry].indexNextEnumLink;
				}
				indexEnumHead[0] = 0;
				Array.Clear(hashArray, 0, hashArray.Length);
				if (context.nFreeLinks > context.shrinkThreshold)
				{
					context.collectGarbage();
				}
			}
		}

		public bool IsEmpty
		{
			get
			{
				return indexEnumHead[0] == 0;
			}
		}

		int[] hashArray;
		int currentCapacity;
		/// <summary>
		/// A one-element array instead of an int so the Context can register it and rewrite the
		/// head index during compaction.
		/// </summary>
		int[] indexEnumHead = new int[1];
		bool freeOnEmpty;
		int hashArrayMask;
		Context context;
		static int inDestruct = 0;
		static int numDestructs = 0;
	}
}
