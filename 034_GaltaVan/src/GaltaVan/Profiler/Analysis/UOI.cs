/*
 * Pairs an object sequence id with a call stack id as an immutable value key that compares and
 * hashes by both fields.
 */
using System;

namespace GaltaVan.Profiler.Analysis
{
    struct UOI : IEquatable<UOI>, IHasCallStackId
    {
        readonly uint objectSeqId;
        readonly CallStackId callStackId;

        internal UOI(uint objectSeqId, CallStackId callStackId)
        {
            this.objectSeqId = objectSeqId;
            this.callStackId = callStackId;
        }

        internal uint ObjectSeqId => objectSeqId;

        internal CallStackId CallStackId => callStackId;

        CallStackId IHasCallStackId.CallStackId => callStackId;

        public override int GetHashCode()
        {
            // The uint plus int sum is computed as long and then narrowed to int, so sequence 5
            // with a stack hash of -2 gives 3.
            return (int)(objectSeqId + callStackId.GetHashCode());
        }

        public override bool Equals(object other)
        {
            return other is UOI && Equals((UOI)other);
        }

        public bool Equals(UOI other)
        {
            return other.objectSeqId == this.objectSeqId && other.callStackId == this.callStackId;
        }
    }
}
