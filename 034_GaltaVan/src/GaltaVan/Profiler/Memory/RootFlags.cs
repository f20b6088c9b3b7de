using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Bit values match the serialized RootFlags.
    /// </summary>
    [Flags]
    public enum RootFlags
    {
        None = 0,

        Pinning = 0x01,

        WeakRef = 0x02,

        Interior = 0x04,

        RefCounted = 0x08,

        /// <summary>
        /// A dependent GC handle: it keeps its secondary instance alive for as long as its primary
        /// instance is alive.
        /// </summary>
        Dependent = 0x10,

        Unknown = 0x80
    }
}
