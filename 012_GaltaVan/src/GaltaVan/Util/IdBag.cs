using System;
using GaltaVan.Util;

namespace GaltaVan.Util {
	/// <summary>
	/// A bag of id's.
	/// Used in getId / returnId to get / return unique id's to be used for identification.
	/// </summary>
	public class IdBag {
    protected int firstId;
    protected int nIds;
    protected int invalidId;          // Value to use if no id's are available
    private int nFreeIds = 0;
    private int nUsedIds = 0;
    // freeIds for id's withoud use
	  private int[] freeIds = new int[0];

    /// <summary>
    /// Define a new bag of id's in a sequential range of id numbers.
    /// </summary>
		public IdBag(int firstId, int nIds) {
      this.firstId = firstId;
      this.nIds = nIds;
      // Use invalid id value not used by method
      if (firstId > 0)
        invalidId = 0;
      else
        invalidId = firstId-1;
    }

		/// <summary>
		/// Define a new bag of id's.
		/// </summary>
		public IdBag(int firstId) : this(firstId, 0) {}

    /// <summary>
    /// To return an id for later use.
    /// </summary>
    public void returnId(int id) {
      // Check range
      if (id < firstId || (long)id > (long)firstId+nIds)
        throw new ArgumentException("Trying to return an illegal id");
      // Ok, put it in bag
      if (nFreeIds >= freeIds.Length)
        freeIds = MemUtilities.realloc(freeIds);
      freeIds[nFreeIds++] = id;
      // When every issued id has been returned, the bag resets and issues ids sequentially from
      // firstId again.
      if (nFreeIds == nUsedIds) {
        nFreeIds = 0;
        nUsedIds = 0;
      }

    }

    /// <summary>
    /// To return an id for later use.
    /// This method is exclusive by synchronization
    /// </summary>
    public void returnIdSynchronized (int id) {
      lock (this) {
        returnId(id);
      }      
    }

    /// <summary>
    /// To get a new unique id.
    /// </summary>
    /// <returns>The id, or invalidId if no id is available</returns>
    public int getId() {
      // Returned ids are reused last-in, first-out before any new sequential id is issued.
      if (nFreeIds > 0)
        return freeIds[--nFreeIds];
      if (nUsedIds >= nIds)
        return invalidId;
      int id = firstId+nUsedIds;
      nUsedIds++;
      return id;
    }

    /// <summary>
    /// To get a new unique id.
    /// This method is exclusive by synchronization
    /// </summary>
    /// <returns>The id, or invalidId if no id is available</returns>
    public int getIdSynchronized() {
      int result;
      lock (this) {
        result = getId();
      }
      return result;
    }
  }
}
