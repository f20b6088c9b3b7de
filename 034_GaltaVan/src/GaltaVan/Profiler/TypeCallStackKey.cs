/*
 * Pairs a type index with a call stack id so the pair can serve as a key in a dictionary or set,
 * using value equality and a combined hash. It also exposes its call stack id through
 * ICallStackItem, so it can be handled like other call-stack items.
 */
using System;

namespace GaltaVan.Profiler
{
    internal struct TypeCallStackKey : IEquatable<TypeCallStackKey>, ICallStackItem
    {
        uint typeIndex;
        CallStackId callStackId;

        internal TypeCallStackKey(uint typeIndex, CallStackId callStackId)
        {
            this.typeIndex = typeIndex;
            this.callStackId = callStackId;
        }

        internal uint TypeIndex
        {
            get
            {
                return this.typeIndex;
            }
        }

        internal CallStackId CallStackId
        {
            get
            {
                return this.callStackId;
            }
        }

        CallStackId ICallStackItem.CallStackId
        {
            get
            {
                return this.callStackId;
            }
        }

        public override int GetHashCode()
        {
            // The uint plus int sum widens to long, and the cast keeps its low 32 bits. For
            // example, type index 3 with a stack hash of 5 gives 8.
            return (int)(this.typeIndex + this.callStackId.GetHashCode());
        }

        public override bool Equals(object other)
        {
            return other is TypeCallStackKey && this.Equals((TypeCallStackKey)other);
        }

        public bool Equals(TypeCallStackKey other)
        {
            // Two keys are equal only when both the type index and the call stack id match; the id
            // comparison uses CallStackId's == operator.
            return other.typeIndex == this.typeIndex && other.callStackId == this.callStackId;
        }
    }
}
