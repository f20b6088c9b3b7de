/*
 * Abstract base for plotters of delta buffers: it keeps the generic plotter's shared buffer
 * tracking and leaves series creation to subclasses.
 */
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal abstract class
        RealTimeDeltaPlotter<TBufferItem> : RealTimePlotter<TBufferItem>, IRealTimeDeltaPlotter
        where TBufferItem : ICompressedItem<TBufferItem>
    {
        protected RealTimeDeltaPlotter(CombinedRealTimeEntry combinedEntry)
            : base(combinedEntry)
        {
        }

        /// <summary>
        /// Unlike the GC plotter variant, this factory takes no connect flag.
        /// </summary>
        public abstract RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType);
    }
}
