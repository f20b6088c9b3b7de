/*
 * Subclasses of several real-time view models whose parameterless constructors fill in fixed
 * sample values. Their captions and managed statistics factories are freshly created, their layout
 * destinations are fixed, and they set names and selections that would otherwise come from a live
 * session. The settings and add-series classes both use the same managed statistics category, but
 * they hand it over in different ways.
 */
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;
using GaltaVan.Profiler.Storage;

namespace GaltaVan.Profiler.RealTime.ViewModels.Design
{
    /// <summary>
    /// Passes fresh FieldCaptions to the base, then replaces Summary with a
    /// DesignRealTimeSummaryViewModel.
    /// </summary>
    public class DesignRealTimeViewModel2 : RealTimeViewModel
    {
        public DesignRealTimeViewModel2():base(new FieldCaptions())
        {
            this.Summary = new DesignRealTimeSummaryViewModel();
        }
    }

    public class DesignRealTimeSeriesSettingsViewModel : RealTimeSeriesSettingsViewModel
    {
        /// <summary>
        /// Uses a managed statistics category and the full settings (not only the layout), as for
        /// a live session.
        /// </summary>
        public DesignRealTimeSeriesSettingsViewModel()
            : base(RealTimeSummaryViewModel.Create(new FieldCaptions(), true),
                  new RealTimeSeriesFactoryManager(),
                  new RealTimeSeriesCategorySettings(ManagedStatisticsSeriesFactory.FactoryId,
                                                     ManagedStatisticsSeriesFactory.CategoryKey,
                                                     "Managed statistics"),
                  onlyLayout: false)
        {
        }
    }

    public class DesignAddRealTimeSeriesViewModel : AddRealTimeSeriesViewModel
    {
        /// <summary>
        /// Passes null and false for the last two base arguments and assigns CategorySettings
        /// afterwards, rather than through the constructor as the settings class does; its summary
        /// is created with false instead of true.
        /// </summary>
        public DesignAddRealTimeSeriesViewModel()
            : base(RealTimeSummaryViewModel.Create(new FieldCaptions(), false),
                  new RealTimeSeriesFactoryManager(),
                  null, false)
        {
            this.CategorySettings = new RealTimeSeriesCategorySettings(
                ManagedStatisticsSeriesFactory.FactoryId,
                ManagedStatisticsSeriesFactory.CategoryKey,
                "Managed statistics");
        }
    }

    public class DesignSaveLayoutViewModel : SaveLayoutViewModel
    {
        public DesignSaveLayoutViewModel()
        {
            this.ItemName = "Layout name";
            // Two destinations, one Global and one LocalSession, each with null as the third
            // argument, so the picker shows both storage types.
            this.AvailableDestinations = new ProfilerStorageItem<RealTimeLayoutsStorage, RealTimePresentationLayout>[]
            {
                new ProfilerStorageItem<RealTimeLayoutsStorage,RealTimePresentationLayout>("Default layouts", ProfilerStorageType.Global, null, true),
                new ProfilerStorageItem<RealTimeLayoutsStorage,RealTimePresentationLayout>("Current session", ProfilerStorageType.LocalSession, null, true)
            };

            // Preselects the first entry, 'Default layouts'; it must follow the assignment above,
            // because indexing a null array would throw.
            this.Destination = this.AvailableDestinations[0];
            this.HasNewLayoutName = true;
        }

    }

    public class DesignRealTimeSourceSettingsViewModel : RealTimeSourceSettingsViewModel
    {
        /// <summary>
        /// Adds nothing to the base; the empty constructor only gives a parameterless type.
        /// </summary>
        public DesignRealTimeSourceSettingsViewModel()
        {
        }

    }
}
