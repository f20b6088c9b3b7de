/*
 * Event data carrying one read-only ProfilingType value set at construction.
 */
using System;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.UI
{
    public class ProfilingTypeEventArgs : EventArgs
    {
        public readonly ProfilingType ProfilingType;

        public ProfilingTypeEventArgs( ProfilingType profilingType )
        {
            this.ProfilingType = profilingType;
        }
    }
}
