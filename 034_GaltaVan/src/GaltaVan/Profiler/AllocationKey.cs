/*
 * Pairs an allocation size with a call stack id as a value-compared key, so allocations can be
 * grouped in hash-based collections.
 */
using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Key for storing allocation data.
    /// </summary>
    internal struct AllocationKey : IEquatable<AllocationKey>, IAllocationKey
    {
        uint sizeValue;
        CallStackId stackId;

        internal AllocationKey(uint size, CallStackId stackId)
        {
            this.sizeValue = size;
            this.stackId = stackId;
        }

        internal uint Size => this.sizeValue;
        internal CallStackId StackId => stackId;

        CallStackId IAllocationKey.StackId => stackId;

        public override int GetHashCode()
        {
            // Adds the size to the stack hash as a long and keeps the low 32 bits, e.g. size 16
            // with stack hash 4 gives 20.
            return (int)(sizeValue + (long)stackId.GetHashCode());
        }

        public override bool Equals(object other)
        {
            return other is AllocationKey && Equals((AllocationKey)other);
        }

        public bool Equals(AllocationKey other)
        {
            // Keys are equal only when both size and stack match, which agrees with the hash
            // above.
            return other.sizeValue == this.sizeValue
                && other.stackId == this.stackId;
        }
    }
}
