/*
 * Immutable value key that pairs a uint site type id with a CallStackId, equal only when both
 * parts match and hashed from their sum.
 */
using System;

namespace GaltaVan.Profiler
{
    struct UInt32CallStackIdKey : IEquatable<UInt32CallStackIdKey>, IStackFrameKey
    {
        uint instanceSiteTypeId;
        CallStackId callStackId;

        internal UInt32CallStackIdKey(uint siteTypeId, CallStackId callStackId)
        {
            this.instanceSiteTypeId = siteTypeId;
            this.callStackId = callStackId;
        }

        internal uint SiteTypeId
        {
            get { return instanceSiteTypeId; }
        }

        internal CallStackId CallStackId
        {
            get { return callStackId; }
        }

        /// <summary>
        /// Explicit implementation, so code that sees only IStackFrameKey reads the same stored
        /// call stack id.
        /// </summary>
        CallStackId IStackFrameKey.CallStackId
        {
            get { return callStackId; }
        }

        public override int GetHashCode()
        {
            // Adds both parts, so 3 plus a stack hash of 5 and 4 plus 4 share a hash; Equals still
            // tells them apart.
            return (int)(instanceSiteTypeId + callStackId.GetHashCode());
        }

        public override bool Equals(object other)
        {
            // A null or any other type fails the is test and yields false.
            return other is UInt32CallStackIdKey && Equals((UInt32CallStackIdKey)other);
        }

        public bool Equals(UInt32CallStackIdKey other)
        {
            return other.instanceSiteTypeId == this.instanceSiteTypeId && other.callStackId == this.callStackId;
        }
    }
}
