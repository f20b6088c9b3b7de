using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using GaltaVan.Diagnostics;
using GaltaVan.MemProfiler.RealTime.Series;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.ViewModels;
using GaltaVan.Profiler.Storage;
using GaltaVan.Services;
using GaltaVan.Threading;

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
        private readonly IProfilerMainPresenter? mainPresenter;
        private readonly ThrottledUpdater? updateScheduler;
        private readonly EventHandler sourceChangedHandler;
        private int itemsVersion;

        public RealTimeSummaryPresenter(IProfilerMainPresenter mainPresenter,
            RealTimeSeriesFactoryManager seriesFactoryManager,
            RealTimeSummaryViewModel viewModel,
            RealTimeSeriesUpdater seriesUpdater)
            : this(seriesFactoryManager, viewModel)
        {
            ArgumentChecker.NotNull(mainPresenter, nameof(mainPresenter));
            this.seriesUpdater = seriesUpdater;
            this.mainPresenter = mainPresenter;
            this.updateScheduler = new ThrottledUpdater();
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
            // Sources raise SourceChanged on the threads that report their data.
            this.sourceChangedHandler = SyncContextEx.Current.CreateEventHandler(this.Source_SourceChanged);
            // The command parameter is the element the flyout is placed at.
            this.viewModel.SaveLayoutCommand = new DelegateCommand<object>(this.ShowSaveLayout);
            this.viewModel.AddSeriesCommand = new DelegateCommand<object>(target => this.ShowAddSeries(target, null));
            this.viewModel.SourcesGroup.AddCommand = new DelegateCommand<object>(target => this.ShowSourceSettings(target, null));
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

            // The chosen layout is the one LoadLayouts selects next time (and the one a new
            // session's copy of these layouts starts with).
            var selected = this.viewModel.SelectedLayoutItem?.OriginalLayout;
            if (selected != null && provider.DefaultStorage?.Storage.Collection.Contains(selected) == true)
            {
                provider.DefaultStorage.Storage.SelectedLayout = selected;
            }

            provider.ApplyChanges();
        }

        /// <summary>
        /// Shows the panel that saves, deletes or retrieves layouts, for the selected layout.
        /// </summary>
        private void ShowSaveLayout(object target)
        {
            var layoutItem = this.viewModel.SelectedLayoutItem;
            if (layoutItem == null || this.layoutStorageProvider == null)
            {
                return;
            }

            var savePresenter = new SaveRealTimeLayoutPresenter(layoutItem, this.layoutStorageProvider, this.IsDefaultLayout,
                this.sessionFileManager ?? GaltaVan.NetMemProfiler.SessionFileManager.Current);
            savePresenter.Closed += (s, e) => savePresenter.Dispose();
            this.viewModel.DialogFlyoutService?.Show(target, savePresenter.ViewModel);
        }

        /// <summary>
        /// Shows the panel that picks a series or group of the sources; Add puts it into the given
        /// category, or into the one picked in the panel, of the selected layout.
        /// </summary>
        private void ShowAddSeries(object target, RealTimeSeriesCategorySettings? category)
        {
            var addVm = AddRealTimeSeriesViewModel.Create(this.viewModel, this.seriesFactoryManager, category!, this.viewModel.OnlyLayout);
            if (this.mainPresenter != null)
            {
                addVm.NameProvider = this.mainPresenter.NameProvider;
            }

            addVm.SeriesSources = this.viewModel.Sources.Select(s => s.Source).ToArray();
            addVm.AddCommand = new DelegateCommand(() =>
            {
                var categorySettings = addVm.Category != null ? this.LookupCategory(addVm.Category) : addVm.CategorySettings;
                foreach (var item in addVm.Series ?? new RealTimeItemViewModel[0])
                {
                    // A grouped series is added with the group made for it.
                    categorySettings?.Items.Add(item.Group?.Settings ?? item.Settings);
                }

                addVm.DialogResult = true;
            });
            addVm.CancelCommand = new DelegateCommand(() => addVm.DialogResult = false);
            this.viewModel.SettingsFlyoutService?.Show(target, addVm);
        }

        /// <summary>
        /// Shows the settings panel of a series or group, together with the other selected items of
        /// its category when it is one of them. The panel writes its values straight into their
        /// settings in the layout; Delete removes them from the layout.
        /// </summary>
        private void ShowSeriesSettings(object target, RealTimeSeriesCategoryViewModel categoryVm, RealTimeItemViewModel item)
        {
            var settingsVm = RealTimeSeriesSettingsViewModel.Create(this.viewModel, this.seriesFactoryManager, item.Category, this.viewModel.OnlyLayout);
            if (this.mainPresenter != null)
            {
                settingsVm.NameProvider = this.mainPresenter.NameProvider;
            }

            var items = categoryVm.SelectedItems.Contains(item) ? categoryVm.SelectedItems.ToArray() : new[] { item };
            settingsVm.SetSeries(items);
            settingsVm.DeleteCommand = new DelegateCommand(() =>
            {
                foreach (var i in items)
                {
                    // A grouped series is removed from its group, anything else from its category.
                    if (i.Group != null && i.Settings is RealTimeSeriesSettings seriesSettings)
                    {
                        i.Group.GroupSettings.Series.Remove(seriesSettings);
                    }
                    else
                    {
                        i.Category.Items.Remove(i.Settings);
                    }
                }

                settingsVm.DialogResult = true;
            });
            settingsVm.AddCommand = new DelegateCommand(() => settingsVm.DialogResult = true);
            settingsVm.CancelCommand = new DelegateCommand(() => settingsVm.DialogResult = false);
            this.viewModel.SettingsFlyoutService?.Show(target, settingsVm);
        }

        /// <summary>
        /// Shows the dialog of a source of the selected layout, or of a new source when sourceVm is
        /// null. The processes offered are those of the source's session, else of the current one.
        /// </summary>
        private void ShowSourceSettings(object target, RealTimeSourceViewModel? sourceVm)
        {
            var layout = this.SelectedLayout;
            if (layout == null)
            {
                return;
            }

            var settingsVm = CreateSourceSettings(layout, sourceVm, sourceVm?.Source.Session ?? this.mainPresenter?.Comparison?.PrimarySession);
            settingsVm.BrowseCommand = new DelegateCommand(() =>
            {
                var dlgService = this.viewModel.OpenFileDialogService;
                if (dlgService != null)
                {
                    dlgService.Filter = "Profiler session files|*.prfsession";
                    if (dlgService.ShowDialog())
                    {
                        settingsVm.SessionPath = dlgService.File.GetFullName();
                    }
                }
            });
            this.viewModel.DialogFlyoutService?.Show(target, settingsVm);
        }

        /// <summary>
        /// The dialog of a source: the current session (following the comparison's context or the
        /// process picked) or a session file. Apply writes the source into the layout in place of
        /// the edited one, or adds it.
        /// </summary>
        internal static RealTimeSourceSettingsViewModel CreateSourceSettings(RealTimePresentationLayout layout, RealTimeSourceViewModel? sourceVm, ProfilerSession? session)
        {
            var reference = sourceVm?.SourceItem.SourceReference;
            var settingsVm = RealTimeSourceSettingsViewModel.Create();
            settingsVm.Title = sourceVm == null ? "Add source" : "Source settings";
            settingsVm.ApplyText = sourceVm == null ? "Add" : "Apply";
            settingsVm.AllowDelete = sourceVm != null;
            settingsVm.UseCurrentSession = reference?.Session == null;
            settingsVm.UseExternalSession = reference?.Session != null;
            settingsVm.SessionPath = reference?.Session?.FilePath;
            settingsVm.UseComparisonContext = reference?.Filter == null;

            var processes = Array.ConvertAll(session?.GetProfiledProcesses() ?? new ProfiledProcess[0], p => new GaltaVan.Profiler.ViewModels.SelectorProcessItem(p));
            var selector = settingsVm.ContextSelector;
            selector.Processes = Array.AsReadOnly(processes);
            selector.SelectedProcess = processes.FirstOrDefault(p => p.Process == sourceVm?.Source.ExecutionContextFilter?.Process)
                ?? processes.FirstOrDefault(p => p.Process == session?.PrimaryProcess);
            selector.ProcessSelectorVisible = true;

            // Only the current session can follow the comparison's context.
            void UpdateVisibility()
            {
                settingsVm.ContextSelectionVisible = settingsVm.UseCurrentSession;
                settingsVm.ContextSelectorVisible = processes.Length > 0 && !(settingsVm.UseCurrentSession && settingsVm.UseComparisonContext);
            }

            UpdateVisibility();
            settingsVm.PropertyChanged += (s, e) => UpdateVisibility();
            settingsVm.ApplyCommand = new DelegateCommand(() =>
            {
                var sessionFile = settingsVm.UseExternalSession ? new SessionFileHeader(settingsVm.SessionPath) : null;
                // A session file resolves its filter itself; without one the comparison's is used.
                var filter = sessionFile == null && settingsVm.UseComparisonContext
                    ? null
                    : new SessionExecutionContextFilterDefinition(new ManagedExecutionContextFilter(selector.SelectedProcess?.Process, null));
                var sourceItem = new RealTimeSourceItem(new RealTimeSourceReference(sessionFile, filter), sourceVm?.IsIncluded ?? true);
                int index = sourceVm != null ? layout.Sources.IndexOf(sourceVm.SourceItem) : -1;
                if (index >= 0)
                {
                    sourceItem.IsPrimary = sourceVm!.SourceItem.IsPrimary;
                    layout.Sources[index] = sourceItem;
                }
                else
                {
                    layout.Sources.Add(sourceItem);
                }

                settingsVm.DialogResult = true;
            }, () => !settingsVm.UseExternalSession || !string.IsNullOrEmpty(settingsVm.SessionPath));
            settingsVm.DeleteCommand = new DelegateCommand(() =>
            {
                layout.Sources.Remove(sourceVm!.SourceItem);
                settingsVm.DialogResult = true;
            });
            settingsVm.CancelCommand = new DelegateCommand(() => settingsVm.DialogResult = false);
            return settingsVm;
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
                this.observedLayout.ItemsChanged -= this.SelectedLayout_ItemsChanged;
            }

            this.observedLayout = this.SelectedLayout;

            if (this.observedLayout != null)
            {
                this.observedLayout.ItemChanged += this.SelectedLayout_Changed;
                this.observedLayout.ItemsChanged += this.SelectedLayout_ItemsChanged;
            }

            this.UpdateCategories();
            this.UpdateSources();
            this.UpdateItems();
            this.SelectedLayoutChanged?.Invoke(this, EventArgs.Empty);
            this.SeriesUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateCategories()
        {
            this.DisposeItems();
            this.viewModel.SeriesCategories.Clear();
            if (this.observedLayout != null)
            {
                foreach (var category in this.observedLayout.Categories)
                {
                    var categoryVm = RealTimeSeriesCategoryViewModel.Create(category);
                    categoryVm.ParentViewModel = this.viewModel;
                    categoryVm.AddCommand = new DelegateCommand<object>(target => this.ShowAddSeries(target, category));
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

            this.UpdateIncludedSources();
            this.LayoutModified?.Invoke(this, EventArgs.Empty);
            this.SeriesUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A source, series or group added to the layout or removed from it gets its view models.
        /// </summary>
        private void SelectedLayout_ItemsChanged(object sender, EventArgs e)
        {
            if (this.observedLayout != null
                && !this.viewModel.Sources.Select(s => s.SourceItem).SequenceEqual(this.observedLayout.Sources))
            {
                this.UpdateSources();
            }

            this.SelectedLayout_Changed(sender, e);
            this.UpdateItems();
        }

        /// <summary>
        /// One source view model for each source of the selected layout: a source without a
        /// session follows the primary session of the comparison, a recorded session is looked up
        /// among the open ones, else loaded (its SourceChanged then brings its series).
        /// </summary>
        private void UpdateSources()
        {
            this.ReleaseSources();
            var sourceVms = new List<RealTimeSourceViewModel>();
            if (this.observedLayout != null)
            {
                var comparison = this.mainPresenter?.Comparison;
                var fileManager = this.sessionFileManager ?? GaltaVan.NetMemProfiler.SessionFileManager.Current;
                foreach (var item in this.observedLayout.Sources)
                {
                    var source = new RealTimeSource(item.SourceReference, comparison, this.updateScheduler);
                    source.SourceChanged += this.sourceChangedHandler;
                    if (item.SourceReference.Session != null && fileManager != null && !source.QuickResolve(fileManager, comparison))
                    {
                        _ = source.ResolveAsync(fileManager, comparison, new OpInfo().Token);
                    }

                    // With several sources each is shown with its position ("[1] ...").
                    var sourceVm = new RealTimeSourceViewModel(item, source)
                    {
                        SessionIndex = this.observedLayout.Sources.Count > 1 ? sourceVms.Count : (int?)null
                    };
                    sourceVm.ShowSettingsCommand = new DelegateCommand<object>(target => this.ShowSourceSettings(target, sourceVm));
                    sourceVms.Add(sourceVm);
                }
            }

            this.viewModel.Sources.Update(sourceVms);
            this.UpdateIncludedSources();
        }

        private void UpdateIncludedSources()
        {
            var included = this.viewModel.Sources.Where(s => s.IsIncluded).ToArray();
            if (!included.SequenceEqual(this.viewModel.IncludedSources))
            {
                this.viewModel.IncludedSources.Update(included);
            }
        }

        private void ReleaseSources()
        {
            foreach (var sourceVm in this.viewModel.Sources)
            {
                sourceVm.Source.SourceChanged -= this.sourceChangedHandler;
                sourceVm.Source.Release();
            }
        }

        /// <summary>
        /// Fills each category with the view models of its series and groups (a group followed by
        /// its series), described by the first source that knows them; an item that no source
        /// knows yet is left out until its source changes. A later update discards the result of
        /// an earlier one still running.
        /// </summary>
        private async void UpdateItems()
        {
            int version = ++this.itemsVersion;
            var sources = this.viewModel.Sources.Select(s => s.Source).ToArray();
            var nameProvider = this.mainPresenter?.NameProvider;
            var built = new List<KeyValuePair<RealTimeSeriesCategoryViewModel, List<RealTimeItemViewModel>>>();
            try
            {
                foreach (var categoryVm in this.viewModel.SeriesCategories.ToArray())
                {
                    var items = new List<RealTimeItemViewModel>();
                    built.Add(new KeyValuePair<RealTimeSeriesCategoryViewModel, List<RealTimeItemViewModel>>(categoryVm, items));
                    foreach (var settings in categoryVm.Settings.Items.ToArray())
                    {
                        var description = await this.seriesFactoryManager.GetDescriptionAsync(sources, settings, nameProvider);
                        if (description is RealTimeGroupDescription groupDescription && settings is RealTimeSeriesGroup groupSettings)
                        {
                            var groupVm = RealTimeGroupViewModel.Create(groupDescription, groupSettings, categoryVm.Settings);
                            items.Add(groupVm);
                            foreach (var seriesSettings in groupSettings.Series.ToArray())
                            {
                                if (await this.seriesFactoryManager.GetDescriptionAsync(sources, seriesSettings, nameProvider) is RealTimeSeriesDescription groupedDescription)
                                {
                                    var seriesVm = RealTimeSeriesViewModel.Create(groupedDescription, seriesSettings, categoryVm.Settings);
                                    seriesVm.Group = groupVm;
                                    seriesVm.UseGroupAsParent = true;
                                    groupVm.ChildItems.Add(seriesVm);
                                    items.Add(seriesVm);
                                }
                            }
                        }
                        else if (description is RealTimeSeriesDescription seriesDescription && settings is RealTimeSeriesSettings seriesSettings)
                        {
                            items.Add(RealTimeSeriesViewModel.Create(seriesDescription, seriesSettings, categoryVm.Settings));
                        }
                    }
                }
            }
            catch (Exception ex) when (!ExceptionManager.IsFatalException(ex))
            {
                ExceptionManager.UnexpectedException(ex);
                version = -1;
            }

            if (version != this.itemsVersion)
            {
                built.SelectMany(b => b.Value).ToList().ForEach(i => i.Dispose());
                return;
            }

            this.DisposeItems();
            foreach (var categoryItems in built)
            {
                foreach (var item in categoryItems.Value)
                {
                    item.ShowSettingsCommand = new DelegateCommand<object>(target => this.ShowSeriesSettings(target, categoryItems.Key, item));
                }

                categoryItems.Key.VisibleItems.Update(categoryItems.Value);
            }

            this.SeriesUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void DisposeItems()
        {
            foreach (var item in this.viewModel.EnumItems().ToArray())
            {
                item.Dispose();
            }
        }

        private void Source_SourceChanged(object sender, EventArgs e)
        {
            if (this.viewModel.Sources.Any(s => s.Source == sender))
            {
                this.UpdateItems();
            }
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
                this.observedLayout.ItemsChanged -= this.SelectedLayout_ItemsChanged;
                this.observedLayout = null;
            }

            this.itemsVersion++;
            this.DisposeItems();
            this.ReleaseSources();
        }
    }
}
