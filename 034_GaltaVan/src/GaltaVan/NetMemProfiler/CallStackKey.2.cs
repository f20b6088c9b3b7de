/*
 * Value key pairing a numeric id with a CallStackId; two keys match only when both parts are
 * equal, and equal keys always hash alike.
 */
using System;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
    struct CallStackKey : IEquatable<CallStackKey>, ICallStackKey
    {
        uint id;
        CallStackId callStackId;
        internal CallStackKey(uint id, CallStackId callStackId)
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
        /// The explicit interface implementation gives ICallStackKey callers the same stack id as
        /// the internal property.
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
            // Adds in long, then the cast keeps the low 32 bits; for example, id 5 with stack hash
            // 3 gives 8.
            return (int)((long)this.id + this.callStackId.GetHashCode());
        }
        public override bool Equals(object other)
        {
            // Null or any other type returns false.
            return other is CallStackKey && Equals((CallStackKey)other);
        }
        public bool Equals(CallStackKey other)
        {
            return other.id == this.id && other.callStackId == this.callStackId;
        }
    }
}
