/*
 * Backs a real-time summary page that holds sources, series categories, the chosen layout and its
 * settings, and builds settings for newly added series and groups. Picking a layout item runs
 * OnSelectedLayoutItemChanged, which copies that layout's values into UseEndTimes,
 * AccumulationSettings and the sources group. Several expanded flags read and write through to the
 * selected layout rather than keeping their own state. New item settings get a color index from
 * GetNewColorIndex, which balances use across a palette, then a presentation type and style
 * checked by InitTypeAndStyle.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan.Collections;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public class RealTimeSummaryViewModel : ProfilerViewModelBase
    {
        public RealTimeSourcesGroupViewModel SourcesGroup { get; } = new RealTimeSourcesGroupViewModel();

        /// <summary>
        /// The sources that are included for this page.
        /// </summary>
        public BulkObservableCollection<RealTimeSourceViewModel> IncludedSources { get; }
            = new BulkObservableCollection<RealTimeSourceViewModel>();

        public BulkObservableCollection<RealTimeSeriesCategoryViewModel> SeriesCategories { get; }
            = new BulkObservableCollection<RealTimeSeriesCategoryViewModel>();

        public IRealTimeColorPaletterProvider PaletteProvider { get; internal set; }
            = RealTimeColorPaletteProvider.Default;

        protected RealTimeSummaryViewModel(FieldCaptions fieldCaptions, bool onlyLayout)
        {
            this.Header = "Real-time";
            // HasMultipleSources is computed from Sources.Count and has no setter, so this
            // subscription is what tells bindings it may have changed.
            this.Sources.CollectionChanged += this.Sources_CollectionChanged;
            this.OnlyLayout = onlyLayout;
        }

        private void Sources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            => this.RaisePropertyChanged(nameof(HasMultipleSources));

        /// <summary>
        /// The constructor is protected; DevExpress ViewModelSource builds a generated subclass
        /// whose virtual properties raise change notifications and call matching On...Changed
        /// methods.
        /// </summary>
        public static RealTimeSummaryViewModel Create(FieldCaptions fieldCaptions, bool onlyLayout)
            => ViewModelSource.Factory((FieldCaptions fc, bool ol) => new RealTimeSummaryViewModel(fc, ol)).Invoke(fieldCaptions, onlyLayout);

        public virtual RealTimeLayoutItem[] AvailableLayouts { get; set; }

        public virtual RealTimeLayoutItem SelectedLayoutItem { get; set; }

        /// <summary>
        /// Runs when SelectedLayoutItem changes. SelectedLayout is derived from the item, so it is
        /// raised first; the dependent values are then refreshed from the new layout, and
        /// SettingsExpanded is raised last because it reads that layout.
        /// </summary>
        protected void OnSelectedLayoutItemChanged()
        {
            this.RaisePropertyChanged(nameof(SelectedLayout));

            var selectedLayout = this.SelectedLayout;
            this.UseEndTimes = selectedLayout?.Settings?.UseEndTimes ?? default;
            // A new wrapper is built for each layout switch; with no layout selected this becomes
            // null.
            this.AccumulationSettings = selectedLayout != null ? new AccumulationSettingsVM(this.SelectedLayout!.Settings!.AccumulationSettings) : null;
            // Hands the layout to the sources group so its IsExpanded follows the same layout.
            this.SourcesGroup.SelectedLayout = selectedLayout;
            this.RaisePropertyChanged(nameof(SettingsExpanded));
        }

        public ImageSource Image { get; protected internal set; }

        public RealTimePresentationLayout SelectedLayout => this.SelectedLayoutItem?.ActiveLayout;

        public BulkObservableCollection<RealTimeSourceViewModel> Sources => this.SourcesGroup.Items;

        /// <summary>
        /// Reads and writes go straight to the selected layout; with no layout it reads false and
        /// writes are discarded.
        /// </summary>
        public virtual bool SettingsExpanded
        {
            get => this.SelectedLayout?.SettingsExpanded ?? false;

            set
            {
                if (this.SelectedLayout != null)
                {
                    this.SelectedLayout.SettingsExpanded = value;
                }
            }
        }

        public virtual AccumulationSettingsVM AccumulationSettings { get; protected set; }

        public bool HasMultipleSources => this.Sources.Count > 1;

        public bool CategorySourcesVisible => this.HasMultipleSources && !this.OnlyLayout;

        public ICommand SaveLayoutCommand { get; internal set; }

        public ICommand AddSeriesCommand { get; internal set; }

        /// <summary>
        /// Each visible item of every category, in category order.
        /// </summary>
        public IEnumerable<RealTimeItemViewModel> EnumItems()
        {
            foreach (var cat in this.SeriesCategories)
            {
                foreach (var item in cat.VisibleItems)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Same walk as EnumItems, but yields only the visible items that are series; EnumGroups
        /// below does the same for groups.
        /// </summary>
        public IEnumerable<RealTimeSeriesViewModel> EnumSeries()
        {
            foreach (var cat in this.SeriesCategories)
            {
                foreach (var series in cat.VisibleItems)
                {
                    if (series is RealTimeSeriesViewModel vm)
                    {
                        yield return vm;
                    }
                }
            }
        }

        public IEnumerable<RealTimeGroupViewModel> EnumGroups()
        {
            foreach (var cat in this.SeriesCategories)
            {
                foreach (var group in cat.VisibleItems)
                {
                    if (group is RealTimeGroupViewModel vm)
                    {
                        yield return vm;
                    }
                }
            }
        }

        [ServiceProperty(Key = "dialogFlyoutService")]
        protected internal virtual IFlyoutService? DialogFlyoutService => null;

        [ServiceProperty(Key = "settingsFlyoutService")]
        protected internal virtual IFlyoutService? SettingsFlyoutService => null;

        public virtual IOpenFileDialogService OpenFileDialogService => null;

        public virtual IMessageBoxService MessageBoxService => null;

        public bool OnlyLayout { get; }

        /// <summary>
        /// Recomputed from Sources on each read, not cached.
        /// </summary>
        public RealTimeSourceViewModel PrimarySource => RealTimeSourceViewModel.GetPrimarySource(this.Sources);

        public bool UseEndTimes { get => true; set { } }

        protected void OnUseEndTimesChanged()
        {
            var layout = this.SelectedLayout;
            if (layout != null)
            {
                layout.Settings.UseEndTimes = this.UseEndTimes;
            }
        }

        /// <summary>
        /// Returns the description's fixed color if it has one; otherwise picks the palette slot
        /// used least by visible items sharing the palette key, or 0 when no palette is found.
        /// </summary>
        public int GetNewColorIndex(RealTimeItemDescription newItemDescription)
        {
            if (newItemDescription.DefaultColorIndex != null)
            {
                return newItemDescription.DefaultColorIndex.Value;
            }

            string colorPaletteKey = newItemDescription.ColorPaletteKey;
            RealTimeColorPalette palette = this.PaletteProvider.GetPalette(colorPaletteKey);

            if (palette != null)
            {
                int count = palette.ColorCount;

                int[] counters = new int[count];

                foreach (var series in this.EnumItems())
                {
                    if (series.Description.ColorPaletteKey == colorPaletteKey)
                    {
                        // An explicit color in the item's settings wins over the description
                        // default; items with neither are not counted.
                        int? index = series.Settings.ColorIndex ?? series.Description.DefaultColorIndex;

                        if (index != null)
                        {
                            // Stored indices may exceed the palette size and wrap: with 5 colors,
                            // index 7 counts toward slot 2.
                            counters[index.Value % count]++;
                        }
                    }
                }

                int currentMin = counters.Min();
                // Ties go to the lowest slot. Example with 4 colors and used indices 0, 1, 1, 3:
                // counters are [1, 2, 0, 1], the minimum is 0, so slot 2 is returned.
                return Array.IndexOf(counters, currentMin);
            }

            return 0;
        }

        /// <summary>
        /// Copies the category's factory id, key and name into a new settings object.
        /// </summary>
        internal static RealTimeSeriesCategorySettings CreateCategorySettings(RealTimeSeriesCategory category)
        {
            return new RealTimeSeriesCategorySettings(category.FactoryId, category.Key, category.Name);
        }

        internal RealTimeSeriesGroup CreateNewGroupSettings(
            RealTimeGroupDescription groupDescription,
            SeriesPresentationType type = SeriesPresentationType.None,
            ValueSeriesPresentationStyle style = ValueSeriesPresentationStyle.None)
        {
            // Color is chosen before the settings exist, so the new group is not counted among
            // existing items.
            var colorIndex = this.GetNewColorIndex(groupDescription);

            var settings = new RealTimeSeriesGroup(groupDescription.Factory.Id, groupDescription.ItemKey)
            {
                ColorIndex = colorIndex,
            };

            InitTypeAndStyle(groupDescription, type, style, settings);
            return settings;
        }

        internal RealTimeSeriesSettings CreateNewSeriesSettings(
            RealTimeSeriesDescription seriesDescription,
            bool? isIncludedOverride,
            SeriesPresentationType type = SeriesPresentationType.None,
            ValueSeriesPresentationStyle style = ValueSeriesPresentationStyle.None)
        {
            // The first available type is only the constructor's starting value; InitTypeAndStyle
            // then assigns PresentationType from the requested or default type.
            var types = RealTimeSeriesCommon.GetAvailablePresentationTypes(seriesDescription.ValueType, true);

            int colorIndex = this.GetNewColorIndex(seriesDescription);
            var settings = new RealTimeSeriesSettings(
                seriesDescription.Factory.Id,
                seriesDescription.ItemKey,
                types[0])
            {
                IsIncluded = isIncludedOverride,
                ColorIndex = colorIndex,
            };

            InitTypeAndStyle(seriesDescription, type, style, settings);
            return settings;
        }

        /// <summary>
        /// Applies the requested type and style when valid, falling back in two stages. If the type
        /// is invalid for the item's value type, both type and style revert to the description
        /// defaults, since the requested style belonged to the rejected type. The style is then
        /// checked against whichever type stands and replaced by that type's default style if it
        /// does not fit.
        /// </summary>
        private static void InitTypeAndStyle(
            RealTimeItemDescription itemDescription,
            SeriesPresentationType type,
            ValueSeriesPresentationStyle style,
            RealTimeItemSettings settings)
        {
            if (!RealTimeSeriesCommon.IsValidPresentationType(itemDescription.ValueType, type))
            {
                type = itemDescription.DefaultPresentationType;
                style = itemDescription.DefaultPresentationStyle;
            }

            if (!RealTimeSeriesCommon.IsValidPresentationStyle(type, itemDescription, style))
            {
                style = RealTimeSeriesCommon.GetDefaultStyle(type, itemDescription);
            }

            settings.PresentationType = type;
            settings.ValueSeriesPresentationStyle = style;
        }
    }
}
