/*
 * Summary view that can be shown or hidden and must be disposed.
 */
using System;


namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface ISummaryView : IProfilerView, IDisposable
    {
        bool Visible { get; set; }
    }
}
