/*
 * Keeps objects through WeakReferences so the list alone does not keep them alive. Dead entries
 * are pruned on each Add, Remove and enumeration. An enumerator snapshots the targets alive when
 * it is created into strong references, so those objects stay reachable while it is held.
 */
using System;
using System.Collections;


// Implementation of a list of weak references. 
// NOTE: The implementation is neither optimized nor thread-safe.

namespace GaltaVan.Util
{
	public class WeakReferenceList : IEnumerable
	{
		private ArrayList references = new ArrayList();

		public WeakReferenceList()
		{
		}

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		public void Add(Object value)
		{
			Flush();
			references.Add(new WeakReference(value));
		}

		public void Remove(Object value)
		{
			Flush();
			int nuOfRefs = references.Count;

			// Walks backward so RemoveAt does not shift entries still to be visited; every entry
			// whose target is the same object is removed.
			while( --nuOfRefs >= 0)
			{
				if(((WeakReference) references[nuOfRefs]).Target == value)
				{
					references.RemoveAt(nuOfRefs);
				}
			}
		}

		public void Flush()
		{
			int nuOfRefs = references.Count;
			while(--nuOfRefs >= 0 )
			{
				if(!((WeakReference) references[nuOfRefs]).IsAlive)
				{
					references.RemoveAt(nuOfRefs);
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			Flush();
			return new Enumerator(this);
		}

		private class Enumerator : IEnumerator
		{
			private ArrayList liveReferences = new ArrayList();
			private int index = -1;

			internal Enumerator(WeakReferenceList owner)
			{
				foreach(WeakReference wr in owner.references)
				{
					Object theTarget = wr.Target;

					if(theTarget != null)
					{
						liveReferences.Add(theTarget);
					}
				}
			}

			public object Current
			{
				get
				{
					return liveReferences[index];
				}
			}

			public bool MoveNext() 
			{ 
				// Stops advancing at Count, so repeated calls past the end keep returning false.
				if(index < liveReferences.Count) 
					index++;
				return( index < liveReferences.Count);
			}   
			public void Reset() 
			{ 
				index = -1;
			}
		}
	}
}
