using System;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// What of a snapshot's data has been downloaded from the agent: its delta streams, its
    /// current streams, or both. The states of later downloads are ORed into the earlier ones.
    /// </summary>
    [Flags]
    internal enum SnapshotDownloadState
    {
        None = 0,
        Deltas = 1,
        Current = 2
    }
}
