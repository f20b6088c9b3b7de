using System;
using GaltaVan.Collections;
using System.Collections;

namespace GaltaVan.Util {

	////
    //// HandledSet
    ////

    /// <summary> Represents a set of unique integer handles that maps to distinct
    /// values.
    /// 
    /// </summary>
    public class HandledSet {
        private IdBag idBag;
        private ArrayList values = new ArrayList();

        /// <summary>Creates a new instance of HandledSet</summary>
        public HandledSet() {
			// Handles start at 1, so 0 is never a valid handle, and handle h is stored at index
			// h-1.
			idBag = new IdBag(1, System.Int32.MaxValue);
		}
        
        public Object findValue(int handle) {
			// Stale or out-of-range handles give null or throw ArgumentOutOfRangeException.
			return values[handle-1];
		}

		public int addValue(Object value) {
			int newVal = idBag.getId();
			int newIdx = newVal-1;
			// This relies on the new id being at most values.Count+1, so indices stay dense.
			if( newIdx>=values.Count ) 
				values.Add(value);
			else
				values[newIdx] = value;

			return newVal;			
		}		

        public void removeValue(int handle) {
			// Handles below 1 are ignored, but a handle that was already removed is still given
			// back to the bag.
			if( handle<1 ) 
				return;

			idBag.returnId(handle);
			values[handle-1] = null;
		}

		public int[] getAllHandles() {
			IntVector retVec = new IntVector();

			for( int i=0; i<values.Count; i++ )
				if( values[i]!=null ) 
					retVec.Add( i+1 );

			return retVec.ToArray();
		}
	}
}
