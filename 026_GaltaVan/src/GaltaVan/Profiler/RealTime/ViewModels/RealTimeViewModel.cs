using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using System.Windows;
using DevExpress.Xpf.Docking;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// Real-time profiler screen.
    /// </summary>
    /// <seealso cref="GaltaVan.NetMemProfiler.ViewModels.ProfilerViewModelBase" />
    public class RealTimeViewModel : NetMemProfiler.ViewModels.ProfilerViewModelBase
    {
        /// <summary>
        /// The summary, graph and grid view models are made here once, so Graph and Grid keep the
        /// same instance for the whole life of this screen.
        /// </summary>
        protected RealTimeViewModel(FieldCaptions fieldCaptions)
        {
            this.Header = "Real-time";
            this.Summary = RealTimeSummaryViewModel.Create(fieldCaptions, false);
            this.Graph = RealTimeGraphViewModel.Create();
            this.Grid = RealTimeGridViewModel.Create(fieldCaptions);
        }

        /// <summary>
        /// Creates a specific view model instance of the <see cref="RealTimeViewModel"/> class.
        /// </summary>
        /// <param name="fieldCaptions">The field captions.</param>
        /// <returns>The created view model.</returns>
        public static RealTimeViewModel Create(
            FieldCaptions fieldCaptions)
        {
            // ViewModelSource builds a generated subclass, so the virtual auto-properties raise
            // change notifications; building the class directly with new would lose them.
            return ViewModelSource.Create(() => new RealTimeViewModel(fieldCaptions));
        }

        /// <summary>
        /// Gets the summary VM.
        /// </summary>
        public RealTimeSummaryViewModel Summary { get; protected set; }

        /// <summary>
        /// Gets the graph VM.
        /// </summary>
        public RealTimeGraphViewModel Graph { get; }

        /// <summary>
        /// Gets the grid VM.
        /// </summary>
        public RealTimeGridViewModel Grid { get; }

        /// <summary>
        /// Gets the grid panel caption.
        /// </summary>
        public virtual string GridPanelCaption { get; protected internal set; }

        /// <summary>
        /// Gets a value indicating whether [type resources visible].
        /// </summary>
        public virtual bool TypesResourcesVisible { get; protected internal set; }

    }
}
