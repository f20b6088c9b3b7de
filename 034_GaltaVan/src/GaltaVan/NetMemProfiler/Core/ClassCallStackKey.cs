/*
 * Combines a class id and a call stack id into one value key with its own equality and hashing, so
 * two keys are equal only when both parts match.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core
{    
    /// <remarks>
    /// Struct to avoid extra allocations.
    /// </remarks>
    internal struct ClassCallStackKey : IEquatable<ClassCallStackKey>, ICallStackKey
    {
        private uint classId;
        private GaltaVan.Profiler.CallStackId callStackId;
        
        internal ClassCallStackKey(uint classId, GaltaVan.Profiler.CallStackId callStackId)
        {
            this.classId = classId;
            this.callStackId = callStackId;
        }
        
        internal uint ClassId
        {
            get { return this.classId; }
        }

        internal GaltaVan.Profiler.CallStackId CallStackId
        {
            get { return this.callStackId; }
        }

        /// <summary>
        /// Gives code that holds only the interface the same call stack id.
        /// </summary>
        GaltaVan.Profiler.CallStackId ICallStackKey.CallStackId
        {
            get { return this.callStackId; }
        }


        public override int GetHashCode()
        {
            // The class id is widened through ulong so it stays non-negative, added to the call
            // stack hash in 64 bits, then truncated; class id 5 with stack hash 10 gives 15.
            return unchecked((int)((long)(ulong)this.classId + this.callStackId.GetHashCode()));
        }

        public override bool Equals(object other)
        {
            // Null or any other type yields false before the unboxing cast runs.
            return other is ClassCallStackKey && Equals((ClassCallStackKey)other);
        }

        public bool Equals(ClassCallStackKey other)
        {
            return other.classId == this.classId
                && other.callStackId == this.callStackId;
        }
    }
}
