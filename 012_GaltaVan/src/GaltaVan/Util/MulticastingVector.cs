/*
 * Keeps an ArrayList of elements and, after each change made through its mutating methods,
 * announces it through the inherited callListeners as a private VectorEvent carrying an id, the
 * element and its index. callListener unpacks that event and calls the matching IVectorListener
 * method. Mutations and the indexer take a lock on the instance and raise their events while still
 * holding it. Count, Contains, IndexOf, CopyTo and isEmpty read the list without locking.
 */
using System;
using System.Collections;
using GaltaVan.Util;

namespace GaltaVan.Util
{
	/// <summary> Summary description for MulticastingVector.</summary>
	public sealed class MulticastingVector:GaltaVan.Util.Event.EventMulticaster
	{
		private System.Collections.ArrayList vector;

		/// <summary>
		/// Casts both arguments without checking, so a listener that is not an IVectorListener
		/// throws InvalidCastException; ids other than the three constants are ignored, and the
		/// result is always null.
		/// </summary>
		override protected System.Object callListener(IEventListener listener, System.Object _object)
		{
			IVectorListener vectorListener = (IVectorListener) listener;
			VectorEvent ve = (VectorEvent) _object;
			switch (ve.idEvent)
			{
				
                case VectorEvent.ELEMENT_ADDED: 
                    {
                        vectorListener.elementAdded(ve.element, ve.index);
                        break;
                    }
				
                case VectorEvent.ELEMENT_REMOVED: 
                    {
                        vectorListener.elementRemoved(ve.element, ve.index);
                        break;
                    }
				
                case VectorEvent.ELEMENT_CHANGED: 
                    {
                        vectorListener.elementChanged(ve.element, ve.index);
                        break;
                    }
				
			}
			
			return null;
		}
		
		/// <summary> Add a listener
		/// 
		/// </summary>
		/// <param name="listener">The listener being added
		/// </param>
		public void  AddListener(IVectorListener listener)
		{
			addListener(listener);
		}
		public void CopyTo(object[] anArray){
			vector.CopyTo(anArray);
		}
		public int Count{
			get{
				return vector.Count;
			}
		}
		public bool isEmpty()
		{
			return vector.Count == 0;
		}
		
		public bool Contains(object obj)
		{
			return vector.Contains(obj);
		}
		
		public int IndexOf(object obj)
		{
			return vector.IndexOf(obj);
		}
		
		/// <summary>
		/// Removes from the last index down, so no element shifts and each RemoveAt reports the
		/// index the element really had; every element yields one ELEMENT_REMOVED. The nested lock
		/// in RemoveAt works because monitor locks are re-entrant.
		/// </summary>
		public void  Clear()
		{
			lock(this)
            {
			    for (int index = vector.Count; --index >= 0;)
			    {
				    RemoveAt(index);
			    }
		    }
		}
		
		public object this[int index]{
			get{
				lock(this)
                {
				    return vector[index];
			    }                
            }
            // Setting through the indexer raises no event; setElementAt does the same store and
            // notifies listeners.
            set{
				lock(this)
                {
				    vector[index] = value;
			    }                
            }
        }
		
		public void Add(object obj)
		{
			lock (this)
			{
				vector.Add(obj);
				// The index is Count - 1 after the add, so appending to a 2-element list reports
				// index 2.
				callListeners(new VectorEvent(VectorEvent.ELEMENT_ADDED, obj, vector.Count- 1));
			}
		}
		
		public void  Insert(int index, object obj)
		{
			lock (this)
			{
				vector.Insert(index, obj);
				callListeners(new VectorEvent(VectorEvent.ELEMENT_ADDED, obj, index));
			}
		}
		public void  setElementAt(object obj, int index)
		{
			lock (this)
			{
				vector[index] = obj;
				callListeners(new VectorEvent(VectorEvent.ELEMENT_CHANGED, obj, index));
			}
		}
		
		public void elementChanged(int index)
		{
            lock (this)
            {
                // Raises ELEMENT_CHANGED for the element already at index without storing
                // anything; an out-of-range index throws from the ArrayList before any listener
                // runs.
                callListeners(new VectorEvent(VectorEvent.ELEMENT_CHANGED, vector[index], index));
            }
		}
		
		public void RemoveAt(int index)
		{
			lock (this)
			{
				// Read before removal so the event carries the removed object.
				object element = vector[index];
				vector.RemoveAt(index);
				callListeners(new VectorEvent(VectorEvent.ELEMENT_REMOVED, element, index));
			}
		}
		
		public bool removeElement(object obj)
		{
			lock (this)
			{
				// Only the first equal element is removed; false means nothing changed and no
				// event fired.
				int i = vector.IndexOf(obj);
				if (i >= 0)
				{
					RemoveAt(i);
					return true;
				}
				return false;
			}
		}
		
		public void  removeAllElements()
		{
			lock (this)
			{
				for (int index = vector.Count; --index >= 0; )
				{
					RemoveAt(index);
				}
			}
		}
		public MulticastingVector(int initialCapacity)
		{
            this.vector = new System.Collections.ArrayList(initialCapacity);
        }
		
		public MulticastingVector()
		{
            this.vector = new System.Collections.ArrayList();
        }
		
		/// <summary> Class representing a vector event.
		/// 
		/// </summary>
		private sealed class VectorEvent
		{
            internal const int ELEMENT_ADDED = 0;
            internal const int ELEMENT_REMOVED = 1;
            internal const int ELEMENT_CHANGED = 3;

			internal int idEvent;
			internal object element;
			internal int index;
			
			public VectorEvent()
			{
			}
			
			public VectorEvent(int idEvent, object element, int index)
			{
				this.idEvent = idEvent;
				this.element = element;
				this.index = index;
			}
		}
	}
}
