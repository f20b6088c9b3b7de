/*
 * Hash map built so it can be cleared in bulk cheaply: links come from a preallocated pool handed
 * out in order, and each bucket chains them by prepending. A bucket counts as empty unless its
 * cookie equals magicCookie. flush therefore empties every bucket at once by bumping the cookie
 * and rewinding the pool, and pool slots are never reclaimed any other way.
 */
using System;
namespace GaltaVan.Util
{
	public class FastHashtable
	{
		const int COOKIE_OVERRUN=1073741824-1;
			
		private Link[] linkPool=new Link[0];
		private Root[] hashArray;
		private int currentCapacity;
		private int hashArrayMask;

		private int magicCookie;
		private int nAllocatedLinks;
		
		public FastHashtable(int initialCapacity)
		{
			currentCapacity=initialCapacity;
			// Buckets are chosen by hashCode & hashArrayMask, so initialCapacity must be a power
			// of two for every bucket to be reachable; e.g. 128 gives mask 127 and hash 300 lands
			// in bucket 44. The bucket count never changes after construction.
			hashArrayMask=initialCapacity-1;
			hashArray=new Root[initialCapacity];
			for (int i=0;i<initialCapacity;i++) {
				hashArray[i]=new Root();
			}

			linkPool=new Link[initialCapacity];
			for (int i=0;i<initialCapacity;i++) {
				linkPool[i]=new Link();
			}
		}

		public FastHashtable():this(128)
		{		
		}

		private void expand()
		{
			// Only the link pool grows, to length*2+5, with a LinkAllocator passed for creating
			// Link objects; currentCapacity follows the new length.
			linkPool=(Link[])MemUtilities.realloc(linkPool,linkPool.Length*2+5,new LinkAllocator());
			currentCapacity=linkPool.Length;
		}

		public void put(object key, object _object)
		{
			if (nAllocatedLinks>=currentCapacity)
				expand();
			
			int hashCode=key.GetHashCode();
			Link link=linkPool[nAllocatedLinks++];
			link.key=key;
			link.hashCode=hashCode;
			link._object=_object;
			
			Root currentRoot=hashArray[hashCode & hashArrayMask];
			
			// A stale cookie means the chain predates the last flush, so the root restarts with
			// this link alone.
			if (currentRoot.cookie!=magicCookie) {
				currentRoot.firstLink=link;
				currentRoot.cookie=magicCookie;
				link.nextLink=null;
			}
			else {
				// Existing keys are not replaced; the newest link shadows older ones because
				// lookups walk from the front.
				link.nextLink=currentRoot.firstLink;

				currentRoot.firstLink=link;
			}
		}

		public void put(int integerKey, object _object) 
		{
			if (nAllocatedLinks>=currentCapacity)
				expand();
			
			Link link=linkPool[nAllocatedLinks++];
			// The integer is stored only as the hash code, so get(int) matches on the hash code
			// alone.
			link.hashCode=integerKey;
			link._object=_object;

			Root currentRoot=hashArray[integerKey & hashArrayMask];
			
			if (currentRoot.cookie!=magicCookie) {
				currentRoot.firstLink=link;
				currentRoot.cookie=magicCookie;
				link.nextLink=null;
			}
			else {
				link.nextLink=currentRoot.firstLink;

				currentRoot.firstLink=link;
			}
		}
		
		public void remove(object key)
		{
			int hashCode=key.GetHashCode();
			
			Root currentRoot=hashArray[hashCode & hashArrayMask];
			
			if (currentRoot.cookie!=magicCookie) 
				return;
			
			Link prevLink=null;

			for (Link currentLink=currentRoot.firstLink;currentLink!=null;currentLink=currentLink.nextLink) {
				if (currentLink.hashCode==hashCode && key.Equals(currentLink.key)) {
					// Only the newest match is unlinked, which exposes any older duplicate; the
					// link's pool slot stays used until a flush.
					currentLink.key=null;
					currentLink._object=null;
					if (prevLink==null) {
						currentRoot.firstLink=currentLink.nextLink;
					}
					else {
						prevLink.nextLink=currentLink.nextLink;
					}
					break;
				}
				prevLink=currentLink;
			}
		}

		public object get(object key)
		{
			int hashCode=key.GetHashCode();
			
			Root currentRoot=hashArray[hashCode & hashArrayMask];
			
			if (currentRoot.cookie!=magicCookie)
				return null;

            
			for (Link currentLink=currentRoot.firstLink;currentLink!=null;currentLink=currentLink.nextLink) {
				if (currentLink.hashCode==hashCode && key.Equals(currentLink.key)) {
					return currentLink._object;
				}
			}
				
			return null;
		}
		
		public object get(int integerKey)
		{
			Root currentRoot=hashArray[integerKey & hashArrayMask];
			
			if (currentRoot.cookie!=magicCookie)
				return null;
			
			for (Link currentLink=currentRoot.firstLink;currentLink!=null;currentLink=currentLink.nextLink) {
				if (currentLink.hashCode==integerKey) {
					return currentLink._object;
				}
			}
			
			return null;
		}

		public void flush()
		{
			magicCookie++;
			nAllocatedLinks=0;
		}

		public void flushThorough()
		{
			magicCookie++;
			
			// At COOKIE_OVERRUN (2^30 - 1) the cookie restarts at 1 and every root drops to 0, so
			// no stale root can match again. The loop below also clears references that plain
			// flush leaves in the links.
			if (magicCookie>=COOKIE_OVERRUN) {
				magicCookie=1;
				int index=hashArray.Length;
				while ((--index)>=0) {
					hashArray[index].cookie=0;
				}
			}

			for (int i=0;i<nAllocatedLinks;i++) {
				linkPool[i]._object=null;
				linkPool[i].key=null;
			}
			nAllocatedLinks=0;
		}

		private sealed class Root
		{
			internal Link firstLink;
			internal int cookie;
		}
		private sealed class Link
		{
			internal object key;
			internal int hashCode;
			internal object _object;
			internal Link nextLink;
		}
		private sealed class LinkAllocator: IObjectCreator
		{
			public object newInstance()
			{
				return new Link();
			}
		}
	}
}
