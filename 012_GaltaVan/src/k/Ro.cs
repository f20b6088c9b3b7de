using System;
using System.Collections;

namespace k{
	/// <summary> 
	/// A growable array of boolean.
	/// </summary>
	public partial class Ro: Rb,Rw,Rm,RE,IList{

		#region Constructors
		/// <summary> 
		/// Default constructor
		/// </summary>
		public Ro():this(10){}

		/// <summary> 
		/// Constructor
		/// </summary>
		/// <param name="capacity">
		/// Initial size
		/// </param>
		public Ro(int capacity){
			// V is the number of elements in use. m.Length is only the capacity.
			m = new bool[capacity];
			V = 0;
		}

		/// <summary> 
		/// Copy from a Rb
		/// </summary>
		/// <param name="source">
		/// Rb to copy from
		/// </param>
		public Ro(Rb source){
			V = source.s;
			m = new bool[V];
			source.CopyTo(m,0);
		}

		/// <summary> 
		/// Copy from a [] (Array overload of Ro(..))
		/// </summary>
		public Ro(bool[] values){
			m = new bool[values.Length];
			V = values.Length;
			Array.Copy( values,0,m,0,V);
		}

		#endregion
		#region Funcs.Private

		private void EnsureCapacity(int size){
			// Grows the array to twice the requested size plus 5, so repeated Adds cost amortized
			// constant time. For example, adding to a full array of 10 elements grows it to 27.
			if(m.Length<size) m = Hv.Ay(m,size*2+5);
		}

		#endregion
		#region Funcs.Public

		[System.Runtime.CompilerServices.IndexerName("T")]
		public virtual bool this[int index]{
			get{
				// Only the upper bound is checked here. A negative index fails on the array access
				// instead.
				if(index>=V) throw new ArgumentException("index >= nElements");
				return m[index];
			}
			set{
				if(index>=V) throw new ArgumentException("index >= nElements");
				m[index] = value;
			}
		}

		public virtual int Add(bool value){
			EnsureCapacity(V+1);
			m[V++] = value;
			return V-1;
		}

		public virtual void Insert(int index,bool value){
			EnsureCapacity(V+1);
			int i = V;
			// Shifts elements up from the end so nothing is overwritten before it has been moved.
			while((--i)>=index){
				m[i+1] = m[i];
			}
			m[index] = value;
			V++;
		}

		public virtual void RemoveAt(int index){
			for(int i=index+1;i<V;i++){
				m[i-1] = m[i];
			}
			V--;
		}

		/// <summary>
		/// Removes count elements starting at index by moving the tail down over them. Only the end
		/// of the range is checked.
		/// </summary>
		public virtual void p(int index,int count){
			int end = index+count;

			// Error checks, 
			if(end>V) throw new IndexOutOfRangeException();
			int remaining = V-end;

			// Move block down,
			for(int i=0;i<remaining;i++)
				m[index+i] = m[end+i];
			// Reduce size
			V-= count;
		}

		/// <summary> 
		/// Removed an element from the array
		/// </summary>
		/// <param name="value">
		/// Element to remove
		/// </param>
		public void OW(bool value){
			// Only the last matching element is removed.
			int i = V;
			while((--i)>=0){
				if(m[i]==value){
					RemoveAt(i);
					return;
				}
			}
		}

		/// <summary> 
		/// Returns:
		/// true if element value is in array
		/// </summary>
		public bool Os(bool value){
			for(int i=0;i<V;i++){
				if(m[i]==value) return true;
			}
			return false;
		}

		/// Returns index of element value
		public int OL(bool value){
			for(int i=0;i<V;i++){
				if(m[i]==value) return i;
			}
			return -1;
		}

		/// <summary> 
		/// Returns 'efficient' array size (Capacity).
		/// </summary>
		public virtual int Y{
			get{return m.Length;}
			set{
				if(value<0) throw new ArgumentOutOfRangeException("Cannot have negative capacity");
				// Values past the new capacity are lost, and the count shrinks to match.
				m = Hv.Ay(m,value);
				if(V>value) V = value;
			}
		}

		public virtual void Clear(){
			V = 0;
		}

		/// <summary> 
		/// Returns:
		/// Actual number of elements
		/// </summary>
		public virtual int s{
			get{return V;}
		}

		private void CopyFrom(Rb source){
			int count = source.s;
			Y = count;
			int i = count;
			while((--i)>=0){
				m[i] = source[i];
			}
			V = count;
		}

		public virtual void oX(Rb source){
			CopyFrom(source);
		}

		private void CopyFrom(bool[] values,int start,int count){
			Y = count;
			Array.Copy(values,start,m,0,count);
			V = count;
		}

		public virtual void o(bool[] values,int start,int count){
			CopyFrom(values,start,count);
		}

		public virtual bool[] oX(){
			// Trims the storage to the current count and returns the internal array itself, not a
			// copy.
			m = Hv.Ay(m,V);
			return m;
		}

		/// <summary> 
		/// Copies elements to a array.
		/// </summary>
		/// <param name="array">
		/// Destination array
		/// </param>
		/// <param name="destIndex">
		/// Destination index
		/// </param>
		public void CopyTo(bool[] array,int destIndex){
			Array.Copy( m,0,array,destIndex,V);
		}

		/// <summary> 
		/// Returns:
		/// A pointer to the underlying []
		/// </summary>
		public virtual bool[] oo(){
			// Returns the live backing array, which can be longer than the count. Writes through
			// it change the list.
			return m;
		}

		#endregion
		#region IList

		public object l{
			get{ return(this); }
		}
		public bool O{
			get{ return false; }
		}
		public bool U{
			get{ return false; }
		}

		public bool d{
			get{ return false; }
		}

		int System.Collections.ICollection.Count{
			get{ return s; }
		}
		object System.Collections.ICollection.SyncRoot{
			get{ return l; }
		}
		bool System.Collections.ICollection.IsSynchronized{
			get{ return O; }
		}
		bool System.Collections.IList.IsFixedSize{
			get{ return U; }
		}
		bool System.Collections.IList.IsReadOnly{
			get{ return d; }
		}
	
		private sealed partial class rdJ: System.Collections.IEnumerator{
			internal rdJ(Ro list){
				C = list;
			}
			public void Reset(){ J = -1; }
			/// <summary>
			/// There is no check that the list has not changed, so changes made during enumeration
			/// are visible.
			/// </summary>
			public bool MoveNext(){
				J++;
				return J<C.V;
			}
			public object Current{get{return(C.m[J]);}}
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){
			return new rdJ(this);
		}

		int System.Collections.IList.Add(object value){
			return Add((bool)value);
		}
		void System.Collections.IList.Insert(int index,object value){
			Insert(index,(bool)value);
		}
	
		void System.Collections.IList.Remove(object value){
			OW((bool)value);
		}
	
		int System.Collections.IList.IndexOf(object value){
			return OL((bool)value);
		}

		bool System.Collections.IList.Contains(object value){
			return Os((bool)value);
		}

		object System.Collections.IList.this[int index]{
			get{
				return this[index];
			}
			set{
				this[index] = (bool)value;
			}
		}

		void System.Collections.ICollection.CopyTo(Array array,int index){
			Array.Copy(m,0,array,index,V);
		}

		#endregion
	}
}
