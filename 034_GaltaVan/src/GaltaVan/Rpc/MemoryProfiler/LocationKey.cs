/*
 * Pairs an object with a flag as a value-type key; two keys are equal only when both parts match.
 */
using System;

namespace GaltaVan.Rpc.MemoryProfiler
{
    internal struct LocationKey : IEquatable<LocationKey>
    {
        internal readonly object Item;
        internal readonly bool Flag;

        internal LocationKey(object Item, bool Flag)
        {
            this.Item = Item;
            this.Flag = Flag;
        }

        public bool Equals(LocationKey other)
        {
            // Item is typed object, so == compares references: two distinct objects with equal
            // contents give unequal keys.
            return other.Item == this.Item && other.Flag == this.Flag;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a boxed LocationKey returns false before the cast runs.
            return obj is LocationKey && Equals((LocationKey)obj);
        }

        public override int GetHashCode()
        {
            return this.Item.GetHashCode() + this.Flag.GetHashCode();
        }
    }
}
