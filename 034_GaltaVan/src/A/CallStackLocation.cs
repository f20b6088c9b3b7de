/*
 * Pairs a uint key with a CallStackId so the pair can act as a hash key, with equality and hashing
 * both built from the two fields; no member changes them after construction.
 */
using System;
using System.Diagnostics;
using GaltaVan.Profiler;

namespace A
{
    /// <summary>
    /// Defines a specific location by a key and call stack id pair.
    /// </summary>
    internal struct CallStackLocation : IEquatable<CallStackLocation>, ICallStackKey
    {
        private uint key;
        private CallStackId callStackId;

        internal CallStackLocation(uint key, CallStackId callStackId)
        {
            this.key = key;
            this.callStackId = callStackId;
        }

        internal uint Key
        {
            [DebuggerStepThrough]
            get { return key; }
		}

		internal CallStackId CallStackId
        {
            [DebuggerStepThrough]
            get { return callStackId; }
        }
        /// <summary>
        /// Explicit implementation, so ICallStackKey consumers read the same id without boxing
        /// through a public property.
        /// </summary>
        CallStackId ICallStackKey.CallStackId => callStackId;

		public override int GetHashCode()
        {
            // Adds the key to the id's hash; key 5 with id hash 7 yields 12.
            return (int)((ulong)(key) + (uint)(callStackId.GetHashCode()));
        }

        public override bool Equals(object other)
        {
            return other is CallStackLocation && Equals((CallStackLocation)other);
        }

        public bool Equals(CallStackLocation other)
        {
            // Both fields must match, so equal pairs always share a hash.
            return (other.key == key) && other.callStackId == callStackId;
        }
    }
}
