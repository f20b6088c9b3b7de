/*
 * Pairs an object id with a call-stack id in one value-type key whose equality and hash use both
 * parts, which suits hash-based lookup; code that sees it only as JVK gets the call-stack id.
 */
using System;
using MEM = System.Linq.Enumerable;
using LINQ = System.Linq.Enumerable;
namespace A
{
	internal struct ObjectCallStackKey : System.IEquatable<ObjectCallStackKey>, JVK
	{
		private uint objectId;
		private GaltaVan.Profiler.CallStackId callStackId;
		internal ObjectCallStackKey(uint objId, GaltaVan.Profiler.CallStackId stackId)
		{
			this.objectId = objId;
			this.callStackId = stackId;
		}
		internal uint ObjectId
		{
			get
			{
				return this.objectId;
			}
		}
		internal GaltaVan.Profiler.CallStackId CallStackId
		{
			get
			{
				return this.callStackId;
			}
		}
		#region JVK implementation
		GaltaVan.Profiler.CallStackId JVK.C
		{
			get
			{
				return this.callStackId;
			}
		}
		#endregion
		#region Equality and hashing
		public override int GetHashCode()
		{
			// The sum is done in long and cast back, keeping the low 32 bits: objectId 4294967295
			// plus hash 1 gives 4294967296, which becomes 0.
			return (int)((long)this.objectId + (long)this.callStackId.GetHashCode());
		}
		public override bool Equals(object other)
		{
			// A null or any other type yields null here, so the result is false.
			var otherKey = other as ObjectCallStackKey?;
			if (otherKey != null)
				return this.Equals(otherKey.Value);
			return false;
		}
		public bool Equals(ObjectCallStackKey other)
		{
			return this.objectId == other.objectId && this.callStackId == other.callStackId;
		}
		#endregion 
	}
}
