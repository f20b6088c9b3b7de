namespace App.Core{
using System;
using System.Collections;


/// <summary> A Vector of booleans
///
/// </summary>
public class BoolList : IBoolCollection, IResizableList, IBoolListOperations, ICountable, IList, ICollection, IEnumerable {
	/// <summary>
	/// Only the first size slots hold elements; slots past size may keep stale values left by
	/// removals or Clear.
	/// </summary>
	private bool[] items;
	private int size;

	/// <summary> Default constructor
	/// </summary>
	public BoolList():this(10) {
	}
	
	/// <summary> Constructor. Creates a boolean vector with a specified capacity
	/// </summary>
	public BoolList(int capacity) {
		items = new bool[capacity];
		size = 0;
	}

	/// <summary> Copy Constructor</summary>
	public BoolList(IBoolCollection cl) {
		size = cl.Count;
		items = new bool[size];
		cl.CopyTo(items, 0);
	}
	
	/// <summary> Constructor.</summary>
	/// <param name="array">Data
	/// 
	/// </param>
	public BoolList(bool[] array) {
		items = new bool[array.Length];
		size = array.Length;
		Array.Copy(array, 0, items, 0, size);
	}

	/// <summary>The capacity of the vector is checked to ensure
	/// that it is at least as large as the argument.  If not, its
	/// capacity is increased as much as necessary.  Its length
	/// is not changed
	/// </summary>
	/// <param name="capacity">Minimum capacity needed
	/// </param>
    private void EnsureCapacity(int capacity) {
        if (items.Length < capacity) {
            // Grows to twice the request plus five, so from capacity 10 the eleventh Add gives a
            // 27-slot array; repeated Adds stay amortised constant.
            items = ArrayHelper.FV(items, capacity * 2 + 5);
        }
	}

    [System.Runtime.CompilerServices.IndexerName("Item")]
    public virtual bool this[int index] {
		get {
			// Only the upper bound is checked here; a negative index reaches the array and fails
			// there with the runtime's own exception.
			if(index >= size) throw new System.ArgumentException("index >= nElements");
			return items[index];
		}
		
		set {
			if(index >= size) throw new System.ArgumentException("index >= nElements");
			items[index] = value;
		}
	}


	/// <summary> Appends the specified element to the end of this Vector.
	/// 
	/// </summary>
	/// <param name="value">element to be appended
	/// </param>
	public virtual int Add(bool value) {
		EnsureCapacity(size + 1);
		// The new element's index is the old size, which is why size - 1 is returned after the
		// increment.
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
	/// <param name="value">element to insert
	/// 
	/// </param>
	public virtual void Insert(int index, bool value) {
		EnsureCapacity(size + 1);
		{
			// Shifts from the top down so each value moves before its slot is overwritten; index
			// equal to size appends without shifting.
			for (int i = size; --i >= index;)
				items[i + 1] = items[i];
		}
		items[index] = value;
		size++;
	}
	
	/// <summary> Removes the element at the specified index.  The elements
	/// after it move down one spot.
	/// 
	/// </summary>
	/// <param name="index">index of element to remove
	/// 
	/// </param>
	public virtual void RemoveAt(int index) {
		// There is no bounds check; an index at or past size still decrements size, and a negative
		// index fails on the array.
		for (int i = index + 1; i < size; i++)
			items[i - 1] = items[i];
		size--;
	}
	
	/// <summary> Removes count elements at the specified index.  The element at
	/// postion <code>index + count</code> moves down <code>count</code> spots to
	/// become the element at postion index.
	/// </summary>
	/// <param name="index">First index to remove
	/// 
	/// </param>
	/// <param name="count">The number of elements to remove
	/// </param>
	public virtual void RemoveRange(int index, int count) {
		int end = index + count;
		// A negative index or count is not checked, only that the range ends within size.
		if (end > size)
			throw new System.IndexOutOfRangeException();
		
		int toMove = size - end;
		for (int i = 0; i < toMove; i++)items[index + i] = items[end + i];
		size -= count;
	}

	
	/// <summary> Removes the last occurrence of the specified element.  All elements after
	/// are moved one spot forward.
	/// 
	/// </summary>
	/// <param name="value">element to remove
	/// 
	/// </param>
	public void Remove(bool value) {
		// Searches backward, so the last matching element is removed, unlike DoubleList, which
		// removes the first.
		for (int i = size; --i >= 0;) {
			if (items[i] == value) {
				RemoveAt(i);
				return ;
			}
		}
	}

	/// <summary> Returns true if this Vector contains this element.  Does linear search.
	/// 
	/// </summary>
	/// <param name="value">element to check
	/// 
	/// </param>
	public bool Contains(bool value) {
		for (int i = 0; i < size; i++) {
			if (items[i] == value)
				return true;
		}
		return false;
	}

	/// <summary> Returns the index of the first occurrence of the specified
	/// element in this Vector, or -1 if this Vector does not contain that element.
	/// 
	/// </summary>
	/// <param name="value">object to look for
	/// </param>
	public int IndexOf(bool value) {
		for (int i = 0; i < size; i++) {
			if (items[i] == value)
				return i;
		}
		
		return - 1;
    }

    /// <summary> The capacity of a Vector can be adjusted using this function.  If the
    /// new capacity is less than <CODE>Count</CODE>, the Vector is truncated.
	/// 
	/// </summary>
	/// <seealso cref="Count">
	/// </seealso>
    public virtual int Capacity {
        get {
            return items.Length;
        }
		
		set {
			if (value < 0)
                throw new System.ArgumentOutOfRangeException("Cannot have negative capacity");
			// Shrinking below size drops trailing elements; size is clamped afterwards so it never
			// exceeds the array length.
			items = ArrayHelper.FV(items, value);
			if (size > value)
				size = value;
		}
	}
	
	/// <summary> Sets the length of the Vector to zero.
	/// </summary>
	public virtual void Clear() {
		// Values are left in the array; only the logical length resets, so capacity is kept.
		size = 0;
    }

    /// <summary> Returns the number of values in this Vector
	/// 
	/// </summary>
	/// <value> </value>
	/// <returns> an <code>int</code> value
    /// </returns>
	/// <seealso cref="Capacity">
	/// </seealso>
    public virtual int Count {
        get {
            return size;
        }
    }

    /// <summary>Copies the contents of the source into this Vector.
	/// </summary>
	private void AssignFromInterface(IBoolCollection cl) {
		int cnt = cl.Count;
		// Capacity is set to exactly the source count, which may shrink the array and drop any
		// spare room.
		this.Capacity = cnt;
		{
			// Reads through the source indexer, so any IBoolCollection works, not only BoolList.
			for (int i = cnt; --i >= 0;)
				items[i] = cl[i];
		}
		this.size = cnt;
	}
	
	/// <summary> Set the contents of this Vector to those of the other, resizing if
	/// necessary.  Like copy constructor.
	/// </summary>
	/// <param name="cl">Source
	/// </param>
	public virtual void AssignFrom(IBoolCollection cl) {
		AssignFromInterface(cl);
	}

	/// <summary> Set the vector to the array of booleans passed.  
	/// </summary>
	/// <param name="array">Source data
	/// </param>
	private void AssignFromBooleanArray(bool[] array, int offset, int length) {
		// The array is first sized exactly to length, so Array.Copy always has room; offset +
		// length beyond the source array makes Array.Copy throw.
		this.Capacity = length;
		Array.Copy(array, offset, items, 0, length);
		size = length;
    }

    /// <summary>Replaces the contents with <code>length</code> values of the
    /// array, starting at <code>offset</code>.</summary>
	/// <param name="array">Source
	/// </param>
	public virtual void ReplaceRange(bool[] array, int offset, int length) {
		AssignFromBooleanArray(array, offset, length);
    }

    /// <summary> This method resizes the underlying array to reduce wastage, and then
    /// returns the array.
	/// 
	/// </summary>
	/// <returns> The underlying array
	/// </returns>
	public virtual bool[] ToTrimmedArray() {
		// Replaces the internal array with the trimmed one and returns it, so later changes
		// through the list and the returned array share storage until the next growth.
		items = ArrayHelper.FV(items, size);
		return items;
    }

    /// <summary>Copy the nth element of the Vector to the nth element of the array
	/// (for 0 &lt;= n &lt; Vector.Count) and return the array.
	/// </summary>
    public void CopyTo(bool[] array, int offset) {
        Array.Copy(items, 0, array, offset, size);
    }

    /// <summary>
    /// returns the inner array, which may be longer than Count
    /// </summary>
    /// <returns></returns>
    public virtual bool[] GetInternalArray() {
        // Callers must use Count, not the array length, to know how many slots are valid.
        return this.items;
    }

    public object SyncRoot {
        get {
            // Locking is left to callers; the list itself takes no locks.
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
        return new BoolListEnumerator(this);
    }

    #endregion

    #region IList Members

    int System.Collections.IList.Add(object value)
    {
        return Add((bool)value);
    }

    void System.Collections.IList.Insert(int index, object value)
    {
        Insert(index, (bool)value);
    }

    void System.Collections.IList.Remove(object value)
    {
        Remove((bool)value);
    }

    int System.Collections.IList.IndexOf(object value)
    {
        return IndexOf((bool)value);
    }

    bool System.Collections.IList.Contains(object value)
    {
        return Contains((bool)value);
    }

    object System.Collections.IList.this[int index]
    {
        get
        {
            return this[index];
        }
        set
        {
            this[index] = (bool)value;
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
    /// <summary>
    /// The enumerator does not detect changes to the list during enumeration; it reads the live
    /// array and size on each step.
    /// </summary>
    private sealed class BoolListEnumerator : IEnumerator
        {
            private BoolList owner;
            private int position = -1;

            internal BoolListEnumerator(BoolList owner)
            {
                this.owner = owner;
            }

            public void Reset() {
                position = -1;
            }

            public bool MoveNext() {
                position++;
                // Compared against the live size, so elements added while iterating are visited
                // and removed ones are skipped.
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
