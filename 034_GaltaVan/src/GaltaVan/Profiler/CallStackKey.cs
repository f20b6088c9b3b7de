/*
 * Identifies a call-stack node by its parent's index plus a function id, with value equality so
 * the pair can serve as a hash key.
 */
using System;

namespace GaltaVan.Profiler
{
    internal struct CallStackKey : IEquatable<CallStackKey>, ICallStackKey
    {
        private readonly uint parentIndex;
        private readonly CallStackId functionId;

        internal CallStackKey(uint parentIndex, CallStackId functionId)
        {
            this.parentIndex = parentIndex;
            this.functionId = functionId;
        }

        internal uint ParentIndex
        {
            get { return this.parentIndex; }
        }

        internal CallStackId FunctionId
        {
            get { return this.functionId; }
        }

        CallStackId ICallStackKey.CallStackId
        {
            get { return this.functionId; }
        }

        public override int GetHashCode()
        {
            // The uint-plus-int sum is widened to long, then truncated to int without overflow
            // checks; for example, parent 1 with function hash -1 gives 0.
            return unchecked((int)(this.parentIndex + this.functionId.GetHashCode()));
        }

        public override bool Equals(object other)
        {
            // Returns false for null or for any object that is not a CallStackKey.
            return other is CallStackKey && this.Equals((CallStackKey)other);
        }

        public bool Equals(CallStackKey other)
        {
            return other.parentIndex == this.parentIndex && other.functionId == this.functionId;
        }
    }
}
