/*
 * Requires every profiler view to expose an IViewActivator through its Activator property.
 */
using System;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IProfilerView 
    {
        IViewActivator Activator { get; } 
    }
}
