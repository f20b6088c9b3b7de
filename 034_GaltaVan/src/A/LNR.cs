/*
 * A value key pairing a method id with a call stack id, so both fields together identify an entry
 * in hashed collections, with the stack also reachable through ICallStackKey.
 */
using GaltaVan.Profiler;

namespace A
{
    internal struct LNR : System.IEquatable<LNR>, ICallStackKey
        {
        private uint methodId;
        private CallStackId callStackId;

        internal LNR(uint methodId, CallStackId callStackId)
        {
            this.methodId = methodId;
            this.callStackId = callStackId;
        }

        internal uint K => this.methodId;

        internal CallStackId O => this.callStackId;

        CallStackId ICallStackKey.CallStackId => this.callStackId;

        public override int GetHashCode()
        {
            // The unchecked sum wraps on overflow rather than throwing.
            return unchecked((int)(this.methodId + this.callStackId.GetHashCode()));
        }

        public override bool Equals(object other)
        {
            return other is LNR && this.Equals((LNR)other);
        }

        public bool Equals(LNR other)
        {
            // Two keys match only when both fields agree.
            return other.methodId == this.methodId && other.callStackId == this.callStackId;
        }
    }
}
