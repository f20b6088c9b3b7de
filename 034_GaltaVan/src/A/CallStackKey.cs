/*
 * An immutable value key that pairs a numeric id with a CallStackId, so two keys are equal only
 * when both parts match. The hash is consistent with that equality.
 */
using System;
using GaltaVan.Profiler;

namespace A
{
    internal struct CallStackKey : IEquatable<CallStackKey>, ICallStackKey
    {
        private uint id;
        private CallStackId callStackId;
        internal CallStackKey(uint id,CallStackId callStackId)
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
        internal CallStackId CallStackId
        {
            get
            {
                return this.callStackId;
            }
        }
        /// <summary>
        /// The explicit interface member returns the same field as the internal property.
        /// </summary>
        CallStackId ICallStackKey.CallStackId 
        {
            get
            {
                return this.callStackId;
            }
        }
        public override int GetHashCode()
        {
            // The id goes through ulong so widening never sign-extends. The sum is truncated to 32
            // bits in the default unchecked context: for example, id 0xFFFFFFFF plus hash 1 gives
            // 4294967296, which becomes 0.
            return (int)((long)(ulong)this.id + this.callStackId.GetHashCode());
        }
        public override bool Equals(object other)
        {
            // Null, or any boxed value that is not a CallStackKey, yields false.
            return other is CallStackKey && Equals((CallStackKey)other);
        }
        public bool Equals(CallStackKey other)
        {
            return other.id == this.id && other.callStackId == this.callStackId;
        }
    }
}
