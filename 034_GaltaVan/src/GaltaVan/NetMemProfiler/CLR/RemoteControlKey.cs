/*
 * Value key made of a cross-process ID, a timeout and a protocol number, compared with the ID's
 * letter case ignored so that it can serve as a key in hash-based collections.
 */
using System;
using System.Runtime.CompilerServices;
namespace GaltaVan.NetMemProfiler.CLR
{
    internal struct RemoteControlKey : IEquatable<RemoteControlKey>
    {
        public string CrossProcessID;
        public int CrossProcessTimeout;
        public int RemoteControlProtocolLegacy;
        public RemoteControlKey(string CrossProcessID, int CrossProcessTimeout, int RemoteControlProtocolLegacy)
        {
            this.CrossProcessID = CrossProcessID;
            this.CrossProcessTimeout = CrossProcessTimeout;
            this.RemoteControlProtocolLegacy = RemoteControlProtocolLegacy;
        }
        public override int GetHashCode()
        {
            // The ID is lowercased before hashing so that keys differing only in case, which
            // Equals treats as equal, get the same hash; the two ints are mixed in by XOR.
            return this.CrossProcessID.ToLower().GetHashCode() ^ this.CrossProcessTimeout ^ this.RemoteControlProtocolLegacy;
        }
        public override bool Equals(object obj)
        {
            return obj is RemoteControlKey && Equals((RemoteControlKey)obj);
        }
        public bool Equals(RemoteControlKey other)
        {
            // CrossProcessID must be non-null here and in GetHashCode, or the call throws.
            return this.CrossProcessID.Equals(other.CrossProcessID, StringComparison.OrdinalIgnoreCase) &&
                this.CrossProcessTimeout == other.CrossProcessTimeout &&
                this.RemoteControlProtocolLegacy == other.RemoteControlProtocolLegacy;
        }
    }
}
