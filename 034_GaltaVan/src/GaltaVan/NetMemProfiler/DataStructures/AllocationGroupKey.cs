/*
 * Value key pairing a type id with a call-stack id, so allocations can be grouped by both in
 * hashed collections; both fields are set only by the constructor, and equality requires both to
 * match.
 */
using A;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.DataStructures
{
	internal struct AllocationGroupKey : System.IEquatable<AllocationGroupKey>, EQA
	{
		private uint typeId;

		private CallStackId callStackId;

		internal AllocationGroupKey(uint typeId, CallStackId callStackId)
		{
			this.typeId = typeId;
			this.callStackId = callStackId;
		}

		internal uint TypeId
		{
			get
			{
				return this.typeId;
			}
		}

		internal CallStackId CallStackId
		{
			get
			{
				return this.callStackId;
			}
		}

		CallStackId EQA.Q
		{
			get
			{
				return this.callStackId;
			}
		}

		public override int GetHashCode()
		{
			// The sum keeps only its low 32 bits, so it wraps: typeId 5 with a stack hash of -1
			// gives 4.
			return (int)((ulong)this.typeId + (ulong)this.callStackId.GetHashCode());
		}

		public override bool Equals(object other)
		{
			// A boxed key of another type, or null, is unequal.
			return other is AllocationGroupKey && this.Equals((AllocationGroupKey)other);
		}

		public bool Equals(AllocationGroupKey other)
		{
			return other.typeId == this.typeId && other.callStackId == this.callStackId;
		}
	}
}
