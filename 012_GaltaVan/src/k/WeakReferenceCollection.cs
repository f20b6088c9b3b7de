using System;
using System.Collections;

namespace k{

	/// <summary> 
	/// A collection of weak references to objects
	/// </summary>
	public class WeakReferenceCollection: IEnumerable{
		/// <summary>
		/// Entries do not keep their targets alive. Dead entries are removed whenever the
		/// collection is touched.
		/// </summary>
		public WeakReferenceCollection(){}

		private ArrayList references = new ArrayList();

		#region Properties

		public object SyncRoot{
			get{ return (this); }
		}

		#endregion
		#region Functions

		/// <summary> 
		/// Add an object to this collection
		/// </summary>
		/// <param name="value">
		/// Object to add
		/// </param>
		public void Add(object value){
			Flush();
			references.Add(new WeakReference(value));
		}

		/// <summary> 
		/// Remove an object from this collection.
		/// </summary>
		/// <param name="item">
		/// Object to remove
		/// </param>
		/// <remarks> 
		/// Object is identified by it's reference, implicitly cast to Object
		/// </remarks>
		public void Remove(object item){
			Flush();
			int index = references.Count;

			// The loop runs backwards so that RemoveAt does not shift entries that have not been
			// visited yet. Every matching entry is removed, including duplicates.
			while((--index)>=0){
				if(((WeakReference)references[index]).Target==item){
					references.RemoveAt(index);
				}
			}
		}

	
		/// <summary> 
		/// Scan the array, removing any expired (dead) entries from it.
		/// </summary>
		public void Flush(){
			int index = references.Count;
			while((--index)>=0){
				if(!(((WeakReference)references[index]).IsAlive)){
					references.RemoveAt(index);
				}
			}
		}

		#endregion
		#region IEnumerable

		/// <summary> 
		/// Enumerator for the collection
		/// </summary>
		/// <returns>
		/// Enumerator that accesses the collection
		/// </returns>
		public IEnumerator GetEnumerator(){
			Flush();
			return new Enumerator(this);
		}
		private sealed class Enumerator: IEnumerator{
			private ArrayList targets = new ArrayList();
			private int index = -1;
			/// <summary>
			/// Takes a snapshot of the live targets as strong references. This means items cannot
			/// be collected partway through the enumeration, and later changes do not affect it.
			/// </summary>
			internal Enumerator(WeakReferenceCollection collection){
				object target;
				foreach(WeakReference reference in collection.references){
					target = reference.Target;
					if(target!=null){
						// Add if not collected
						targets.Add(target);
					}
				}
			}

			#region IEnumerator
			public object Current{
				get{ return targets[index]; }
			}
			public bool MoveNext(){
				// The index stops at Count, so calling MoveNext again after the end keeps
				// returning false.
				if(index<targets.Count) index++;
				return index<targets.Count;
			}
			public void Reset(){ index = -1; }

			#endregion
		}

		#endregion
	}
}
