using System;
using System.Collections;

namespace GaltaVan.Util {
	/// <summary> A class for a vector of double-values that cannot be modified.
    /// 
    /// </summary>
    public class ReadOnlyDoubleVector : IDoubleVector, System.Collections.IList {
        /// <summary>
        /// Never read in the shown code; Capacity reports the element count instead.
        /// </summary>
        private const int DEFAULT_INITIAL_CAPACITY = 10;

        /// <summary> The internal array that actually stores the <code>double</code>
        /// elements stored in the vector  </summary>
        private double[] m_elements;

        /// <summary> The number of elements actually stored in <code>m_elements</code>  </summary>
        private int m_nElements;

        /// <summary>
        /// Wraps the whole array; a null array throws here, because its Length is read before the
        /// other constructor runs.
        /// </summary>
        public ReadOnlyDoubleVector(double[] src) : this(src, src.Length) {}

        /// <param name="src"> The array to store in this vector. Note that a reference to the
        /// array is stored, and not the actual elements.
        /// </param>
        /// <param name="nElements"> The number of elements used in <code>src</code></param>
        public ReadOnlyDoubleVector(double[] src, int nElements) {
            m_elements = src;
            m_nElements = nElements;
        }

        /// <summary> Gets the number of elements in the vector.</summary>
        /// <returns> The number of elements in the vector.</returns>
        public int Count {
            get { return m_nElements; }
        }

        /// <summary> Removes all elements from the vector.</summary>
        public virtual void Clear() {
            throw new InvalidOperationException("The vector is read-only");
        }
        /// <summary> Gets or sets the capacity of the vector. The capacity is the number
        /// of elements that can be stored in the vector before resizing is
        /// needed. If the number of elements to be stored in the vector is known
        /// beforehand it is a good idea to set the capacy to the required size to
        /// improve performance.
        /// </summary>
        /// <returns> The capacity of the vector.</returns>
        public virtual int Capacity {
            get { return m_nElements; }
            set { throw new InvalidOperationException("The vector is read-only"); }
        }
        /// <summary> Adds a value to the end of the array</summary>
        /// <param name="value">the value to add to the array
        /// </param>
        public virtual int Add(double value) {
            throw new InvalidOperationException("The vector is read-only");
        }
        /// <summary> Inserts an element into the vector at a given position
        /// 
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.
        /// </param>
        /// <param name="value">The <code>double</code> to insert in the array
        /// </param>
        public virtual void Insert(int index, double value) {
            throw new InvalidOperationException("The vector is read-only");
        }

        /// <summary> Removes an element from the vector.</summary>
        /// <param name="index">The zero-based index of the element to remove.
        /// </param>
        public virtual void RemoveAt(int index) {
            throw new InvalidOperationException("The vector is read-only");
        }
        
        /// <summary> Removes a number of elements from a given position.</summary>
        /// <param name="index">The zero-based index of the first element to remove.
        /// </param>
        /// <param name="nRemovedElements">The number of elements to remove.
        /// </param>
        public virtual void removeElements(int index, int nRemovedElements) {
            throw new InvalidOperationException("The vector is read-only");
        }
        
        /// <summary> Removes the specified element from the vector.</summary>
        /// <param name="value">
        /// The <code>double</value> to remove.
        /// </param>
        public void Remove(double value) {
            throw new InvalidOperationException("The vector is read-only");
        }

        /// <summary> Determines the index of a specific item in the vector.</summary>
        /// <param name="value">The <code>double</code> to check</param>
        /// <returns> The index of value if it is found in the list, otherwise -1</returns>
        public int IndexOf(double value) {
            // Uses == on doubles, so NaN is never found, and 0.0 and -0.0 match each other.
            for(int n = 0; n < m_nElements; n++) {
                if(m_elements[n] == value) {
                    return n;
                }
            }
            return -1;
        }

        /// <summary> Determines whether the vector contains the specified element.</summary>
        /// <param name="value">The element to check</param>
        /// <returns> <code>true</code> if the element is found, otherwise <code>false</code></returns>
        public bool Contains(double value) {
            return IndexOf(value) >= 0;
        }
        
        /// <summary> Allows a list item to be accessed using the vector[i] opperator.</summary>
        /// <param name="index">The zero-based index of the list item</param>
        public virtual double this[int index] {
            get {
                // Checks against the element count, not the array length, so slots past Count stay
                // out of reach even when the array is larger.
                if( index < 0 || index >= m_nElements ) {
                    throw new IndexOutOfRangeException();
                }
                return m_elements[index];
            }
            set { throw new InvalidOperationException("The vector is read-only"); }
        }

        /// <summary> Gets the value of the last element in the vector
        /// 
        /// </summary>
        /// <returns> The last element
        /// </returns>
        public double lastElement() { return this[m_nElements - 1]; }

        /// <summary> Gets the value of the first element in the vector
        /// 
        /// </summary>
        /// <returns> The first element
        /// </returns>
        public double firstElement() { return this[0]; }
        
        /// <summary> Gets the elements of the vector as an array. Note that this array might
        /// contain more elements than the number of elements stored in the vector
        /// (<code>Count</code>).
        /// 
        /// </summary>
        /// <returns> An array containing the list items
        /// </returns>
        public virtual double[] getElementArray() { return m_elements; }
        
        public virtual void Set(IDoubleVector source) {
            throw new InvalidOperationException("The vector is read-only");
        }

        public virtual void Set(double[] array, int start, int length) {
            throw new InvalidOperationException("The vector is read-only");
        }

        /// <summary> Copies the elements of the vector to a new array.</summary>
        /// <returns> An array containing copies of the list items</returns>
        public virtual double[] ToArray() {
            // Returns a new array holding the first Count elements; the vector keeps its array.
            double[] result = new double[m_nElements];
            Array.Copy(m_elements, 0, result, 0, m_nElements);
            return result;
        }

        /// <summary> Copies the entire vector to a compatible one-dimensional array, starting at the specified
        /// index of the target array.
        /// </summary>
        /// <param name="dest">The one-dimensional destination array</param>
        /// <param name="index">The zero-based relative index in dest at where copying begins.</param>
        public void CopyTo(double[] dest, int index) {
            // Copies only the first Count elements; an array that is too small or an index out of
            // range makes Array.Copy throw.
            Array.Copy(m_elements, 0, dest, index, m_nElements);
        }

        public object SyncRoot {
            // Locking on this vector means any outside code that locks it too contends for the
            // same monitor.
            get { return this; }
        }

        public bool IsSynchronized {
            get { return false; }
        }
        
        public bool IsFixedSize {
            // Reports false even though every method that changes the size throws.
            get { return false; }
        }

        public bool IsReadOnly {
            get { return true; }
        }
        
        /// <summary> Returns an enumerator that can iterate through a collection.</summary>
        /// <returns>An <see cref="IEnumerator "/> that can be used to iterate through the vector.</returns>
        IEnumerator IEnumerable.GetEnumerator() {
            return new Enumerator(this);
        }

        int IList.Add(object value) {
            throw new InvalidOperationException("The vector is read-only");
        }
        void IList.Insert(int index, object value) {
            throw new InvalidOperationException("The vector is read-only");
        }        
        void IList.Remove(object value) {
            throw new InvalidOperationException("The vector is read-only");
        }
        int IList.IndexOf(object value) {
            // The unboxing cast throws InvalidCastException for anything but a boxed double,
            // including a boxed int or float.
            return IndexOf((double) value);
        }
        bool IList.Contains(object value) {
            return Contains((double) value);
        }
        object IList.this[int index] {
            get { return this[index]; }
            set { throw new InvalidOperationException("The vector is read-only"); }
        }
        void ICollection.CopyTo(Array dest, int index) {
            Array.Copy(m_elements, 0, dest, index, m_nElements);
        }

        private sealed class Enumerator : IEnumerator {
            private ReadOnlyDoubleVector owner;
            /// <summary>
            /// Starts before the first element, so Current is only valid after MoveNext has
            /// returned true.
            /// </summary>
            private int index = -1;
            internal Enumerator(ReadOnlyDoubleVector owner) {
                this.owner = owner;
            }
            public void Reset() { index = -1; }
            public bool MoveNext() { 
                index++;
                // Reads the count on every call; nothing detects changes to the shared array
                // during enumeration.
                return index < owner.m_nElements;
            }
            public object Current {
                get { return owner.m_elements[index]; }
            }
        }
    }
}
