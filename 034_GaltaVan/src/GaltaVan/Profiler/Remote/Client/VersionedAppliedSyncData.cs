using System.Collections.Generic;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// The result of a finished session download: the sync data it was made for, the downloaded
    /// streams, and the download states of the snapshots it holds. It is handed back to the
    /// downloader once the caller has applied it.
    /// </summary>
    internal class VersionedAppliedSyncData
    {
        internal VersionedAppliedSyncData(SessionSyncData syncData, ITempStreamProvider streamProvider, IDictionary<int, SnapshotDownloadState> snapshotStates)
        {
            this.SyncData = syncData;
            this.StreamProvider = streamProvider;
            this.SnapshotStates = snapshotStates;
        }

        internal SessionSyncData SyncData { get; }

        internal ITempStreamProvider StreamProvider { get; }

        internal IDictionary<int, SnapshotDownloadState> SnapshotStates { get; }
    }
}
