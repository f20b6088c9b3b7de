/*
 * Notified around snapshot collection for a process id, with a flag for inspection snapshots, and
 * when a profiled process connects or disconnects.
 */
using System;

namespace GaltaVan.Profiler
{
    public interface ISnapshotCallback
    {
        bool BeginCollectSnapshot(Int32 processId, bool inspectionSnapshot);

        void EndCollectSnapshot();

        void SessionConnected(GaltaVan.Diagnostics.ProcessInfo profiledProcess, long debuggerExchangeEntryPoint);

        void SessionDisconnected(GaltaVan.Diagnostics.ProcessInfo profiledProcess);
    }
}
