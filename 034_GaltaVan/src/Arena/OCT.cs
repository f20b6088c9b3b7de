/*
 * A value-type key pairing an object address index with a call stack id, hashed and compared on
 * both fields so it can key hash-based lookups.
 */
using System;

using GaltaVan.Profiler;

namespace Arena
{
    #region Key structs

    internal struct OCT: IEquatable<OCT>, ICallStackKey
    {
        private uint objAddrIdx;
        private CallStackId cid;

        internal OCT(uint oa, CallStackId tg)
        {
            this.objAddrIdx = oa;
            this.cid = tg;
        }

        internal uint ObjectAddressIndex { get { return this.objAddrIdx;}}

        internal CallStackId CallStackId { get { return this.cid;} }

        /// <summary>
        /// Explicit implementation so code that holds only the ICallStackKey interface can read the
        /// call stack id.
        /// </summary>
        CallStackId ICallStackKey.CallStackId { get { return this.cid;} }

        public override int GetHashCode()
        {
            // Adds the index to the call stack id's hash; index 5 with hash 3 gives 8.
            return (int)(objAddrIdx + cid.GetHashCode());
        }

        public override bool Equals(object other)
        {
            // Null and boxed values of other types fail the type test and compare unequal.
            return other is OCT && 
                Equals((OCT) other);
        }

        public bool Equals(OCT other)
        {
            return other.objAddrIdx == this.objAddrIdx && 
                other.cid == this.cid;
        }
    }
    #endregion
}
