using System;
using System.Collections;

namespace GaltaVan.Util {

  /// <summary>
  /// ArrayBoolVector implements an Array that is expandable using Vector semantics.
  /// It supplies a toArray method to retrieve the internal Array representation as
  /// well as a get_elementArray method for direct access to the backing Array.
  /// </summary>  
  public class ArrayBoolVector : IBoolVector, System.Collections.IList {
    #region private

    /**
     * Default initial capacity.
     */
    private const int DEFAULT_INITIAL_CAPACITY = 10;

    /**
     * Array to hold elements of vector.
     */
    protected bool[] elements;

    /**
     * Indicator for the number of elements loaded into the vector
     */
    protected int nElements;

    #endregion

    /// <summary>
    /// Make a new instance with the default initial capacity.
    /// </summary>
    public ArrayBoolVector() : this(DEFAULT_INITIAL_CAPACITY) { }

    /**
     * ArrayBoolVector constructor comment.
     * @param initialCapacity int
         */
    public ArrayBoolVector(int initialCapacity)
    {
      // Initialize the set of elements with the specified initial capacity.
      elements = new bool[initialCapacity];
      // Vector has no valid elements.
      nElements = 0;

    }
    /// <summary>
    /// Make a new instance, copying an other AbstractBoolVector
    /// </summary>
    /// <param name="src"></param>
    public ArrayBoolVector(IBoolVector src) {
      nElements = src.Count;
      elements = new bool[nElements];
      src.CopyTo(elements, 0);
    }
    /// <summary>
    /// Make a new instance, copying the given array
    /// </summary>
    /// <param name="src"></param>
    public ArrayBoolVector(bool[] src) {
      elements = new bool[src.Length];
      nElements = src.Length;
      Array.Copy(src, 0, elements, 0, nElements);
    }

    void ensureCapacity(int capacity) {
      if (elements.Length < capacity) {
        // Grows to twice the requested size plus 5. For example, a request for 11 gives a capacity
        // of 27, which keeps repeated Add calls amortised.
        elements = MemUtilities.realloc(elements, capacity * 2 + 5);
      }
    }

    #region ArrayBoolVector Members

    /// <summary>
    /// See ArrayVector.this[int]. Gets or sets an element.
    /// </summary>
    public virtual bool this[int index] {
      get {
        // Only the upper bound is checked here. A negative index is left to the array access,
        // which throws IndexOutOfRangeException.
        if (index >= nElements) throw new ArgumentException("index >= nElements");
        return elements[index];
      }
      set {
        if (index >= nElements) throw new ArgumentException("index >= nElements");
        elements[index] = value;
      }
    }

    /// <summary>
    /// See IList.Add(bool)
    /// </summary>
    /// <param name="value">value to add</param>
    public virtual int Add(bool value) {
      ensureCapacity(nElements + 1);
      elements[nElements++] = value;
      return nElements - 1;
    }

    /// <summary>
    /// See IBoolArray.Insert(int, bool)
    /// </summary>
    /// <param name="index">index before which to insert</param>
    /// <param name="value">value to add</param>
    public virtual void Insert(int index, bool value) {
      ensureCapacity(nElements + 1);
      int i = nElements;
      // Shifts elements from the end toward index so nothing is overwritten before it has been
      // moved.
      while (--i >= index) {
        elements[i + 1] = elements[i];
      }
      elements[index] = value;
      nElements++;
    }

    /// <summary>
    /// See IBoolArray.RemoveAt
    /// </summary>
    /// <param name="index">index of the element to remove</param>
    public virtual void RemoveAt(int index) {
      for (int i = index + 1; i < nElements; i++)
        elements[i - 1] = elements[i];
      nElements--;
    }

    /// <summary>
    /// Remove a range of elements from the vector.
    /// </summary>
    /// <param name="index">The start index of the range</param>
    /// <param name="nRemovedElements">How many elements to remove</param>
    public virtual void removeElements(int index, int nRemovedElements) {
      int end = index + nRemovedElements;

      if (end > nElements)
        throw new IndexOutOfRangeException();
      // Moves the tail of nElements-end elements down into the gap. For example, with 10 elements,
      // index 2 and count 3, the 5 elements at 5..9 move to 2..6.
      for (int i = nElements - end, j = 0; j < i; j++)
        elements[index + j] = elements[end + j];
      nElements -= nRemovedElements;
    }

    /// <summary>
    /// See IList.Remove(bool)
    /// </summary>
    /// <param name="value">value to remove</param>
    public void Remove(bool value) {
      int i = nElements;
      while (--i >= 0) {
        // Searches from the end, so the last occurrence of the value is removed.
        if (Object.Equals(elements[i], value)) {
          RemoveAt(i);
          return;
        }
      }
    }

    /// <summary>
    /// See IList.Contains(bool)
    /// </summary>
    /// <param name="value">value to search for</param>
    /// <returns>true if value found</returns>
    public bool Contains(bool value) {
      for (int i = 0; i < nElements; i++) {
        if (Object.Equals(elements[i], value)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// See IList.IndexOf(bool)
    /// </summary>
    /// <param name="value">value to search for</param>
    /// <returns>index of value</returns>
    public int IndexOf(bool value) {
      for (int i = 0; i < nElements; i++) {
        if (Object.Equals(elements[i], value)) {
          return i;
        }
      }
      return -1;
    }
    /// <summary>
    /// See ArrayVector.Capacity
    /// </summary>
    public virtual int Capacity {
      get { return elements.Length; }
      set {
        if (value < 0) throw new ArgumentOutOfRangeException("Cannot have negative capacity");
        // Setting the capacity smaller than Count truncates the vector.
        elements = MemUtilities.realloc(elements, value);
        if (nElements > value)
          nElements = value;
      }
    }

    /// <summary>
    /// See ArrayVector.Clear
    /// </summary>
    public virtual void Clear() {
      nElements = 0;
    }

    /// <summary>
    /// See ArrayVector.Size
    /// </summary>
    public virtual int Count {
      get { return nElements; }
    }

    /// <summary>
    /// Implementation of Set(IBoolVector)
    /// </summary>
    /// <param name="source">array to copy from</param>
    private void RawSet(IBoolVector source) {
      int n = source.Count;
      // Count elements are copied into a fresh capacity of exactly n, so the vector shrinks or
      // grows to match the source.
      Capacity = n;
      int i = n;
      while ((--i) >= 0)
        elements[i] = source[i];
      nElements = n;
    }

    /// <summary>
    /// See ArrayVector.set(ArrayBoolVector)
    /// </summary>
    /// <param name="source">array to copy from</param>
    public virtual void Set(IBoolVector source) {
      RawSet(source);
    }

    /// <summary>
    /// Implementation of Set(bool[], int, int)
    /// </summary>
    private void RawSet(bool[] array, int start, int length) {
      Capacity = length;
      Array.Copy(array, start, elements, 0, length);
      nElements = length;
    }

    /// <summary>
    /// See ArrayVector.set(bool[], int, int)
    /// </summary>
    /// <param name="array">array to copy from</param>
    /// <param name="start">first element to copy</param>
    /// <param name="length">number of elements to copy</param>
    public virtual void Set(bool[] array, int start, int length) {
      RawSet(array, start, length);
    }

    /// <summary>
    /// See ArrayVector.toArray(Array)
    /// </summary>
    /// <returns>array containing the elements of this vector</returns>
    public virtual bool[] ToArray() {
      // The backing array is trimmed to Count and returned directly rather than as a copy. Later
      // changes to the vector alter the returned array until it grows again.
      elements = MemUtilities.realloc(elements, nElements);
      return elements;
    }
    /// <summary>
    /// See ArrayVector.CopyTo(Array, int)
    /// </summary>
    /// <param name="dest">array to copy to</param>
    /// <param name="index">where to start copying</param>
    public void CopyTo(bool[] dest, int index) {
      Array.Copy(elements, 0, dest, index, nElements);
    }

    /// <summary>
    /// See ArrayVector.get_elementArray()
    /// </summary>
    /// <returns>array containing the elements of this vector</returns>
    public virtual bool[] getElementArray() {
      return elements;
    }

    #endregion

    #region ICollection Members

    /// <summary>
    /// See ICollection.SyncRoot
    /// </summary>
    public object SyncRoot {
      get { return this; }
    }

    /// <summary>
    /// See ICollection.IsSynchronized
    /// </summary>
    public bool IsSynchronized {
      get { return false; }
    }

    #endregion

    #region IList Members

    /// <summary>
    /// See IList.IsFixedSize
    /// </summary>
    public bool IsFixedSize {
      get { return false; }
    }

    /// <summary>
    /// See IList.IsReadOnly
    /// </summary>
    public bool IsReadOnly {
      get { return false; }
    }

    #region IEnumerable Members

    /// <summary>
    /// See IEnumerable.GetEnumerator()
    /// </summary>
    IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return new Enumerator(this);
    }

    /// <summary>
    /// See IList.Add(Object)
    /// </summary>
    /// <param name="value">value to add</param>
    /// <returns>Same result as Add(bool)</returns>
    int System.Collections.IList.Add(object value) {
      return Add((bool)value);
    }

    /// <summary>
    /// See IList.Insert(int, Object)
    /// </summary>
    /// <param name="index">index before which to insert</param>
    /// <param name="value">value to add</param>
    void System.Collections.IList.Insert(int index, object value) {
      Insert(index, (bool)value);
    }

    /// <summary>
    /// See IList.Remove(Object)
    /// </summary>
    /// <param name="value">value to remove</param>
    void System.Collections.IList.Remove(object value) {
      Remove((bool)value);
    }

    /// <summary>
    /// See IList.IndexOf(Object)
    /// </summary>
    /// <param name="value">value to search for</param>
    /// <returns>Index of the value</returns>            
    int System.Collections.IList.IndexOf(object value) {
      return IndexOf((bool)value);
    }

    /// <summary>
    /// See IList.IndexOf(Object)
    /// </summary>
    /// <param name="value">value to search for</param>
    /// <returns>true if value exists</returns>            
    bool System.Collections.IList.Contains(object value) {
      return Contains((bool)value);
    }

    /// <summary>
    /// See IList.this[int]
    /// </summary>
    object System.Collections.IList.this[int index] {
      get {
        return this[index];
      }
      set {
        this[index] = (bool)value;
      }
    }


    #endregion

    #region ICollection Members

    /// <summary>
    /// See ICollection.CopyTo(Array, int)
    /// </summary>
    /// <param name="dest">array to copy to</param>
    /// <param name="index">where to start copying</param>
    void System.Collections.ICollection.CopyTo(Array dest, int index) {
      Array.Copy(elements, 0, dest, index, nElements);
    }


    #endregion

    /// <summary>
    /// Does not detect changes to the vector during enumeration. Current reads the vector's item at
    /// that moment.
    /// </summary>
    private sealed class Enumerator : System.Collections.IEnumerator {
      private ArrayBoolVector owner;
      private int index = -1;

      internal Enumerator(ArrayBoolVector owner) {
        this.owner = owner;
      }

      #region IEnumerator Members

      public void Reset()
      {
          index = -1;
      }

      public bool MoveNext() {
        index++;
        return index < owner.nElements;
      }

      public object Current {
        get {
          return owner[index];
        }
      }

      #endregion
    }
    #endregion
  }

}
