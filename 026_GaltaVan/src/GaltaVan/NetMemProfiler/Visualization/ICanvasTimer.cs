/*
 * Disposable timer that raises Tick every Interval between Start and Stop.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface ICanvasTimer : IDisposable
    {
        event EventHandler Tick;

        TimeSpan Interval { get; set; }

        void Start();

        void Stop();
    }
}
