using GaltaVan.Metadata;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;
using GaltaVan.Services;
using GaltaVan.Threading;
using DevExpress.Mvvm;

namespace GaltaVan.Profiler.RealTime.ViewModels.Design
{
    public class DesignRealTimeSummaryViewModel : RealTimeSummaryViewModel
    {
        public DesignRealTimeSummaryViewModel()
            : base(new FieldCaptions(), false)
        {
            RealTimeLayoutItem item = new RealTimeLayoutItem(new RealTimePresentationLayout("Standard"), false);
            this.AvailableLayouts = new[] { item };

            this.SelectedLayoutItem = item;

            this.AccumulationSettings = new AccumulationSettingsVM(this.SelectedLayout.Settings.AccumulationSettings);

            RealTimeSeriesCategorySettings categorySettings = CreateCategorySettings(ManagedStatisticsSeriesFactory.Category);

            RealTimeSeriesCategoryViewModel managedCategory = RealTimeSeriesCategoryViewModel.Create(categorySettings);
            ((ISupportParentViewModel)managedCategory).ParentViewModel = this;

            ManagedStatisticsSeriesFactory factory = new ManagedStatisticsSeriesFactory();
            NameProvider nameProvider = new NameProvider(SyntaxLanguage.CSharp, true);
            var filters = factory.GetAvailableItemsAsync(null, ManagedStatisticsSeriesFactory.Category.Key, nameProvider, default).Result;

            int i = 1;
            foreach(var filter in filters)
            {
                RealTimeSeriesViewModel viewModel = RealTimeSeriesViewModel.Create(filter,
                    new RealTimeSeriesSettings(factory.Id, filter.ItemKey, SeriesPresentationType.Plot),
                    categorySettings);
                viewModel.Values = new SeriesValue[] { new SeriesValue() { Value = (12345 * i).ToString("N0") }, new SeriesValue() { Value = (5432 * i).ToString("N0") } };
                managedCategory.VisibleItems.Add(viewModel);
                ++i;
            }

            EventsSeriesFactory eventsFactory = new EventsSeriesFactory();
            var eventFilters = eventsFactory.GetAvailableItemsAsync(null, EventsSeriesFactory.Category.Key, nameProvider, default).Result;

            
            RealTimeGroupViewModel eventCategory = null;
            categorySettings = CreateCategorySettings(EventsSeriesFactory.Category);
            RealTimeSeriesCategoryViewModel eventsSeriesCategory = RealTimeSeriesCategoryViewModel.Create(categorySettings);
            foreach (var filter in eventFilters)
            {
                if (filter is RealTimeGroupDescription groupDescription)
                {
                    eventCategory = RealTimeGroupViewModel.Create(groupDescription, new RealTimeSeriesGroup(eventsFactory.Id, groupDescription.ItemKey), categorySettings);
                    eventsSeriesCategory.VisibleItems.Add(eventCategory);

                    var childSeres = eventsFactory.GetAvailableGroupSeries(null, groupDescription, nameProvider);
                    foreach(var series in childSeres)
                    {
                        RealTimeSeriesViewModel viewModel = RealTimeSeriesViewModel.Create(series,
                        new RealTimeSeriesSettings(eventsFactory.Id, series.ItemKey, SeriesPresentationType.Markers),
                        categorySettings);
                        eventCategory.ChildItems.Add(viewModel);
                    }
                }
                else
                {
                    RealTimeSeriesViewModel viewModel = RealTimeSeriesViewModel.Create(filter,
                        new RealTimeSeriesSettings(eventsFactory.Id, filter.ItemKey, SeriesPresentationType.Markers),
                        categorySettings);
                    eventsSeriesCategory.VisibleItems.Add(viewModel);

                }
                ++i;
            }

            SessionReference session1 = new SessionReference(SessionId.NewId(), @"c:\test\SomeSession.prfsession");
            SessionReference session2 = new SessionReference(SessionId.NewId(), @"c:\test\SomeOtherSession.prfsession");
            SessionReference session3 = new SessionReference(SessionId.NewId(), @"c:\test\AThirdSession.prfsession");
            SessionExecutionContextFilterDefinition filterDef = new SessionExecutionContextFilterDefinition(ManagedExecutionContextFilter.Empty);
            var updater = new ThrottledUpdater();
            var source1VM = new RealTimeSourceViewModel(
                new RealTimeSourceItem(null, true),
                new RealTimeSource(new RealTimeSourceReference(session1, filterDef),
                                   null, updater));
            source1VM.SessionIndex = 0;

            var source2VM = new RealTimeSourceViewModel(new RealTimeSourceItem(null, true),
                                   new RealTimeSource(new RealTimeSourceReference(session2, filterDef),
                                   null, updater));
            source2VM.SessionIndex = 1;
            source2VM.SourceItem.IsIncluded = false;
            var source3VM = new RealTimeSourceViewModel(new RealTimeSourceItem(null, true),
                                   new RealTimeSource(new RealTimeSourceReference(session3, filterDef),
                                   null, updater));
            source3VM.SessionIndex = 2;
            
            this.Sources.Add(source1VM);
            this.Sources.Add(source2VM);
            this.Sources.Add(source3VM);

            this.IncludedSources.Add(source1VM);
            this.IncludedSources.Add(source3VM);

            SeriesCategories.Add(managedCategory);
            SeriesCategories.Add(eventsSeriesCategory);

            SettingsExpanded = true;
        }
    }
}
