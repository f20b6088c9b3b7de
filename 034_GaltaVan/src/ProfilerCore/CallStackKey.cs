/*
 * Combines a uint id with a CallStackId into a value key whose equality and hash both use the two
 * fields, so it can be used as a dictionary key.
 */
using GaltaVan.Profiler;

namespace ProfilerCore
{
    internal struct CallStackKey : System.IEquatable<CallStackKey>, ICallStackKey
    {
        private uint id;
        private CallStackId callStackId;
        internal CallStackKey(uint id, CallStackId callStackId)
        {
            this.id = id;
            this.callStackId = callStackId;
        }
        internal uint Id => id;
        internal CallStackId StackId => callStackId;
        /// <summary>
        /// Callers seeing only ICallStackKey get the stack id, not the numeric id.
        /// </summary>
        CallStackId ICallStackKey.StackId => callStackId;
        public override int GetHashCode() => ((int)id) + callStackId.GetHashCode();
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
