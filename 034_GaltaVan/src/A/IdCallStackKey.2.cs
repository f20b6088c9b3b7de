/*
 * Pairs a uint id with a CallStackId as an immutable value key whose equality and hash cover both
 * fields, and exposes the call stack through DYL.Q.
 */
using System;
using GaltaVan.Profiler;

namespace A
{
    internal struct IdCallStackKey : IEquatable<IdCallStackKey>, DYL
    {
        private uint id;
        private CallStackId callStackId;

        internal IdCallStackKey(uint id, CallStackId callStackId)
        {
            this.id = id;
            this.callStackId = callStackId;
        }

        internal uint Id
        {
            get
            {
                return id;
            }
        }

        internal CallStackId CallStack
        {
            get
            {
                return callStackId;
            }
        }

        CallStackId DYL.Q
        {
            get
            {
                return callStackId;
            }
        }
        public override int GetHashCode()
        {
            // Adds the id to the call stack's hash in long arithmetic, then narrows to int, e.g.
            // id 5 and hash 10 give 15.
            return (int)((long)id + callStackId.GetHashCode());
        }

        public override bool Equals(object other)
        {
            // Null or any other type yields false.
            return other is IdCallStackKey && Equals((IdCallStackKey)other);
        }

        public bool Equals(IdCallStackKey other)
        {
            // Both fields must match.
            return other.id == this.id && other.callStackId == this.callStackId;
        }
    }
}
