/*
 * Wraps a bool array as a read-only IBoolVector and IList that exposes only its first nElements
 * entries. Reads such as the indexer, Contains, IndexOf, enumeration and the copy methods are
 * bounded by that count, and every mutating member throws InvalidOperationException. The array is
 * held rather than copied, so later writes to it by the caller show through.
 */
using System;
using System.Collections;

namespace GaltaVan.Util
{
	public class ReadOnlyBoolVector : IBoolVector, System.Collections.IList
	{
		/// <summary>
		/// The wrapped array itself; entries past m_nElements are present but hidden from every
		/// read except getElementArray.
		/// </summary>
		private bool[] m_elements;
		/// <summary>
		/// Logical length, used as the bound of every read loop and copy.
		/// </summary>
		private int m_nElements;

		/// <summary>
		/// Exposes the whole array; src.Length is read before anything else, so a null src fails
		/// here.
		/// </summary>
		public ReadOnlyBoolVector(bool[] src) : 
			this(src, src.Length)
		{
		}

		public ReadOnlyBoolVector(bool[] src, int nElements)
		{
			m_elements = src;
			m_nElements = nElements;
		}

		#region IBoolVector implementation
		public virtual bool this[int index]
		{
			get
			{
				// Only the upper bound is tested: with nElements 3, index 3 throws
				// ArgumentException while index 2 returns m_elements[2].
				if(index >= m_nElements)
				{
					throw new ArgumentException("index >= nElements");
				}

				return(m_elements[index]);
			}
			set
			{
				throw new InvalidOperationException("The vector is read-only");
			}
		}

		public virtual int Add(bool value)
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		public virtual void Insert(int index, bool value)
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		public virtual void RemoveAt(int index)
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		public virtual void removeElements(int index, int nRemovedElements)
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		public void Remove(bool value)
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		/// <summary>
		/// Scans only the first m_nElements entries, so a matching value stored beyond Count is not
		/// found.
		/// </summary>
		public bool Contains(bool value)
		{
			for(int i = 0; i < m_nElements; i++)
			{
				if(m_elements[i] == value)
				{
					return(true);
				}
			}
			return(false);
		}

		public int IndexOf(bool value)
		{
			for(int i = 0; i < m_nElements; i++)
			{
				if(m_elements[i] == value)
				{
					return(i);
				}
			}
			return(-1);
		}

		/// <summary>
		/// Reports the logical count, not the wrapped array's length.
		/// </summary>
		public virtual int Capacity
		{
			set
			{
				throw new InvalidOperationException("The vector is read-only");
			}
			get
			{
				return m_nElements;
			}
		}

		public virtual void Clear()
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		public virtual int Count
		{
			get
			{
				return(m_nElements);
			}
		}

		public virtual void Set(IBoolVector source)
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		public virtual void Set(bool[] array, int start, int length)
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		public virtual bool[] ToArray()
		{
			// Returns a copy trimmed to Count; the wrapped array stays in place.
			bool[] result = new bool[m_nElements];
			System.Array.Copy(m_elements, 0, result, 0, m_nElements);
			return(result);
		}

		public void CopyTo(bool[] dest, int index)
		{
			// Copies exactly Count entries from the start of the wrapped array into dest at index,
			// so dest needs room for them.
			System.Array.Copy(m_elements, 0, dest, index, m_nElements);
		}
		#endregion


		#region IPrimitiveArray members
		/// <summary>
		/// Hands out the wrapped array itself, including any entries past Count, so writes through
		/// it change what this vector reads.
		/// </summary>
		public virtual bool[] getElementArray()
		{
			return(m_elements);
		}

		public object SyncRoot {
			get{
				// Callers lock on this instance; IsSynchronized stays false because no member here
				// takes that lock.
				return this;
			} 	
		}

		public bool IsSynchronized {
			get{
				return(false);
			}
		}

		public bool IsFixedSize {
			get{
				return(true);
			} 	
		}

		public bool IsReadOnly {
			get{
				return(true);
			} 	
		}

		#endregion

		#region IEnumerator implementation

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new Enumerator(this);
		}


		sealed class Enumerator : IEnumerator
		{
			ReadOnlyBoolVector owner;
			/// <summary>
			/// Starts before the first element, so Current is valid only after MoveNext has
			/// returned true.
			/// </summary>
			int index = -1;

			internal Enumerator(ReadOnlyBoolVector owner)
			{
				this.owner = owner;
			}

			public void Reset()
			{
				index = -1;
			}

			public bool MoveNext()
			{
				index++;
				return(index < owner.m_nElements);
			}

			public object Current
			{
				get
				{
					return(owner.m_elements[index]);
				}
			}
		}
		#endregion

		#region IList members

		int IList.Add(object value)
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		void IList.Insert(int index, object value)
		{
			throw new InvalidOperationException("The vector is read-only");
		}
		
		void IList.Remove(object value)
		{
			throw new InvalidOperationException("The vector is read-only");
		}

		int IList.IndexOf(object value)
		{
			// Unboxes to bool, so a non-bool argument throws InvalidCastException before any
			// search runs.
			return IndexOf((bool) value);
		}

		bool IList.Contains(object value)
		{
			return Contains((bool) value);
		}

		object IList.this[int index]
		{
			get
			{
				return(this[index]);
			}
			set
			{
				throw new InvalidOperationException("The vector is read-only");
			}
		}
		#endregion

		#region ICollection methods
		void ICollection.CopyTo(Array dest, int index)
		{
			System.Array.Copy((System.Array)m_elements,0,dest,index,m_nElements);
		}
#endregion
	}
}
