/*
 * Declares the steps of a snapshot collection without implementing them. These steps are
 * beginning, writing snapshot stream data or a process snapshot, and ending with the current and
 * previous snapshots. They also include adding weighted child operations to a progress token and
 * binding to a session and snapshot collection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    internal abstract class SnapshotCollectorBase
    {
        internal abstract void BeginCollectSnapshot();

        internal abstract void AddChildOps(OpInfoToken opToken, long weight, bool restorePrevious);

        internal abstract void WriteSnapshot(SnapshotStreamData snapshotData, OpInfoToken opToken);

        internal abstract void WriteProcessSnapshot(ProcessSnapshotHeader header, CG cg, KJN references, OpInfoToken opToken);

        internal abstract void EndCollectSnapshot(GZ current, GZ previous, OpInfoToken opToken);

        internal abstract void InitializeSession(ActiveSession session, SnapshotCollection snapshots);

        protected SnapshotCollectorBase()
        {
        }
    }
}
