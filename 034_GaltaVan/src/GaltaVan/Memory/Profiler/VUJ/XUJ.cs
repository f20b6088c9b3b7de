/*
 * Value key pairing a size with a call stack id; equality compares both fields, so equal pairs
 * also hash alike.
 */
using GaltaVan.Profiler;
using System;

namespace GaltaVan.Memory.Profiler.VUJ
{
    internal struct XUJ : IEquatable<XUJ>, NUJ
    {
        private uint size;
        private CallStackId callStackId;

        internal XUJ(uint size, CallStackId callStackId)
        {
            this.size = size;
            this.callStackId = callStackId;
        }

        internal uint Size => this.size;

        internal CallStackId CallStackId => this.callStackId;

        /// <summary>
        /// Explicit interface member, reachable only through an NUJ reference, not on the struct
        /// itself.
        /// </summary>
        CallStackId NUJ.S => callStackId;

        public override int GetHashCode()
        {
            // Sums the two parts, so size 8 with stack hash 2 and size 2 with hash 8 share a hash
            // code; Equals still tells them apart.
            return (int)(size + callStackId.GetHashCode());
        }

        public override bool Equals(object other)
        {
            return other is XUJ && Equals((XUJ)other);
        }

        public bool Equals(XUJ other)
        {
            return other.size == this.size
                && other.callStackId == this.callStackId;
        }
    }
}
