/*
 * Stores doubles in a growable array: items is the buffer and length counts the used slots, so any
 * slots past length are spare capacity. Adding grows the buffer, removing shifts later elements
 * down, and the object-typed IList and ICollection members cast to and from double. The enumerator
 * reads the list's fields directly.
 */
using System;
using System.Collections;

namespace Units
{
	/// <summary>Extensible vector of doubles (cf. .NET ArrayList).</summary>
	public partial class DoubleList : IDoubleSequence, IDoubleCollection, IDoubleArrayView, IDoubleEnumerable, IList, ICollection, IEnumerable
	{
		public DoubleList() : this(10)
		{
		}

		public DoubleList(int initialCapacity)
		{
			items = new double[initialCapacity];
			length = 0;
		}

		public DoubleList(IDoubleSequence src)
		{
			length = src.Count;
			items = new double[length];
			src.CopyTo(items, 0);
		}

		public DoubleList(double[] src)
		{
			items = new double[src.Length];
			length = src.Length;
			Array.Copy(src, 0, items, 0, length);
		}

		// Ensure the internal array has a certain capacity
		private void EnsureCapacity(int minCapacity)
		{
			// Grows to twice the needed size plus 5. Example: a full buffer of 10 grows to 27 when
			// the 11th item is added.
			if (items.Length < minCapacity)
			{
				items = ArrayUtil.Resize(items, minCapacity * 2 + 5);
			}
		}

		public int Count
		{
			get { return length; }
		}

		/// <summary>
		/// Only the count is reset; old values stay in the buffer that GetBuffer returns.
		/// </summary>
		public virtual void Clear()
		{
			length = 0;
		}

		public virtual int Capacity
		{
			get { return items.Length; }
			set
			{
				items = ArrayUtil.Resize(items, value);
				if (length > value)
				{
					length = value;
				}
			}
		}

		public virtual int Add(double item)
		{
			EnsureCapacity(length + 1);
			items[length++] = item;

			// Returns the index of the new element, which is the old count.
			return length - 1;
		}

		public virtual void Insert(int index, double item)
		{
			EnsureCapacity(length + 1);

			// Shifts from the end downward so each element is copied before its slot is
			// overwritten; index equal to Count appends.
			int i = length;
			while (--i >= index)
			{
				items[i + 1] = items[i];
			}

			items[index] = item;
			length++;
		}

		public virtual void RemoveAt(int index)
		{
			if (index < 0 || index >= length)
			{
				throw new IndexOutOfRangeException();
			}

			for (int i = index + 1; i < length; i++)
			{
				items[i - 1] = items[i];
			}
			length--;
		}

		// Remove all elements starting at index (inclusive) and removing count number of elements
		public virtual void RemoveRange(int index, int count)
		{
			int end = index + count;
			if (end > length)
			{
				throw new IndexOutOfRangeException();
			}

			// Moves the elements after the range down over it. Example: Count 10, index 2, count 3
			// moves items 5..9 to 2..6 and leaves Count at 7.
			int n = length - end;
			for (int i = 0; i < n; i++)
			{
				double x = items[end + i];
				items[index + i] = x;
			}
			length -= count;
		}

		// Remove first occurrence of item (only)
		public void Remove(double item)
		{
			// Equality uses ==, so NaN is never found here or by IndexOf and Contains.
			for (int i = 0; i < length; i++)
			{
				if (items[i] == item)
				{
					RemoveAt(i);
					return;
				}
			}
		}

		// Find index of FIRST occurrence of item.  Return -1 if not found.
		public int IndexOf(double item)
		{
			for (int i = 0; i < length; i++)
			{
				if (items[i] == item)
				{
					return i;
				}
			}

			return -1;
		}

		public bool Contains(double item)
		{
			return IndexOf(item) >= 0;
		}

		// Return n'th element (0-relative index)
		public virtual double this[int index]
		{
			get
			{
				if (index < 0 || index >= length)
				{
					throw new IndexOutOfRangeException();
				}

				return items[index];
			}
			set
			{
				if (index < 0 || index >= length)
				{
					throw new IndexOutOfRangeException();
				}

				items[index] = value;
			}
		}

		// return last or first element
		public double Last()
		{
			// On an empty list this reads index -1, and the indexer throws
			// IndexOutOfRangeException.
			return this[length - 1];
		}

		public double First()
		{
			return this[0];
		}

		// return underlying internal array
		public virtual double[] GetBuffer()
		{
			// The array's length is the capacity, not Count.
			return items;
		}

		private void copyFrom(IDoubleSequence src)
		{
			int n = src.Count;
			// Setting Capacity first sizes the buffer to exactly n. A DoubleList source is copied
			// straight from its buffer; any other source is copied through its indexer.
			Capacity = n;
			if (src is DoubleList)
			{
				double[] za = ((DoubleList) src).items;
				Array.Copy(za, 0, items, 0, n);
			}
			else
			{
				int i = n;
				while (--i >= 0)
				{
					items[i] = src[i];
				}
			}
			length = n;
		}

		public virtual void Assign(IDoubleSequence items)
		{
			copyFrom(items);
		}

		private void copyFrom(double[] src, int index, int count)
		{
			Capacity = count;
			Array.Copy(src, index, items, 0, count);
			length = count;
		}

		public virtual void SetRange(double[] items, int index, int count)
		{
			copyFrom(items, index, count);
		}

		// Trim the internal array to the current length and return it
		public virtual double[] ToExactArray()
		{
			if (items.Length != length)
			{
				// The trimmed array also becomes the internal buffer, so the next Add reallocates.
				items = ArrayUtil.Resize(items, length);
			}
			return items;
		}

		public void CopyTo(double[] array, int arrayIndex)
		{
			Array.Copy(items, 0, array, arrayIndex, length);
		}

		#region Bridge code from object methods to double[] methods

		#region IEnumerable Members

		// Wrapper to support foreach looping
		IEnumerator IEnumerable.GetEnumerator()
		{
			return new DoubleListEnumerator(this);
		}

		#endregion

		#region IList Members

		int IList.Add(object item)
		{
			// The object must be a boxed double; any other type, including a boxed int, throws
			// InvalidCastException when cast.
			return Add((double) item);
		}

		void IList.Insert(int index, object item)
		{
			Insert(index, (double) item);
		}

		void IList.Remove(object item)
		{
			Remove((double) item);
		}

		int IList.IndexOf(object item)
		{
			return IndexOf((double) item);
		}

		bool IList.Contains(object item)
		{
			return Contains((double) item);
		}

		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (double) value; }
		}

		#endregion

		#region ICollection Members

		void ICollection.CopyTo(Array array, int arrayIndex)
		{
			Array.Copy(items, 0, array, arrayIndex, length);
		}

		#endregion

		#endregion

		#region Properties required by IDoubleSequence, IList, ICollection

		public object SyncRoot
		{
			get { return this; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		#endregion

		#region inner class DoubleListEnumerator

		private sealed partial class DoubleListEnumerator : IEnumerator
		{
			internal DoubleListEnumerator(DoubleList arrayList)
			{
				this.arrayList = arrayList;
			}

			public void Reset()
			{
				index = -1;
			}

			public bool MoveNext()
			{
				index++;
				// Compares against the list's live length, so changes made during enumeration are
				// seen rather than rejected.
				return index < arrayList.length;
			}

			public object Current
			{
				get { return arrayList.items[index]; }
			}
		}

		#endregion
	}
}
