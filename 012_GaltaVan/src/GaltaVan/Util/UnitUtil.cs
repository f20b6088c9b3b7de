/*
 * SyncCounter counts up and down under a lock, and MutableInt wraps a changeable int whose
 * equality and hash follow its current value.
 */
namespace GaltaVan.Util
{
	internal struct SyncCounter
	{
		/// <summary>
		/// This lock is static, so every SyncCounter shares it; because SyncCounter is a struct,
		/// each copy still keeps its own count.
		/// </summary>
		private static object syncRoot= new object();
		private int counter;

		public void Increase()	
		{
			lock(syncRoot)
				counter++;
		}

		public void Decrease()	
		{
			lock(syncRoot)
				counter--;
		}

		public int Value
		{
			get
			{
				int value;
				lock(syncRoot)
					value = this.counter;
				return value;
			}
		}
	}

	public class MutableInt : IHashCodedObject
	{
		private int val;

		public MutableInt(int val)
		{
			this.val = val;
		}

		public MutableInt()
		{
		}

		public int Value
		{
			get
			{
				return val;
			}
			set
			{
				val = value;
			}
		}

		public override bool Equals(object cmp)
		{
			if(cmp == null || cmp.GetType() != this.GetType())
				return false;
			MutableInt a = (MutableInt) cmp;
			
			return a.val == val;
		}

		public override int GetHashCode()
		{
			// The hash tracks Value, so changing Value while the object is a hash key loses it.
			return this.val;
		}

		#region IHashCodedObject Members

		public int GetObjectHashCode()
		{
			// Returns object's identity hash, unaffected by Value.
			return base.GetHashCode();
		}

		#endregion
	}
}
