namespace App.Core{
using System;
using System.Collections;


/// <summary> A vector of doubles.
///
/// </summary>
public class DoubleList : IDoubleCollection, IResizableList, IDoubleListOperations, ICountable, IList, ICollection, IEnumerable {
	/// <summary>
	/// Same layout as BoolList: only the first size slots are valid.
	/// </summary>
	private double[] items;
	private int size;

	/// <summary> Default constructor.  Creates an empty Vector to hold 10 doubles.
	/// </summary>
	public DoubleList():this(10) {
	}
	
	/// <summary> Create a vector with a given initial capacity.
	/// 
	/// </summary>
	/// <param name="capacity">initial capacity
	/// 
	/// </param>
	public DoubleList(int capacity) {
		items = new double[capacity];
		size = 0;
	}
	
	/// <summary> Copy constructor
	/// 
	/// </summary>
	/// <param name="flm">Source
	/// </param>
	public DoubleList(IDoubleCollection flm) {
		// The source count is taken through ICountable, so IDoubleCollection alone must also be
		// countable or the cast throws.
		size = ((ICountable) flm).Count;
		items = new double[size];
		flm.CopyTo(items, 0);
	}
	
	/// <summary> Constructor to allow array initialisers.
	/// 
	/// </summary>
	/// <param name="array">Data
	/// </param>
	public DoubleList(double[] array) {
		items = new double[array.Length];
		size = array.Length;
		Array.Copy(array, 0, items, 0, size);
	}
	
	/// <summary> The capacity of the vector is checked to ensure
	/// that it is at least as large as the argument.  If not, its
	/// capacity is increased as much as necessary.  Its length
	/// is not changed
	/// 
	/// </summary>
	/// <param name="capacity">Minimum capacity needed
	/// </param>
    private void EnsureCapacity(int capacity) {
        if (items.Length < capacity) {
            // Same growth rule as BoolList: twice the request plus five, e.g. 10 becomes 27 on the
            // eleventh Add.
            items = ArrayHelper.FO(items, capacity * 2 + 5);
        }
	}
	
	/// <summary> The number of objects in this Vector instance.
	/// 
	/// </summary>
	/// <seealso cref="Capacity">
	/// </seealso>
	public int Count {
		get {
			return size;
		}
	}
	
	/// <summary> Sets the length of the Vector to zero.
	/// 
	/// </summary>
	public virtual void Clear() {
		size = 0;
	}
	
	/// <summary> Modify the capacity of the vector to the specified quantity.
	/// If the new capacity is less than <CODE>Count</CODE>, the Vector
	/// is truncated.
	/// 
	/// </summary>
	/// <seealso cref="Count">
	/// </seealso>
    public virtual int Capacity {
        get {
            return items.Length;
        }
		
		set {
			// Unlike BoolList, a negative value is not rejected here before being passed on.
			items = ArrayHelper.FO(items, value);
			if (size > value)
				size = value;
		}
	}
	
	/// <summary> Adds an element to the end of the vector.
	/// 
	/// </summary>
	/// <param name="value">The element to be added
	/// </param>
	public virtual int Add(double value) {
		EnsureCapacity(size + 1);
		items[size++] = value;
		return size - 1;
	}
	
	/// <summary> Inserts an element at the specified index.  The element
	/// that is currently at that index and any subsequent elements are moved
	/// up one spot.
	/// </summary>
	/// <param name="index">Index at which to insert element
	/// 
	/// </param>
	/// <param name="value">The value of the element to insert
	/// </param>
	public virtual void Insert(int index, double value) {
		EnsureCapacity(size + 1);
		{
			for (int i = size; --i >= index;)
				items[i + 1] = items[i];
		}
		items[index] = value;
		size++;
	}
	
	/// <summary> Removes the element at position index from this Vector.
	/// The elements after it move down one spot.
	/// 
	/// </summary>
	/// <param name="index">Index of element to remove
	/// </param>
	public virtual void RemoveAt(int index) {
        // Unlike BoolList, both bounds are checked before any element moves.
        if (index < 0 || index >= size) {
			throw new System.IndexOutOfRangeException();
		}
		
		for (int i = index + 1; i < size; i++)
			items[i - 1] = items[i];
		size--;
	}
	
	/// <summary> Remove count elements including and following postion index
	/// from the vector.  The element at position <code>index + count</code>
	/// is shifted down <code>count</code> positions, as
	/// are any following it.
	/// </summary>
	/// <param name="index">First vector position to be destroyed
	/// 
	/// </param>
	/// <param name="count">The number of elements to remove
	/// </param>
	public virtual void RemoveRange(int index, int count) {
		int end = index + count;
		if (end > size)
			throw new System.IndexOutOfRangeException();
		
		int toMove = size - end;
		for (int i = 0; i < toMove; i++) {
			double temp = items[end + i];
			items[index + i] = temp;
		}
		size -= count;
	}
	
	
	/// <summary> Removes the first element with the specified value from the Vector.
	/// 
	/// </summary>
	/// <param name="value">value of element to remove
	/// </param>
	public void Remove(double value) {
		for (int i = 0; i < size; i++) {
			// Uses ==, so a NaN value is never found and never removed; -0.0 and 0.0 match each
			// other.
			if (items[i] == value) {
				RemoveAt(i);
				return ;
			}
		}
	}
	
	/// <summary> Returns the index of the first element with the specified value,
	/// or -1 if there is no such element in this Vector.
	/// 
	/// </summary>
	/// <param name="value">The element to look for
	/// </param>
	public int IndexOf(double value) {
		for (int i = 0; i < size; i++) {
			if (items[i] == value)
				return i;
		}
		
		return - 1;
    }

    /// <summary> Returns true if the Vector contains the specified element
	/// 
	/// </summary>
	/// <param name="value">The value to look for
	/// </param>
	public bool Contains(double value) {
		return IndexOf(value) >= 0;
	}

	/// <summary> Return the nth element of the Vector.
	/// 
	/// </summary>
	/// <param name="index">The index of the element whose value is required.
	/// Must be greater or equal to 0 and less than <CODE>Count</CODE>.
    /// </param>
	virtual public double this[int index] {
		get {
            if (index < 0 || index >= size) {
				throw new System.IndexOutOfRangeException();
			}
			
            return items[index];
		}
		
		set {
            if (index < 0 || index >= size) {
				throw new System.IndexOutOfRangeException();
			}
			
            items[index] = value;
		}
	}

	/// <summary> Returns the last element in the Vector.
	/// 
	/// </summary>
	/// <returns> The last element in the Vector.
	/// </returns>
	public double Last() {
		// On an empty list size - 1 is -1, so the indexer throws IndexOutOfRangeException.
		return this[size - 1];
	}
	
	/// <summary> Returns the first element in the Vector
	/// 
	/// </summary>
	/// <returns> The first element in the vector
	/// </returns>
	public double First() {
		return this[0];
    }

    /// <summary> This method returns the inner array.
    /// 
    /// The inner array may be longer than the number of elements,
    /// so be careful when using this method. 
    /// 
    /// It should really only be used in internal methods.
    /// </summary>
    public virtual double[] GetInternalArray() {
        return this.items;
    }

    /// <summary>Copies the contents of the source into this Vector.
	/// </summary>
	private void AssignFromInterface(IDoubleCollection cl) {
		int cnt = ((ICountable) cl).Count;
		this.Capacity = cnt;
		{
            // Check if the collection is a Vector and if so, optimise assiment
            if (cl is DoubleList) {
                // If cl is this same list, Capacity was already set to cnt, so the copy is from
                // the array onto itself.
                double[] array = ((DoubleList)cl).items;
                Array.Copy(array, 0, items, 0, cnt);
            } else {
                for (int i = cnt; --i >= 0;)
                    items[i] = cl[i];
            }
		}
		size = cnt;
	}
	
	/// <summary> Set the contents of this Vector to those of the other, resizing if
	/// necessary.  Like copy constructor.
	/// </summary>
	/// <param name="cl">Source
	/// </param>
	public virtual void AssignFrom(IDoubleCollection cl) {
		AssignFromInterface(cl);
    }

    /// <summary> Set the vector to the array of doubles passed.  
    /// </summary>
    /// <param name="array">Source data
    /// </param>
    private void AssignFromDoubleArray(double[] array, int offset, int length) {
        Capacity = length;
        Array.Copy(array, offset, items, 0, length);
        size = length;
    }

    /// <summary>Replaces the contents with <code>length</code> values of the
    /// array, starting at <code>offset</code>.</summary>
    /// <param name="array">Source
    /// </param>
    public virtual void ReplaceRange(double[] array, int offset, int length) {
        AssignFromDoubleArray(array, offset, length);
    }

    /// <summary> This method resizes the underlying array to reduce wastage, and then
    /// returns the array.
	/// 
	/// </summary>
	/// <returns> The underlying array
	/// </returns>
	public virtual double[] ToTrimmedArray() {
        // Check if we need to resize the array
        if (items.Length != size) {
            items = ArrayHelper.FO(items, size);
        }
        return items;
    }

    /// <summary>Copy the nth element of the Vector to the nth element of the array
	/// (for 0 &lt;= n &lt; Vector.Count) and return the array.
	/// </summary>
    public void CopyTo(double[] array, int offset)
    {
        Array.Copy(items, 0, array, offset, size);
    }

    public object SyncRoot {
        get {
            return this;
        }
    }

    public bool IsFixedSize {
        get {
            return false;
        }
    }

    public bool IsReadOnly {
        get {
            return false;
        }
    }

    public bool IsSynchronized {
        get {
            return false;
        }
    }

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return new DoubleListEnumerator(this);
    }

    #endregion

    #region IList Members

    int System.Collections.IList.Add(object value)
    {
        return Add((double)value);
    }

    void System.Collections.IList.Insert(int index, object value)
    {
        Insert(index, (double)value);
    }

    void System.Collections.IList.Remove(object value)
    {
        Remove((double)value);
    }

    int System.Collections.IList.IndexOf(object value)
    {
        return IndexOf((double)value);
    }

    bool System.Collections.IList.Contains(object value)
    {
        return Contains((double)value);
    }

    object System.Collections.IList.this[int index]
    {
        get
        {
            return this[index];
        }
        set
        {
            this[index] = (double)value;
        }
    }

    #endregion


    #region ICollection Members

    void System.Collections.ICollection.CopyTo(Array array, int index)
    {
        Array.Copy(items, 0, array, index, size);
    }

    #endregion

    #region Enumerator class
    private sealed class DoubleListEnumerator : IEnumerator
    {
        private DoubleList owner;
        private int position = -1;

        internal DoubleListEnumerator(DoubleList owner)
        {
            this.owner = owner;
        }

        public void Reset() {
            position = -1;
        }

        public bool MoveNext() {
            position++;
            // Compared with the live size, as in BoolListEnumerator, so changes during iteration
            // are not detected.
            return position < owner.size;
        }

        public object Current {
            get {
                return owner.items[position];
            }
        }
    }
    #endregion
}
}
