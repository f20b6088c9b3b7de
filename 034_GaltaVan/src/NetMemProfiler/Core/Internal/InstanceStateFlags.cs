/*
 * Instance state bit flags; each member is a distinct power of two, so states combine.
 */
using System;

namespace NetMemProfiler.Core.Internal
{
    [Flags]
    internal enum InstanceStateFlags : int
    {
        Live = 0x1,
        New = 2,
        Removed = 4,
        Disposed = 8,
        Undisposed = 16,
        Pinned = 32
    }
}
