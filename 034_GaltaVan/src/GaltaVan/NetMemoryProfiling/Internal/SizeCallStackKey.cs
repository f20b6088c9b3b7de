/*
 * Pairs an allocation size with a call stack id as a value-equality key, so equal pairs match in
 * hashed collections. The id is also exposed through ICallStackKey. Both fields are set only in
 * the constructor.
 */
namespace GaltaVan.NetMemoryProfiling.Internal
{
    using Profiler;

    /// <summary>
    /// Key constructed from a size and a CallStackId.
    /// </summary>
    internal struct SizeCallStackKey : System.IEquatable<SizeCallStackKey>, ICallStackKey
    {
        private uint size;
        private CallStackId callStackId;
        internal SizeCallStackKey(uint size, CallStackId callStackId)
        {
            this.size = size;
            this.callStackId = callStackId;
        }

        internal uint Size
        {
            get { return size; }
        }

        internal CallStackId CallStackId
        {
            get { return callStackId; }
        }

        /// <summary>
        /// Explicit interface member returning the same id, for callers that use the key through
        /// ICallStackKey.
        /// </summary>
        CallStackId ICallStackKey.CallStackId
        {
            get { return callStackId; }
        }

        public override int GetHashCode()
        {
            // Adds size to the id's hash; unchecked lets the uint sum wrap and the cast go
            // negative instead of throwing in a checked build.
            return unchecked((int)(size + this.callStackId.GetHashCode()));
        }

        public override bool Equals(object other)
        {
            // Null or any non-SizeCallStackKey object yields false.
            return other is SizeCallStackKey otherKey && Equals(otherKey);
        }

        public bool Equals(SizeCallStackKey other)
        {
            return other.size == this.size && other.callStackId == this.callStackId;
        }
    }
}
