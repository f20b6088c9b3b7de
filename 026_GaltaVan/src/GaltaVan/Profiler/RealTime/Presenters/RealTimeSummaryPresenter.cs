using System;
using System.ComponentModel;
using System.Linq;
using GaltaVan.Diagnostics;
using GaltaVan.MemProfiler.RealTime.Series;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.ViewModels;
using GaltaVan.Profiler.Storage;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// Drives the summary view of the real-time data: the layouts of the storage provider, the
    /// selected layout with its series categories, and the series groups added to it. The real-time
    /// view and the settings editor (layouts only) both use it.
    /// </summary>
    public class RealTimeSummaryPresenter : IDisposable
    {
        private readonly RealTimeSeriesFactoryManager seriesFactoryManager;
        private readonly RealTimeSummaryViewModel viewModel;
        private readonly RealTimeSeriesUpdater? seriesUpdater;
        private readonly ISessionFileManager? sessionFileManager;
        private IProfilerStorageProvider<RealTimeLayoutsStorage, RealTimePresentationLayout>? layoutStorageProvider;
        private RealTimePresentationLayout? observedLayout;

        public RealTimeSummaryPresenter(IProfilerMainPresenter mainPresenter,
            RealTimeSeriesFactoryManager seriesFactoryManager,
            RealTimeSummaryViewModel viewModel,
            RealTimeSeriesUpdater seriesUpdater)
            : this(seriesFactoryManager, viewModel)
        {
            ArgumentChecker.NotNull(mainPresenter, nameof(mainPresenter));
            this.seriesUpdater = seriesUpdater;
        }

        public RealTimeSummaryPresenter(ISessionFileManager sessionFileManager,
            RealTimeSeriesFactoryManager seriesFactoryManager,
            RealTimeSummaryViewModel viewModel)
            : this(seriesFactoryManager, viewModel)
        {
            this.sessionFileManager = sessionFileManager;
        }

        private RealTimeSummaryPresenter(RealTimeSeriesFactoryManager seriesFactoryManager,
            RealTimeSummaryViewModel viewModel)
        {
            ArgumentChecker.NotNull(seriesFactoryManager, nameof(seriesFactoryManager));
            ArgumentChecker.NotNull(viewModel, nameof(viewModel));

            this.seriesFactoryManager = seriesFactoryManager;
            this.viewModel = viewModel;
            this.viewModel.PropertyChanged += this.ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Raised when the series to show change: another layout is selected, or the selected one
        /// is edited.
        /// </summary>
        public event EventHandler? SeriesUpdated;

        /// <summary>
        /// Raised when a layout starts or stops differing from its stored copy.
        /// </summary>
        public event EventHandler? LayoutItemSettingsModified;

        /// <summary>
        /// Raised on every edit of the selected layout.
        /// </summary>
        public event EventHandler? LayoutModified;

        public event EventHandler? SelectedLayoutChanged;

        public bool ShowRecentData { get; set; }

        /// <summary>
        /// Set by the settings editor when the default layouts, not a session's, are edited.
        /// </summary>
        public bool IsDefaultLayout { get; set; }

        public RealTimePresentationLayout? SelectedLayout => this.viewModel.SelectedLayout;

        public IProfilerStorageProvider<RealTimeLayoutsStorage, RealTimePresentationLayout>? LayoutStorageProvider
        {
            get => this.layoutStorageProvider;
            set
            {
                if (!ReferenceEquals(this.layoutStorageProvider, value))
                {
                    if (this.layoutStorageProvider != null)
                    {
                        this.layoutStorageProvider.CombinedItemsChanged -= this.LayoutStorageProvider_CombinedItemsChanged;
                    }

                    this.layoutStorageProvider = value;

                    if (this.layoutStorageProvider != null)
                    {
                        this.layoutStorageProvider.CombinedItemsChanged += this.LayoutStorageProvider_CombinedItemsChanged;
                    }

                    this.LoadLayouts();
                }
            }
        }

        /// <summary>
        /// The settings of the category in the selected layout; the category is added to the layout
        /// when missing. Null without a selected layout.
        /// </summary>
        public RealTimeSeriesCategorySettings? LookupCategory(RealTimeSeriesCategory category)
        {
            var layout = this.SelectedLayout;
            if (layout == null)
            {
                return null;
            }

            var settings = layout.Categories.FirstOrDefault(c => c.FactoryId == category.FactoryId && c.CategoryKey == category.Key);
            if (settings == null)
            {
                settings = RealTimeSummaryViewModel.CreateCategorySettings(category);
                layout.Categories.Add(settings);
            }

            return settings;
        }

        /// <summary>
        /// Adds a group for the description to the category, with a fresh colour and presentation.
        /// </summary>
        public void AddSeriesGroup(RealTimeSeriesCategorySettings? category, RealTimeGroupDescription groupDescription)
        {
            if (category != null)
            {
                category.Items.Add(this.viewModel.CreateNewGroupSettings(groupDescription));
            }
        }

        /// <summary>
        /// Writes each modified layout into the storage that holds its stored copy (a new layout
        /// into the default storage) and applies the storages.
        /// </summary>
        public void Commit()
        {
            var provider = this.layoutStorageProvider;
            if (provider == null)
            {
                return;
            }

            foreach (var item in this.viewModel.AvailableLayouts ?? new RealTimeLayoutItem[0])
            {
                if (item.IsModified)
                {
                    var original = item.OriginalLayout;
                    var storage = provider.AvailableStorages.FirstOrDefault(s => s.Storage.Collection.Contains(original))
                        ?? provider.DefaultStorage;
                    if (storage == null)
                    {
                        continue;
                    }

                    var stored = item.ActiveLayout.Clone(true);
                    storage.Remove(original);
                    storage.Add(stored);
                    item.Update(item.ActiveLayout, stored);
                }
            }

            provider.ApplyChanges();
        }

        private void LoadLayouts()
        {
            string? selectedName = this.SelectedLayout?.Name;
            this.ClearLayoutItems();

            var provider = this.layoutStorageProvider;
            var items = provider == null
                ? new RealTimeLayoutItem[0]
                : provider.CombinedItems.Select(l => new RealTimeLayoutItem(l, this.viewModel.OnlyLayout)).ToArray();
            foreach (var item in items)
            {
                item.ModifiedChanged += this.LayoutItem_ModifiedChanged;
            }

            // The layout selected before a reload stays selected; else the storage's own choice,
            // else the first one.
            var storedSelection = provider?.DefaultStorage?.Storage.SelectedLayout;
            this.viewModel.AvailableLayouts = items;
            this.viewModel.SelectedLayoutItem =
                items.FirstOrDefault(i => selectedName != null && i.ActiveLayout.Name == selectedName)
                ?? items.FirstOrDefault(i => ReferenceEquals(i.OriginalLayout, storedSelection))
                ?? items.FirstOrDefault();
        }

        private void ClearLayoutItems()
        {
            var oldItems = this.viewModel.AvailableLayouts;
            this.viewModel.SelectedLayoutItem = null;
            this.viewModel.AvailableLayouts = new RealTimeLayoutItem[0];
            if (oldItems != null)
            {
                foreach (var item in oldItems)
                {
                    item.ModifiedChanged -= this.LayoutItem_ModifiedChanged;
                    item.Dispose();
                }
            }
        }

        private void SelectedLayoutItemChanged()
        {
            if (this.observedLayout != null)
            {
                this.observedLayout.ItemChanged -= this.SelectedLayout_Changed;
                this.observedLayout.ItemsChanged -= this.SelectedLayout_Changed;
            }

            this.observedLayout = this.SelectedLayout;

            if (this.observedLayout != null)
            {
                this.observedLayout.ItemChanged += this.SelectedLayout_Changed;
                this.observedLayout.ItemsChanged += this.SelectedLayout_Changed;
            }

            this.UpdateCategories();
            this.SelectedLayoutChanged?.Invoke(this, EventArgs.Empty);
            this.SeriesUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateCategories()
        {
            this.viewModel.SeriesCategories.Clear();
            if (this.observedLayout != null)
            {
                foreach (var category in this.observedLayout.Categories)
                {
                    var categoryVm = RealTimeSeriesCategoryViewModel.Create(category);
                    categoryVm.ParentViewModel = this.viewModel;
                    this.viewModel.SeriesCategories.Add(categoryVm);
                }
            }
        }

        private void SelectedLayout_Changed(object sender, EventArgs e)
        {
            if (this.observedLayout != null
                && this.viewModel.SeriesCategories.Count != this.observedLayout.Categories.Count)
            {
                this.UpdateCategories();
            }

            this.LayoutModified?.Invoke(this, EventArgs.Empty);
            this.SeriesUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void LayoutItem_ModifiedChanged(object sender, EventArgs e)
            => this.LayoutItemSettingsModified?.Invoke(this, EventArgs.Empty);

        private void LayoutStorageProvider_CombinedItemsChanged(object sender, EventArgs e)
            => this.LoadLayouts();

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RealTimeSummaryViewModel.SelectedLayoutItem))
            {
                this.SelectedLayoutItemChanged();
            }
        }

        public void Dispose()
        {
            this.viewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
            this.LayoutStorageProvider = null;
            if (this.observedLayout != null)
            {
                this.observedLayout.ItemChanged -= this.SelectedLayout_Changed;
                this.observedLayout.ItemsChanged -= this.SelectedLayout_Changed;
                this.observedLayout = null;
            }
        }
    }
}
