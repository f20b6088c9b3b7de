/*
 * Adds a Convert extension that casts a client SnapshotCollection to the core serialization
 * SnapshotCollection type.
 */
using System;

namespace GaltaVan.Profiler.Remote.Client
{
    public static class SerialConverters
    {
        public static GaltaVan.NetMemProfiler.Core.Serialization.SnapshotCollection Convert(this SnapshotCollection snapshotCollection)
        {
            return (GaltaVan.NetMemProfiler.Core.Serialization.SnapshotCollection)snapshotCollection;
        }
    }
}
