/*
 * Value-type key that pairs a uint id with a CallStackId, hashing and comparing both parts so it
 * can key hash-based lookups, and exposes the call stack id through ICallStackKey.
 */
using System;
using GaltaVan.Profiler;

namespace A
{
    internal struct IdCallStackKey : IEquatable<IdCallStackKey>, ICallStackKey
    {
        private uint id;
        private CallStackId callStackId;

        internal IdCallStackKey(uint id, CallStackId callStackId)
        {
            this.id = id;
            this.callStackId = callStackId;
        }

        internal uint Id
        {
            get
            {
                return this.id;
            }
        }

        internal CallStackId CallStackId { get { return this.callStackId; } }
        CallStackId ICallStackKey.CallStackId { get { return this.callStackId; } }

        public override int GetHashCode()
        {
            // The sum is done in long and cast back, keeping the low 32 bits: uint.MaxValue plus a
            // hash of 1 gives 4294967296, which becomes 0.
            return (int)(((long)this.id) + (callStackId.GetHashCode()));
        }

        public override bool Equals(object other)
        {
            // Null or a value of any other type yields false.
            return other is IdCallStackKey && Equals((IdCallStackKey)other);
        }

        public bool Equals(IdCallStackKey other)
        {
            return other.id == this.id && other.callStackId == this.callStackId;
        }
    }
}
