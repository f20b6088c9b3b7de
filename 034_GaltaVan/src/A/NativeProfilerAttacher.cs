using System;
using GaltaVan.Profiler;

namespace A
{
    /// <summary>
    /// The native attach library of the profiler, which loads the agent into a running process
    /// through the runtime's attach API. Neither it nor the agent is in this program, so an attach
    /// through it is refused.
    /// </summary>
    internal sealed class NativeProfilerAttacher : IDisposable
    {
        internal NativeProfilerAttacher(bool use64Bit, bool useDebuggerAttach)
        {
        }

        /// <summary>
        /// Attaches the profiler (profilerClsid, at profilerPath) to the process, which then connects
        /// to channelName with options; returns 0 when it is attached.
        /// </summary>
        internal int Attach(int processId, int timeout, ref Guid profilerClsid, string profilerPath, string channelName, string options)
        {
            throw new ProfilerException("The native profiler agent is not available, so it cannot be attached to process " + processId + ".");
        }

        public void Dispose()
        {
        }
    }
}
