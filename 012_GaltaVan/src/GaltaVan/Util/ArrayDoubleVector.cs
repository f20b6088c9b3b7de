/*
 * A growable list of doubles stored in an array whose first nElements slots hold the values; the
 * remaining slots are spare capacity. Add and Insert grow the array through ensureCapacity, and
 * removals shift later values down over the gap. The non-generic IList members cast their object
 * arguments to double and forward to the typed members. The enumerator reads the live array and
 * count rather than a snapshot.
 */
using System;

namespace GaltaVan.Util
{
	public class ArrayDoubleVector : IDoubleVector, System.Collections.IList
	{
		private const int DEFAULT_INITIAL_CAPACITY = 10;

		private sealed class Enumerator : System.Collections.IEnumerator
		{
			private ArrayDoubleVector owner;
			/// <summary>
			/// Starts before the first slot, so the first MoveNext lands on index 0.
			/// </summary>
			private int index = -1;

			internal Enumerator(ArrayDoubleVector owner)
			{
				this.owner = owner;
			}
			
			// Implement the IEnumerator interface:
			public void Reset()
			{
				index = -1;
			}
			public bool MoveNext()
			{
				index++;
				// Reads the owner's count on every call, so adding or removing values during
				// enumeration changes where it stops.
				return(index < owner.nElements);
			}
			public object Current
			{
				get { return(owner.elements[index]); }
			}
		}

		protected double[] elements;
		/// <summary>
		/// Number of used slots; the Capacity setter clamps it so it never exceeds elements.Length.
		/// </summary>
		protected int nElements;

		public ArrayDoubleVector() : this(DEFAULT_INITIAL_CAPACITY)
		{
		}

		public ArrayDoubleVector(int initialCapacity)
		{
			elements = new double[initialCapacity];
			nElements = 0;
		}

		/// <summary>
		/// Capacity equals the source count exactly. An empty source gives a zero-length array, so
		/// the first Add calls ensureCapacity(1) and requests 1*2+5 = 7 slots.
		/// </summary>
		public ArrayDoubleVector(IDoubleVector src)
		{
			nElements = src.Count;
			elements = new double[nElements];
			src.CopyTo(elements, 0);
		}

		public ArrayDoubleVector(double[] src)
		{
			elements = new double[src.Length];
			nElements = src.Length;
			Array.Copy(src,0,elements,0,nElements);
		}

        /// <summary>
        /// Grows past the request to spread out reallocations. For example, the 11th Add on a
        /// 10-slot array asks MemUtilities.realloc for 11*2+5 = 27 slots.
        /// </summary>
        private void ensureCapacity(int capacity)
        {
            if (elements.Length < capacity)
            {
                elements = MemUtilities.realloc(elements,
                    capacity*2+5);
            }
        }

		public int Count
		{
			get
			{
				return nElements;
			}
		}

		public virtual void Clear()
		{
			nElements = 0;
		}

		public virtual int Capacity 
		{
			get 
			{
				return elements.Length;
			}
			
			set 
			{
                elements = MemUtilities.realloc(elements,value);
                // Shrinking below the count drops the tail: setting Capacity to 3 on 5 values
                // leaves Count at 3.
                if (nElements>value)
                    nElements=value;
			}
		}

		public virtual int Add(double value)
		{
            ensureCapacity(nElements + 1);
            elements[nElements++] = value;
			return nElements-1;
		}

		public virtual void Insert(int index, double value)
		{
            ensureCapacity(nElements + 1);
			// Shifts from the top down so that no value is overwritten before it moves. Inserting
			// at 1 into [a,b,c] moves c and then b, then writes slot 1.
			for (int i=nElements;--i>=index;)
				elements[i+1] = elements[i];
			elements[index] = value;
            nElements++;
		}

		public virtual void RemoveAt(int index)
		{ 
			if (index<0 || index>=nElements)
				throw new System.IndexOutOfRangeException();
            
			// Moves each later value one slot left; the stale copy past the new count stays in the
			// array but is no longer counted.
			for (int i=index+1;i<nElements;i++)
				elements[i-1] = elements[i];
            
			nElements--;
		}

		public virtual void removeElements(int index,int nRemovedElements) {
			// Only the upper end is checked. For index 1 and 2 removals on 5 values, newIndex is
			// 3, slots 3 and 4 move to 1 and 2, and the count becomes 3.
			int newIndex = index+nRemovedElements;
			if (newIndex > nElements)
				throw new System.IndexOutOfRangeException();
			
			int length = nElements - newIndex;
			for (int i=0;i<length;i++) {
				double value = elements[newIndex+i];
				elements[index+i] = value;
			}
			
			nElements -= nRemovedElements;
		}

		public void Remove(double value) 
		{
			for (int i=0;i<nElements;i++)
			{
				// Uses == comparison, so NaN never matches. Remove drops only the first equal
				// value and does nothing if none is found.
				if (elements[i]==value)
				{
					RemoveAt(i);
					return;
				}
			}
		}

		public int IndexOf(double value)
		{
			for (int i=0;i<nElements;i++)
			{
				if (elements[i]==value)
					return i;
			}
			return -1;
		}

		public bool Contains(double value)
		{
			return IndexOf(value)>=0;
		}

		public virtual double this[int index] 
		{
			get
			{
				if (index<0 || index>=nElements)
					throw new IndexOutOfRangeException();
				
				return elements[index];
			}
			set
			{
				if (index<0 || index>=nElements)
					throw new IndexOutOfRangeException();
        
				elements[index] = value;
			}
		}
    
		public double lastElement() {
			// On an empty vector this asks for index -1 and the indexer throws
			// IndexOutOfRangeException; firstElement throws the same way.
			return this[nElements-1];
		}
    
		public double firstElement() {
			return this[0];
		}

		public virtual double[] getElementArray() {
			// Returns the backing array itself, including unused slots past Count.
			return elements;
		}
    
		private void RawSet(IDoubleVector source) {
			int sourceSize = source.Count;
			// Setting Capacity first resizes the array and may lower nElements; nElements is then
			// set to the source count after copying.
			Capacity = sourceSize;

			// When the source is an ArrayDoubleVector, its array is read directly with a bulk
			// copy; any other source is read element by element through its indexer.
			if (source is ArrayDoubleVector) {
				double[] tmp = ((ArrayDoubleVector) source).elements;
				Array.Copy(tmp,0,elements,0,sourceSize);
			} else {
				for(int i=sourceSize;--i>=0;)
					elements[i] = source[i];
			}
			nElements = sourceSize;
		}
    
		public virtual void Set(IDoubleVector source) {
			RawSet(source);
		}
    
		private void RawSet(double[] array,int start,int length) {
			Capacity = length;
        
			Array.Copy(array,start,elements,0,length);
        
			nElements = length;
		}
    
		public virtual void Set(double[] array,int start,int length) {
			RawSet(array,start,length);
		}

		public virtual double[] ToArray() 
		{
			// Trims the backing array to the count so the returned array's length equals Count.
			// The returned array is the same one this vector keeps using, so later writes through
			// the vector appear in it.
			if (elements.Length != nElements)
				elements = MemUtilities.realloc(elements,nElements);
			return elements;
		}

		public void CopyTo(double[] dest, int index)
		{
			// Copies only the used slots into dest, starting at index.
			Array.Copy(elements,0,dest,index,nElements);
		}

		public System.Object SyncRoot
		{
			get
			{
				// Callers that want to serialize access lock on the vector itself; the class does
				// no locking of its own.
				return(this);
			}
		}
		public bool IsSynchronized
		{
			get
			{
				return(false);
			}
		}
		public bool IsFixedSize
		{
			get
			{
				return(false);
			}
		}
		public bool IsReadOnly
		{
			get
			{
				return(false);
			}
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return(new Enumerator(this));
		}

		int System.Collections.IList.Add(Object value)
		{
			// Unboxing to double means a boxed value of any other type, such as int, throws
			// InvalidCastException.
			return( Add((double) value) );
		}

		void System.Collections.IList.Insert(int index, Object value)
		{ 
			Insert(index, (double) value);
		}

		void System.Collections.IList.Remove(Object value)
		{
			Remove((double) value);
		}

		int System.Collections.IList.IndexOf(Object value)
		{
			return(IndexOf((double) value) );
		}

		bool System.Collections.IList.Contains(Object value)
		{
			return(Contains((double) value) );
		}

		Object System.Collections.IList.this[int index]
		{
			get
			{
				return(this[index]);
			}
			set
			{
				this[index] = (double) value;
			}
		}

		void System.Collections.ICollection.CopyTo(System.Array dest, int index)
		{
			Array.Copy(elements,0,dest,index,nElements);
		}
	}
}
