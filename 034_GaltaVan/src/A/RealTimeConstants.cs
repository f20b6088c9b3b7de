/*
 * Real-time connection settings: a default port, local and remote connection kinds, and six
 * combinable client flags.
 */
using System;

namespace A
{
    internal static class RealTimeConstants
    {
        internal const Int32 DefaultPort = 35650;
    }

    internal enum RealTimeConnectionKind
    {
        Local = 0,

        Remote = 1
    }

    [Flags]
    internal enum AutoConnectClients
    {
        /// <summary>
        /// Each client is one bit, so any subset of the six fits in the low six bits.
        /// </summary>
        Client1 = 1,
        Client2 = 2,
        Client3 = 4,
        Client4 = 8,
        Client5 = 16,
        Client6 = 32
    }
}
