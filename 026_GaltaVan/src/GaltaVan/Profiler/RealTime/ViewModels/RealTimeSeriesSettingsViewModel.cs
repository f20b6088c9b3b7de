/*
 * Edits the display settings of one or several real-time series at once, presenting each setting
 * as a single value that is shared by every selected item, or as a mixed/default value when the
 * items disagree. Instances come from Create, and SetSeries then supplies the items, clears the
 * per-property cache and rebuilds the lists of presentation types and styles. Getters combine
 * values across the items and cache the result by property name. Setters write the value into
 * every item, drop that cache entry and raise change notification. A change to the presentation
 * type, style or color triggers a rebuild of the icon lists, which is guarded by an update lock so
 * that the notifications raised during the rebuild do not start it again.
 */
#nullable enable annotations
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;

using DevExpress.Mvvm.POCO;

using GaltaVan.Diagnostics;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using System.Windows.Input;
using GaltaVan.Metadata;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public class RealTimeSeriesSettingsViewModel : FlyoutSettingsViewModel
    {
        /// <summary>
        /// Fallback color that GetColor returns when an item has no description, palette or color
        /// index; DefaultColor also uses it when the items' default colors differ or there are no
        /// items.
        /// </summary>
        internal static System.Windows.Media.Color UnknownColor = Colors.Red;

        /// <summary>
        /// The series being edited. It is null until SetSeries receives a non-null sequence, and
        /// the combining getters then fall back to their default values.
        /// </summary>
        private RealTimeItemViewModel[]? items;
        private RealTimeItemSettings[]? itemSettings;
        private NameProvider? nameProvider;
        /// <summary>
        /// When true, UpdateProperties may make the hide-if-matching option visible.
        /// </summary>
        private bool onlyLayout;

        /// <summary>
        /// Cache of combined property values keyed by property name. A stored null means the items
        /// disagree or there are none, and later reads return it without recomputing. Entries are
        /// removed by UpdateProperty and cleared by UpdateProperties.
        /// </summary>
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public IRealTimeColorPaletterProvider PaletteProvider { get; internal set; } = RealTimeColorPaletteProvider.Default;

        /// <summary>
        /// Snapshot of each group's settings, taken at construction and keyed by the group's full
        /// key. GetColor reads it to find a group's color index.
        /// </summary>
        private Dictionary<FullRealTimeItemKey, RealTimeSeriesGroup?> currGroups = new Dictionary<FullRealTimeItemKey, RealTimeSeriesGroup?>();

        /// <summary>
        /// Held while UpdateAvailableSeriesTypes runs, so the property notifications it causes do
        /// not call it again recursively.
        /// </summary>
        private UpdateLock updateLock = new UpdateLock();

#nullable disable annotations
        /// <summary>
        /// Protected because instances are made through Create, whose DevExpress ViewModelSource
        /// factory builds a generated subclass that adds change notification to the virtual
        /// properties.
        /// </summary>
        protected RealTimeSeriesSettingsViewModel(RealTimeSummaryViewModel summaryModel,
            RealTimeSeriesFactoryManager seriesFactoryManager, RealTimeSeriesCategorySettings category,
            bool onlyLayout)
#nullable restore annotations
        {
            ArgumentChecker.NotNull(summaryModel, nameof(summaryModel));
            ArgumentChecker.NotNull(seriesFactoryManager, nameof(seriesFactoryManager));

            this.SummaryViewModel = summaryModel;
            this.onlyLayout = onlyLayout;

            // Offers four axis positions, numbered 0 to 3.
            this.AvailableAxisOrders = new AxisOrderItem[4];
            for (int i = 0; i < this.AvailableAxisOrders.Length; i++)
            {
                this.AvailableAxisOrders[i] = new AxisOrderItem(i);
            }

            foreach (RealTimeGroupViewModel group in SummaryViewModel.EnumGroups())
            {
                // When several groups share a full key, only the first group's settings are kept.
                if (!currGroups.ContainsKey(group.Description.FullItemKey))
                {
                    currGroups.Add(group.Description.FullItemKey, group.GroupSettings);
                }
            }
        }

        /// <summary>
        /// Use this instead of the constructor so the POCO subclass is built; call SetSeries
        /// afterwards to give it items to edit.
        /// </summary>
        public static RealTimeSeriesSettingsViewModel Create(
                RealTimeSummaryViewModel realTimeViewModel,
                RealTimeSeriesFactoryManager seriesFactoryManager, RealTimeSeriesCategorySettings category, 
                    bool onlyLayout)
        {
            return ViewModelSource.Factory(
                (RealTimeSummaryViewModel vm, RealTimeSeriesFactoryManager sfm, RealTimeSeriesCategorySettings c, bool ol) 
                    => new RealTimeSeriesSettingsViewModel(vm, sfm, c, ol))(realTimeViewModel, seriesFactoryManager, category, onlyLayout);
        }

        /// <summary>
        /// Non-null only when every item carries an equal description; the icon builder and
        /// GetItemTitle compare against it.
        /// </summary>
        public RealTimeItemDescription? ItemDescription =>
            this.GetProperty(this.items, nameof(ItemDescription), s => s.Description);

        /// <summary>
        /// Gives "&lt;Multiple series&gt;" when the item titles differ, and also when no items are
        /// set, because the combiner returns its default for a null or empty list.
        /// </summary>
        public virtual string? Title => this.GetProperty(this.items, nameof(Title), s => this.GetItemTitle(s, true),
            "<Multiple series>");

        public NameProvider NameProvider
        {
            get => this.nameProvider ?? NameProvider.Default;
            internal set => this.nameProvider = value;
        }

        public double? AveragingWindow => GetValueProperty(this.items, nameof(AveragingWindow),
            s => s.AccumulationSettings.AveragingWindow);

        /// <summary>
        /// The getter yields null when the items' actual colors differ. The setter compares the
        /// chosen color with each item's own default: if they match, it clears the stored color so
        /// the item follows its palette again, otherwise it stores the color's string form, which
        /// GetColor parses back with ColorConverter.
        /// </summary>
        public Color? Color
        {
            get => GetValueProperty(this.items, nameof(Color), s => s.ActualColor);
            set => SetValueProperty(this.items, nameof(Color), (s, v) =>
            {
                var currDefaultColor = this.GetDefaultColor(s);

                if (currDefaultColor != value)
                    s.Settings.Color = value.ToString();
                else
                    s.Settings.Color = null;
            }, value);
        }

        /// <summary>
        /// Each item's default is found with GetColor while ignoring the item's own color and index
        /// overrides.
        /// </summary>
        public Color DefaultColor => GetValueProperty(this.items, nameof(DefaultColor),
            s => this.GetDefaultColor(s)) ?? UnknownColor;

        public SeriesPresentationType? PresentationType
        {
            get => GetValueProperty(this.items, nameof(PresentationType), s => s.PresentationType);
            set => SetValueProperty(this.items, nameof(PresentationType), (s, v) => s.PresentationType = v, value);
        }

        public virtual bool PresentationTypeVisible { get; protected internal set; }

        public int? AxisOrder
        {
            get => GetValueProperty(this.items, nameof(this.AxisOrder), s => s.AxisOrder);
            set => SetValueProperty(this.items, nameof(AxisOrder), (s, v) => s.AxisOrder = v, value);
        }

        public AxisOrderItem[] AvailableAxisOrders { get; }

        public virtual bool AxisOrderVisible { get; protected internal set; }

        /// <summary>
        /// An item whose settings are not RealTimeSeriesSettings gives null, so mixing it with true
        /// or false items makes the combined value null. The setter leaves such items unchanged.
        /// </summary>
        public virtual bool? HideIfMatchingAvailable
        {
            get => GetValueProperty(this.items, nameof(HideIfMatchingAvailable),
                s => (s.Settings as RealTimeSeriesSettings)?.HideIfMatchingSeriesAvailable);
            set => SetValueProperty(this.items, nameof(HideIfMatchingAvailable), (s, v ) => 
            {
                if (s.Settings is RealTimeSeriesSettings seriesSettings)
                {
                    seriesSettings.HideIfMatchingSeriesAvailable = v;
                }
            }, value);
        }

        public virtual bool HideIfMatchingVisible { get; protected set; }

        public virtual SeriesPresentationTypeItem[] AvailablePresentationTypes { get; protected set; }


        public ValueSeriesPresentationStyle? ValueSeriesPresentationStyle
        {
            get => GetValueProperty(this.items, nameof(ValueSeriesPresentationStyle), s => s.ValueSeriesPresentationStyle);
            set => SetValueProperty(this.items, nameof(ValueSeriesPresentationStyle), (s, v) => s.ValueSeriesPresentationStyle = v, value);
        }

        public virtual bool ValueSeriesPresentationStyleVisible { get; protected set; }

        public virtual ValueSeriesPresentationStyleItem[] AvailablePresentationStyles { get; protected set; }

        public virtual RealTimeItemDescriptionItem[] AvailableSeriesDescriptions { get; protected set; }

        /// <summary>
        /// Deleting is offered only when a delete command has been assigned.
        /// </summary>
        public bool CanDelete => this.DeleteCommand != null;
        
        public ICommand AddCommand { get; internal set; }

        public ICommand CancelCommand { get; internal set; }

        public ICommand DeleteCommand { get; internal set; }

        public virtual CategoryItem[] AvailableCategories { get; protected set; }


        public IReadOnlyList<RealTimeItemViewModel>? Series => this.items;

        protected RealTimeSummaryViewModel SummaryViewModel { get; }

        /// <summary>
        /// The sequence is copied into an array once. The cache is cleared before the type lists
        /// are rebuilt, so the rebuild reads PresentationType, style and color from the new items
        /// and not from the old cache.
        /// </summary>
        public void SetSeries(IEnumerable<RealTimeItemViewModel>? value)
        {
            if (value != null)
            {
                this.items = value.ToArray();
                this.itemSettings = Array.ConvertAll(this.items, vm => vm.Settings);
            }
            else
            {
                this.items = null;
                this.itemSettings = null;
            }

            this.UpdateProperties();
            this.UpdateAvailableSeriesTypes(false);
        }

        protected UpdateHandle BeginUpdate()
        {
            return this.updateLock.BeginUpdate();
        }

        protected bool IsUpdating => this.updateLock.IsUpdating;

        /// <summary>
        /// Works out the presentation types and styles that every item supports, resets each item
        /// whose type or style is not supported to its default, sets the visibility flags and
        /// builds the icon items shown for each choice.
        /// </summary>
        protected void UpdateAvailableSeriesTypes(bool reset)
        {
            // Returns at once when already inside an update, for example when UpdateProperty below
            // raises a notification that reaches RaisePropertyChanged.
            if (this.IsUpdating)
                return;

            bool autoPresentationType = true;
            using (this.BeginUpdate())
            {
                bool axisOrderOk = true;
                bool presentationTypeVisible = false;

                // With no items, nothing is recomputed: the visibility flags and available lists
                // keep their previous values.
                if (items?.Length > 0)
                {
                    List<SeriesPresentationType> combinedTypes = new List<SeriesPresentationType>();
                    var combinedImplementedTypes = new List<SeriesPresentationType>();

                    List<ValueSeriesPresentationStyle> combinedStyles = new List<ValueSeriesPresentationStyle>();
                    bool presentationTypeUpdated = false;
                    bool presentationStyleUpdated = false;

                    bool first = true;

                    foreach (var item in items)
                    {
                        var s = item.Description;

                        if (s != null)
                        {
                            IReadOnlyList<SeriesPresentationType> availableTypes =
                                RealTimeSeriesCommon.GetAvailablePresentationTypes(s.ValueType, autoPresentationType);
                            IReadOnlyList<SeriesPresentationType> implementedTypes =
                                RealTimeSeriesCommon.GetAvailablePresentationTypes(s.ValueType, true);

                            // The type chooser is shown as soon as any one item supports more than
                            // one implemented type.
                            if (implementedTypes.Count > 1)
                            {
                                presentationTypeVisible = true;
                            }

                            // The first item seeds the combined lists and each later item removes
                            // entries it does not support, leaving the intersection. For example,
                            // {A, B} followed by {B, C} leaves {B}. The loops run backwards so
                            // RemoveAt does not shift entries still to be checked.
                            if (first)
                            {
                                combinedTypes.AddRange(availableTypes);
                                combinedImplementedTypes.AddRange(implementedTypes);
                            }
                            else
                            {
                                for (int i = combinedTypes.Count - 1; i >= 0; i--)
                                {
                                    if (!availableTypes.Contains(combinedTypes[i]))
                                    {
                                        combinedTypes.RemoveAt(i);
                                    }
                                }

                                for (int i = combinedImplementedTypes.Count - 1; i >= 0; i--)
                                {
                                    if (!implementedTypes.Contains(combinedImplementedTypes[i]))
                                    {
                                        combinedImplementedTypes.RemoveAt(i); // Intentionally not setting presentationTypesUpdated = true;
                                    }
                                }
                            }

                            // The check uses this item's own supported types, not the running
                            // intersection, so an item is only reset when its own type is invalid
                            // for its value type.
                            if (!availableTypes.Contains(item.PresentationType))
                            {
                                SeriesPresentationType defaultType = s.DefaultPresentationType;
                                if (item.PresentationType != defaultType)
                                {
                                    item.PresentationType = defaultType;
                                    presentationTypeUpdated = true;
                                }
                            }


                            // Styles depend on the item's presentation type, so they are read
                            // after that type may have been reset above.
                            IReadOnlyList<ValueSeriesPresentationStyle> styles =
                                RealTimeSeriesCommon.GetAvailablePresentationStyles(item.PresentationType,
                                        s.HasContinuousData, s.HasDiscreteData);

                            if (first)
                                combinedStyles.AddRange(styles);
                            else
                            {
                                for (int i = combinedStyles.Count - 1; i >= 0; i--)
                                {
                                    if (!styles.Contains(combinedStyles[i]))
                                    {
                                        combinedStyles.RemoveAt(i);
                                    }
                                }


                            }

                            // If the current style is not valid for the type, the style is reset
                            // to the default for that type and description.
                            if (!styles.Contains(item.ValueSeriesPresentationStyle))
                            {
                                ValueSeriesPresentationStyle defaultStyle =
                                    RealTimeSeriesCommon.GetDefaultStyle(item.PresentationType, s);

                                if (defaultStyle != item.ValueSeriesPresentationStyle)
                                {
                                    item.ValueSeriesPresentationStyle = defaultStyle;
                                    presentationStyleUpdated = true;
                                }
                            }

                            // A single discrete-style item is enough to hide the axis order choice
                            // for the whole selection.
                            if (item.ValueSeriesPresentationStyle ==
                                Presenters.ValueSeriesPresentationStyle.Discrete)
                            {
                                axisOrderOk = false;
                            }

                            // Items without a description are skipped entirely and do not clear
                            // the first-item flag, so the first item that has a description seeds
                            // the lists.
                            first = false;
                        }
                    }

                    this.AxisOrderVisible = axisOrderOk;
                    this.PresentationTypeVisible = presentationTypeVisible;

                    // UpdateProperty drops the cached combined value, so the reads below see the
                    // values after the resets. The lock stops the notifications from starting this
                    // method again.
                    if (presentationTypeUpdated)
                        UpdateProperty(nameof(PresentationType));

                    if (presentationStyleUpdated) UpdateProperty(nameof(ValueSeriesPresentationStyle));




                    // Mixed values fall back here so that the icons can still be drawn. These are
                    // a default type, Continuous, and red.
                    var presentationType = this.PresentationType.GetValueOrDefault();
                    var valueStyle = this.ValueSeriesPresentationStyle ?? Presenters.ValueSeriesPresentationStyle.Continuous;
                    // Null when the items' descriptions differ; GetDefaultStyle is then called
                    // with a null description.
                    var sd = this.ItemDescription;
                    var color = this.Color ?? Colors.Red;

                    // The icon for the currently selected type shows the current style. Every
                    // other type shows its own default style. For example, with Continuous selected on
                    // one type, a second type's icon uses GetDefaultStyle for that type.
                    AvailablePresentationTypes = combinedTypes.Select(t =>
                        new SeriesPresentationTypeItem(
                            new RealTimeSeriesIconInfo(t,
                                t == presentationType ? valueStyle : RealTimeSeriesCommon.GetDefaultStyle(t, sd), color),
                            t, combinedImplementedTypes.Contains(t))).ToArray();

                    // Every style icon is drawn with the current presentation type. All style
                    // items get true as their third argument, whereas type items pass whether the
                    // type is also in the implemented intersection.
                    AvailablePresentationStyles = combinedStyles.Select(t =>
                        new ValueSeriesPresentationStyleItem(
                            new RealTimeSeriesIconInfo(presentationType, t, color), t, true)).ToArray();
                }
            }
        }

        /// <summary>
        /// After the base notification, changes to the type, style or color rebuild the icon lists,
        /// because the icons show those values. Changes raised during a rebuild are ignored.
        /// </summary>
        protected override void RaisePropertyChanged(PropertyType propertyType, [CallerMemberName] string memberName = "")
        {
            base.RaisePropertyChanged(propertyType, memberName);

            if (!this.IsUpdating)
            {
                switch (memberName)
                {
                    case nameof(this.PresentationType):
                    case nameof(this.ValueSeriesPresentationStyle):
                    case nameof(this.Color):
                        this.UpdateAvailableSeriesTypes(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Removing the entry makes the next read recombine the value from the items instead of
        /// returning the stale cached value.
        /// </summary>
        protected void UpdateProperty(string propertyName)
        {
            properties.Remove(propertyName);
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Shows the hide-if-matching option only in layout-only mode and only when at least one
        /// item has a non-empty set of matching profiler series. It then empties the whole cache
        /// and raises change notification for all properties through the DevExpress POCO extension.
        /// </summary>
        private void UpdateProperties()
        {
            var hideVisible = false;
            if (this.onlyLayout && this.items != null)
            {
                foreach (var item in this.items)
                {
                    
                    if (!item.Description.MatchingProfilerSeries.IsEmpty)
                    {
                        hideVisible = true;
                        break;
                    }
                } 
            }

            this.HideIfMatchingVisible = hideVisible;

            this.properties.Clear();
            POCOViewModelExtensions.RaisePropertiesChanged(this);
        }

        /// <summary>
        /// Resolves a color in this order: the item's explicit color string unless defaults are
        /// requested; UnknownColor without a description; a palette based on the group's color, or
        /// the description's own palette; then the item's color index, or the description's default
        /// index, looked up in that palette. If any piece is missing the result is UnknownColor.
        /// </summary>
        protected Color? GetColor(RealTimeItemViewModel itemVM, bool useDefaultColor)
        {
            if (!useDefaultColor && !String.IsNullOrEmpty(itemVM.Settings.Color))
                return (Color?)ColorConverter.ConvertFromString(itemVM.Settings.Color);

            var desc = itemVM.Description;
            if (desc is null) return UnknownColor;

            RealTimeColorPalette? palette = null;
            RealTimeSeriesDescription? seriesDescription = desc as RealTimeSeriesDescription;
            RealTimeColorPalette? groupPalette = seriesDescription != null ? PaletteProvider.GetPalette(seriesDescription.Group?.ColorPaletteKey) : null;
            // A series in a group with a palette takes one base color from the group palette and
            // derives its own palette from it through the group.
            if (groupPalette != null)
            {
                var groupSettings = this.GetCurrentGroup(seriesDescription!.Group!);

                int? colorIndex;
                if (groupSettings != null)
                {
                    // For a group in the snapshot, its stored color index wins and the series'
                    // default index is the fallback.
                    colorIndex = groupSettings.ColorIndex ?? seriesDescription.DefaultColorIndex;
                }
                else
                {
                    // For a group missing from the snapshot, the index is obtained from the
                    // summary view model.
                    colorIndex = this.SummaryViewModel.GetNewColorIndex(seriesDescription);
                }

                if (colorIndex != null)
                {
                    Color colors = groupPalette.GetColor(colorIndex.Value); ;
                    palette = seriesDescription!.Group!.GetColorPalette(colors);
                }
            }
            else
            {
                palette = PaletteProvider.GetPalette(desc.ColorPaletteKey);
            }

            // The item's own color index counts only when defaults are not requested; otherwise
            // the description's default index is used.
            var index = !useDefaultColor && itemVM.Settings.ColorIndex.HasValue
                ? itemVM.Settings.ColorIndex
                : desc.DefaultColorIndex;

            if (palette != null && index != null) 
                return palette.GetColor(index.Value);
            
            return UnknownColor;
        }

        private Color? GetDefaultColor(RealTimeItemViewModel vm)
        {
            return this.GetColor(vm, true);
        }

        /// <summary>
        /// Returns null both when the key is missing from the construction-time snapshot and when
        /// the snapshot stored null for that key.
        /// </summary>
        protected RealTimeSeriesGroup? GetCurrentGroup(RealTimeGroupDescription groupDescription)
        {
            currGroups.TryGetValue(groupDescription.FullItemKey, out RealTimeSeriesGroup? group);
            return group;
        }

        protected string GetItemTitle(RealTimeItemViewModel itemVM,
            bool includeFullName)
        {
            return this.GetItemTitle(itemVM.Description, itemVM.AccumulationSettings, includeFullName);
        }

        protected string GetItemTitle(RealTimeItemDescription? itemDescription,
            bool includeFullName)
        {
            return this.GetItemTitle(itemDescription, null, includeFullName);
        }

        /// <summary>
        /// Returns an empty string for a null description. With includeFullName and a grouped
        /// series it gives "GroupTitle (SeriesName)", where the group title is built by this same
        /// method with the same accumulation settings.
        /// </summary>
        protected string GetItemTitle(RealTimeItemDescription? itemDescription,
            AccumulationSettings? accumulationSettings,
            bool includeFullName)
        {

            if (itemDescription != null)
            {
                if (includeFullName)
                {
                    if (itemDescription is RealTimeSeriesDescription seriesDescr &&
                        seriesDescr.Group != null)
                    {
                        return string.Format("{0} ({1})", this.GetItemTitle(seriesDescr.Group!, accumulationSettings, true),
                            itemDescription.Name);
                    }
                }

                // The edited presentation type applies only when this description equals the one
                // shared by all edited items and the items agree on a type; otherwise the
                // description's default type is used.
                SeriesPresentationType t = (itemDescription == this.ItemDescription) && this.PresentationType.HasValue ?
                    this.PresentationType.Value : itemDescription.DefaultPresentationType;
                return RealTimeSeriesCommon.GetTimeUnitText(itemDescription.Name, itemDescription.NamePerTimeUnit, GaltaVan.Util.RelateTimeNameType.SubTypeAfter,
                        t, itemDescription.ValueType, accumulationSettings);
            }
            return string.Empty;
        }

        /// <summary>
        /// Cached combining read for getters that return a plain struct; the boxed nullable result,
        /// including null, is stored under the property name.
        /// </summary>
        private T? GetValueProperty<TSettings, T>(IReadOnlyList<TSettings>? settingsList, string propertyName,
            Func<TSettings, T> getter, T? defaultValue = null)
            where TSettings : class
            where T : struct
        {
            if (this.properties.TryGetValue(propertyName, out object valueObj))
            {
                // Unboxing a stored null into T? gives null, so a cached mixed value comes back as
                // null.
                return (T?)valueObj;
            }

            T? value = this.GetCombinedValueProperty(settingsList, getter, defaultValue);
            this.properties[propertyName] = value!;
            return value;
        }

        /// <summary>
        /// Same as the overload above, for getters that already return a nullable struct.
        /// </summary>
        private T? GetValueProperty<TSettings, T>(IReadOnlyList<TSettings>? settingsList, string propertyName,
            Func<TSettings, T?> getter, T? defaultValue = null)
            where TSettings : class
            where T : struct
        {
            if (this.properties.TryGetValue(propertyName, out object valueObj))
            {
                return (T?)valueObj;
            }

            T? value = this.GetCombinedValueProperty(settingsList, getter, defaultValue);
            this.properties[propertyName] = value!;
            return value;
        }

        /// <summary>
        /// Cached combining read for reference-type values, compared with object.Equals.
        /// </summary>
        private T? GetProperty<TSettings, T>(IReadOnlyList<TSettings>? settingsList, string propertyName,
            Func<TSettings, T?> getter, T? defaultValue = null)
            where TSettings : class
            where T : class
        {
            if (this.properties.TryGetValue(propertyName, out object valueObj))
            {
                return (T?)valueObj;
            }

            T? value = this.GetCombinedProperty(settingsList, getter, defaultValue);
            this.properties[propertyName] = value;
            return value;
        }

        /// <summary>
        /// Takes the value from the first non-null entry and returns defaultValue as soon as a
        /// later non-null entry differs; null entries are skipped. A null or empty list also gives
        /// defaultValue. For example, "A","A" gives "A" and "A","B" gives the default.
        /// </summary>
        private T? GetCombinedProperty<TSettings, T>(IReadOnlyList<TSettings>? settingsList,
            Func<TSettings, T?> getter, T? defaultValue = null)
            where TSettings : class
            where T : class
        {
            if (settingsList != null && settingsList.Count > 0)
            {
                T? value = default;
                // The flag is true once a first value has been taken.
                bool first = false;
                for (int i = 0; i < settingsList.Count; i++)
                {
                    var settings = settingsList[i];

                    if (settings != null)
                    {
                        if (!first)
                        {
                            value = getter(settings);
                            first = true;
                        }
                        else if (!Equals(value, getter(settings)))
                        {
                            return defaultValue;
                        }
                    }
                }

                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Plain-struct version: each getter result is compared with value.Equals, so a result
        /// never counts as mixed through nulls.
        /// </summary>
        private T? GetCombinedValueProperty<TSettings, T>(IReadOnlyList<TSettings>? settingsList,
            Func<TSettings, T> getter, T? defaultValue = null)
            where TSettings : class
            where T : struct
        {
            if (settingsList != null && settingsList.Count > 0)
            {
                T value = default;
                bool first = false;
                for (int i = 0; i < settingsList.Count; i++)
                {
                    var settings = settingsList[i];

                    if (settings != null)
                    {
                        if (!first)
                        {
                            value = getter(settings);
                            first = true;
                        }
                        else if (!value.Equals(getter(settings)))
                        {
                            return defaultValue;
                        }
                    }
                }

                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Nullable version: object.Equals treats two nulls as equal, so items that all give null
        /// combine to null and not to the default.
        /// </summary>
        private T? GetCombinedValueProperty<TSettings, T>(IReadOnlyList<TSettings>? settingsList,
            Func<TSettings, T?> getter, T? defaultValue = null)
            where TSettings : class
            where T : struct
        {
            if (settingsList != null && settingsList.Count > 0)
            {
                T? value = default;
                bool first = false;
                for (int i = 0; i < settingsList.Count; i++)
                {
                    var settings = settingsList[i];

                    if (settings != null)
                    {
                        if (!first)
                        {
                            value = getter(settings);
                            first = true;
                        }
                        else if (!Equals(value, getter(settings)))
                        {
                            return defaultValue;
                        }
                    }
                }

                return value;
            }

            return defaultValue;
        }

        private void SetProperty<TSettings, T>(IReadOnlyList<TSettings>? settingsList,
            string propertyName, Action<TSettings, T> setter, T? value, bool updateProperty = true)
            where TSettings : class
            where T : class
        {
            if (this.properties.TryGetValue(propertyName, out object valueObj))
            {
                T propValue = (T)valueObj;
                if (Equals(value, propValue))
                {
                    return;
                }
            }

            if (value != null && settingsList != null && setter != null)
            {
                foreach (var item in settingsList)
                {
                    if (item != null)
                        setter(item, value);
                }

                if (updateProperty)
                    this.UpdateProperty(propertyName);
                else
                    this.properties[propertyName] = value;
            }
            else
            {
                this.properties[propertyName] = value!;
            }

            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Writes a struct value into every non-null item, unless the cache already holds an equal
        /// value. A null value writes nothing into the items and only caches null, so the getter
        /// reports mixed until the cache is invalidated.
        /// </summary>
        private void SetValueProperty<TSettings, T>(IReadOnlyList<TSettings>? settingsList,
            string propertyName, Action<TSettings, T> setter, T? value, bool updateProperty = true)
            where TSettings : class
            where T : struct
        {
            if (this.properties.TryGetValue(propertyName, out object valueObj))
            {
                // Both sides are boxed, so a null value matches a cached null and the call returns
                // without notifying.
                if (Equals(value, valueObj))
                {
                    return;
                }
            }

            if (value != null && settingsList != null && setter != null)
            {
                foreach (var item in settingsList)
                {
                    if (item != null)
                        setter(item, value.Value);
                }

                // On the write path the cache entry is dropped and notified through
                // UpdateProperty, so the next read recombines from the items that were just
                // written.
                if (updateProperty)
                    this.UpdateProperty(propertyName);
            }
            else
            {
                this.properties[propertyName] = value!;
            }

            // The notification is raised on both paths, so a change to the type, style or color
            // also triggers the icon rebuild in RaisePropertyChanged.
            RaisePropertyChanged(propertyName);
        }
    }
}
