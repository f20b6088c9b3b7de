using System;
using System.Reflection;

namespace GaltaVan.Util
{
	/// <summary>
	/// A memory pool of objects to avoid garbage collection.
	/// (dont use Class C = new Class( parameters ) in methods,
	/// get the object from a pool with getObject() instead.
	/// 
	/// Warning:
	/// Never put and get objects from different threads! if
	/// you use a memorypool for objects, these objects are always
	/// used in the same thread. You will need a memory pool per
	/// thread and switch memory pool on thread switches.
	/// </summary>
	public class ObjectPool 
	{
		private System.Type objectClass;
		private ConstructorInfo defaultConstructor;
		private IObjectCreator objectCreator;
		private bool useCreator;
		private CreateObjectHandler createObjectHandler;
		private bool useDelegate;

		private bool flushable;

		// This never decreases.
		private int nUsedObjects = 0;

		/// <summary>
		/// Only used when flushable; it holds every object handed out since the last flush, in the
		/// order given.
		/// </summary>
		private object[] createdObjects = new object[0];

		private int nFreeObjects = 0;
		private object[] freeObjects = new object[0];


		public ObjectPool(System.Type objectClass, bool flushable)
		{
			this.objectClass = objectClass;
			defaultConstructor = objectClass.GetConstructor(System.Type.EmptyTypes);

			// This constructor always stores false, so pools built from a type or an object are
			// never flushable.
			this.flushable = false;
		}

		public ObjectPool(System.Type objectClass) : this(objectClass,false)
		{
		}

		public ObjectPool(Object _object, bool flushable ) : this(_object.GetType(),false)
		{
		}

		public ObjectPool(Object _object) : this(_object.GetType(), false)
		{
		}

		public ObjectPool(IObjectCreator objectCreator, bool flushable)
		{
			this.objectCreator = objectCreator;
			this.flushable = flushable;
			useCreator = true;
		}

		public ObjectPool(IObjectCreator objectCreator) : this(objectCreator, false)
		{
		}

		/// <summary>
		/// This constructor does not store flushable, so a delegate-based pool is never flushable.
		/// </summary>
		public ObjectPool(CreateObjectHandler createObjectHandler, bool flushable)
		{
			this.createObjectHandler = createObjectHandler;
			useDelegate = true;
		}

		public ObjectPool(CreateObjectHandler createObjectHandler) : this(createObjectHandler,false)
		{
		}

		private Object createObject()
		{
			if(useCreator)
				return objectCreator.newInstance();
			else if(useDelegate)
				return createObjectHandler();

			// Falls back to the parameterless constructor, found when the pool was built from a
			// type.
			return defaultConstructor.Invoke(null);
		}


		/// <summary>
		/// get an object of type objectClass from the pool
		/// </summary>
		public Object getObject()
		{
			if(nFreeObjects > 0)
			{
				// Returned objects are reused first, last returned first out.
				return freeObjects[--nFreeObjects];
			}
			else
			{
				if(!flushable)
				{
					return createObject();
				}
				else
				{
					// When flushable, objects are made in batches and reused after flush; 0 grows
					// to 5, then 15, then 35.
					if(nUsedObjects >= createdObjects.Length)
					{
						int newLength = createdObjects.Length*2+5;
						Object[] newArray = new Object[newLength];
						System.Array.Copy(createdObjects, 0, newArray, 0, createdObjects.Length);
            
						for(int i = createdObjects.Length; i < newLength; i++)
							newArray[i] = createObject();
            
						createdObjects = newArray;
					}
          
					// After flush the same objects come back again, in the same order, with their
					// old state.
					return createdObjects[nUsedObjects++];
				}
			}
		}

		public Object getObjectSynchronized()
		{
			lock (this)
			{
                 return getObject();
			}
		}


		/// <summary>
		/// return an object to the pool to be reused
		/// </summary>
		public void returnObject(Object obj)
		{
			if(nFreeObjects >= freeObjects.Length)
			{
				// Grows the free stack from 0 to 5, then 15, 35 and so on.
				int newLength = nFreeObjects*2+5;
				Object[] newArray = new Object[newLength];
          
				System.Array.Copy(freeObjects, 0, newArray, 0, nFreeObjects);
          
				freeObjects = newArray;
			}
      
			freeObjects[nFreeObjects++] = obj;
		}

		public void returnObjectSynchronized(Object _object)
		{
			lock (this)
			{
                 returnObject(_object);
			}
		}

		/// <summary>
		/// indicate an end of use of all objects; use only flush if you
		/// used getObject() to get objects, not if you used memory.getObject()
		/// </summary>
		public void flush()
		{
			// Makes every object handed out by the flushable path available again; callers must
			// not still be using them.
			nUsedObjects = 0;
		}

	}
}
