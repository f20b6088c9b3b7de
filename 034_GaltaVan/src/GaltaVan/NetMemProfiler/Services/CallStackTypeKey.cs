/*
 * A value key that pairs a numeric type id with a call stack id and compares by both, so equal
 * pairs match in hashed collections.
 */
using System;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Services
{
    internal struct CallStackTypeKey : IEquatable<CallStackTypeKey>, ICallStackTypeKey
    {
        private uint typeId;
        private CallStackId callStackId;

        internal CallStackTypeKey(uint typeId, CallStackId callStackId)
        {
            this.typeId = typeId;
            this.callStackId = callStackId;
        }

        internal uint TypeId
        {
            get { return typeId; }
        }

        internal CallStackId CallStackId
        {
            get { return callStackId; }
        }

        /// <summary>
        /// Callers holding only the ICallStackTypeKey interface read the same call stack field
        /// here.
        /// </summary>
        CallStackId ICallStackTypeKey.CallStackId
        {
            get { return callStackId; }
        }

        public override int GetHashCode()
        {
            // Sums both parts. For example, type 3 with stack hash 10 and type 4 with stack hash 9
            // both give 13, and Equals still tells them apart.
            return (int)typeId + callStackId.GetHashCode();
        }

        public override bool Equals(object other)
        {
            // Null or any other type yields false.
            return other is CallStackTypeKey && Equals((CallStackTypeKey)other);
        }

        public bool Equals(CallStackTypeKey other)
        {
            return other.typeId == typeId && other.callStackId == callStackId;
        }
    }
}
