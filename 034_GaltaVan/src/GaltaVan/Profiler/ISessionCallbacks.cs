/*
 * Callbacks a session raises: memory leaks found in a process, the start of background work with
 * its wait handle, and a request to start the UI.
 */
using System.Threading;

using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    public interface ISessionCallbacks
    {
        void MemoryLeaksDetected(ProfiledProcess process, MemoryLeak[] memoryLeaks);

        void BackgroundWorkBegin(AsyncOp asyncOperation, ManualResetEvent waitHandle);

        void StartUIRequested();
    }
}
