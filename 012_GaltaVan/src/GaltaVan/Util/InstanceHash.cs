using System;
using System.Collections;
using System.Threading;

namespace GaltaVan.Util {
	
	////
	//// InstanceHash
	////

	/// <summary>
	/// InstanceHash is used to create instances of indivdual instances specific to
	/// each thread. The object created will be of the class specified when instantiating
	/// the InstanceHash, so it is recommended that the class specified is an abstract
	/// class with subclasses that actually implements the desired functionality. This
	/// way each thread will get instances of different subclasses
	/// </summary>
    public class InstanceHash {
		/// <summary>
		/// Used only when no creator was given; the type then needs a public parameterless
		/// constructor.
		/// </summary>
		private Type objectClass;
		private bool useCreator;
		private IObjectCreator objectCreator;
		/// <summary>
		/// Keyed by Thread objects, which are never removed, so instances stay alive after their
		/// threads end. Hashtable writes are locked on the table itself.
		/// </summary>
		private Hashtable instanceHashtable = new Hashtable();

		public InstanceHash(Type objectClass) {
			this.objectClass = objectClass;
		}

        public InstanceHash(Object _object) : this(_object.GetType()) {
		}

		public InstanceHash(IObjectCreator objectCreator) {
			this.objectCreator = objectCreator;
			useCreator = true;
		}

        private Object createObject() {
			if(useCreator) {
				return objectCreator.newInstance();
			} else {                
                // GetConstructor returns null when no public parameterless constructor exists, so
                // Invoke then throws NullReferenceException.
                return objectClass.GetConstructor(Type.EmptyTypes).Invoke(null);
			}
		}

        public Object getObject() {
			Thread ct = Thread.CurrentThread;

			Object ret = instanceHashtable[ct];
			// A creator that returns null is called again on every getObject.
			if(ret==null) {
				ret = createObject();
				lock(instanceHashtable) {
					instanceHashtable[ct] = ret;
				}
			}
			return ret;
		}
	}
}
