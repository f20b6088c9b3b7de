/*
 * Immutable value pairing a runtime type id and a call stack id with a count, compared by value
 * across all three fields.
 */
using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler
{


    internal struct TypeStats : IEquatable<TypeStats>
    {
        internal RuntimeTypeId TypeId { get; }

        internal CallStackId CallStackId { get; }

        internal uint Count { get; }
        
		internal TypeStats( GaltaVan.Metadata.Managed.RuntimeTypeId tid, CallStackId csid, uint count)
        {
            this.TypeId = tid;
            this.Count = count;
            this.CallStackId = csid;
        }

		public override int GetHashCode()
		{
			// Summing the same three fields that Equals compares keeps equal values on equal
			// hashes; casting a Count above int.MaxValue gives a negative int.
			return this.TypeId.GetHashCode() + this.CallStackId.GetHashCode() + (int) this.Count;
		}

		public override bool Equals(object other)
		{
			// Null or any object that is not a TypeStats is unequal.
			if (other is TypeStats)
				return Equals((TypeStats)other);
			return false;
		}

		public bool Equals(TypeStats other)
		{
			return other.TypeId == this.TypeId && other.CallStackId == this.CallStackId && other.Count == this.Count;
		}
    }
}
