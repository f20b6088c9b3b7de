/*
 * Provides the shared base for real-time series and group view models. It wraps an item's
 * description, its editable settings and its category, and turns changes to those settings into
 * property-change notifications for the view. Subclasses supply inclusion, axis order,
 * presentation and accumulation behavior. This base resolves and caches the display color, keeps
 * the parent link to a group, and exposes the latest values as up to eight string slots. The
 * settings subscription made in the constructor lasts until Dispose removes it, and the color
 * cache must be cleared whenever a color input changes so ActualColor is recomputed.
 */
using DevExpress.Mvvm;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public abstract class RealTimeItemViewModel : ObservableBase, IDisposable
    {
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.Profiler.RealTime.ViewModels.RealTimeItemViewModel");
        private RealTimeGroupViewModel group;
        /// <summary>
        /// Cache for ActualColor; null means it is resolved again on the next read.
        /// </summary>
        private Color? actualColor;
        private bool disposed = false;
        private AccumulationSettings accumulationSettings;
        private AccumulationSettings recentDataAccumulationSettings;
        private SeriesValue[] values;

        /// <summary>
        /// RetrieveColor runs before anything reads ActualColor, and UpdateAccumulationSettings is
        /// a virtual call that runs before any subclass constructor body.
        /// </summary>
        protected RealTimeItemViewModel(RealTimeItemDescription description, RealTimeItemSettings settings, RealTimeSeriesCategorySettings category)
        {
            this.Description = description;
            this.Settings = settings;
            this.Category = category;
            this.RetrieveColor();

            this.Settings.PropertyChanged += this.Settings_PropertyChanged;
            this.accumulationSettings = new AccumulationSettings();
            this.UpdateAccumulationSettings();
        }

        public abstract bool? IsIncluded { get; set; }

        public abstract int? AxisOrder { get; set; }

        public abstract SeriesPresentationType PresentationType { get; set; }

        public abstract ValueSeriesPresentationStyle ValueSeriesPresentationStyle { get; set; }

        public RealTimeSeriesCategorySettings Category { get; }

        public RealTimeItemDescription Description { get; }

        public RealTimeItemSettings Settings { get; }

        /// <summary>
        /// Explicit color parsed from Settings.Color; null when the setting is empty or cannot be
        /// parsed.
        /// </summary>
        public Color? Color { get; private set; }

        public virtual Color ActualColor
        {
            get
            {
                // Resolution order: explicit Color, then a palette from the group description
                // keyed by the group's color, then the provider's palette for ColorPaletteKey,
                // then red. Example: with ColorIndex unset and DefaultColorIndex 3, entry 3 of the
                // chosen palette is used; with both unset, entry 0.
                if (this.actualColor == null)
                {
                    if (this.Color != null)
                    {
                        this.actualColor = this.Color.Value;
                    }
                    else
                    {
                        int index = this.Settings.ColorIndex ?? this.Description.DefaultColorIndex ?? 0;
                        var palette = this.Group != null ? this.Group.Description.GetColorPalette(this.Group.ActualColor) : null;

                        if (palette == null)
                        {
                            palette = this.PaletteProvider.GetPalette(this.Description.ColorPaletteKey);
                        }

                        if (palette != null)
                        {
                            this.actualColor = palette.GetColor(index);
                        }
                        else
                        {
                            this.actualColor = Colors.Red;
                        }
                    }
                }
                return this.actualColor.Value;
            }
        }

        public object ItemId
        {
            get { return this; }
        }

        public object ParentItemId
        {
            get
            {
                // Yields the group only when UseGroupAsParent is set and a group is assigned;
                // otherwise an empty string.
                if ( !UseGroupAsParent || this.Group == null)
                    return "";

                return this.Group;
            }
        }

        public bool UseGroupAsParent
        {
            get;
            internal set;
        }

        public RealTimeGroupViewModel Group
        {
            get { return this.group; }
            internal set
            {
                // Reference comparison, so assigning the same group again does nothing; null can
                // always be assigned.
                if ((object)this.group != (object)value)
                {
                    if (value != null)
                    {
                        // A group is accepted only if its description's FullItemKey equals that of
                        // this item's GroupDescription; a missing side compares as null, so an
                        // item without a series description rejects any group whose key is not
                        // null.
                        if (value.Description?.FullItemKey != this.GroupDescription?.FullItemKey)
                        {
                            throw new InvalidOperationException("Group and GroupDescription must match if Group is assigned.");
                        }
                    }

                    this.group = value;
                }
            }
        }

        public RealTimeGroupDescription GroupDescription
        {
            // Only series descriptions carry a group; for any other description this is null.
            get { return (this.Description as RealTimeSeriesDescription)?.Group; }
        }

        protected virtual void OnGroupDescriptionChanged()
        {
        }

        /// <summary>
        /// Child series of a group; RealTimeGroupViewModel aggregates over this list and listens
        /// for its changes.
        /// </summary>
        public BulkObservableCollection<RealTimeSeriesViewModel> ChildItems { get; } = new BulkObservableCollection<RealTimeSeriesViewModel>();

        public IRealTimeColorPaletterProvider PaletteProvider { get; internal set; } = RealTimeColorPaletteProvider.Default;


        public bool IsGroupedItem
        {
            get { return this.Group != null; }
        }

        public bool IsVisible { get; internal set; }

        public virtual string LabelText { get; protected internal set; }

        public RealTimeSeriesIconInfo IconInfo
        {
            get
            {
                return new RealTimeSeriesIconInfo(this.PresentationType, this.ValueSeriesPresentationStyle, this.ActualColor);
            }
        }


        public AccumulationSettings AccumulationSettings
        {
            get { return this.accumulationSettings; }
            protected set
            {
                if ((object)this.accumulationSettings != (object)value)
                {
                    // Null is replaced by a new instance, so the property is not null after
                    // construction; the change check is by reference.
                    this.accumulationSettings = value ?? new AccumulationSettings();
                    this.RaisePropertyChanged(nameof(this.AccumulationSettings));
                }
            }
        }

        public AccumulationSettings RecentDataAccumulationSettings
        {
            get { return this.recentDataAccumulationSettings; }
        }

        public DelegateCommand<object> ShowSettingsCommand
        {
            get; internal set;
        }

        public virtual AccumulationSettings DefaultAccumulationSettings { get; protected internal set; }

        public virtual AccumulationSettings DefaultRecentDataAccumulationSettings { get; protected internal set; }

        protected void OnDefaultAccumulationSettingsChanged()
        {
            // Re-chooses the effective settings through the subclass's UpdateAccumulationSettings.
            this.UpdateAccumulationSettings();
        }

        protected virtual void OnSettingsPropertyChanged(string propertyName)
        {

        }

        protected abstract void UpdateAccumulationSettings();

        private void RetrieveColor()
        {
            // A failed parse is logged and leaves Color null, so ActualColor falls back to a
            // palette instead of throwing.
            if (!String.IsNullOrEmpty(this.Settings.Color))
            {
                try
                {
                    this.Color = (Color)ColorConverter.ConvertFromString(this.Settings.Color);
                }
                catch (Exception ex)
                {
                    DbgLogger.Error("Failed to retrieve Color from Settings.", ex);
                    this.Color = null;
                }
            }
            else
            {
                this.Color = null;
            }
        }

        internal void UpdateColor()
        {
            // Clearing the cache makes the next ActualColor read resolve the color again, for
            // instance after the group's color changes.
            this.actualColor = null;
            this.RaisePropertyChanged(nameof(this.ActualColor));
        }

        protected override void RaisePropertyChanged(PropertyType propertyType, [CallerMemberName] string memberName = "")
        {
            base.RaisePropertyChanged(propertyType, memberName);

            // IconInfo is derived from these three properties, so each of their notifications also
            // announces IconInfo; IconInfo is not a case here, so its own notification goes no
            // further.
            switch (memberName)
            {
                case nameof(this.PresentationType):
                case nameof(this.ValueSeriesPresentationStyle):
                case nameof(this.ActualColor):
                    this.RaisePropertyChanged(nameof(this.IconInfo));
                    break;
            }
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The item's own properties share these names, so the same name is raised again on
                // the item.
                case nameof(RealTimeItemSettings.PresentationType):
                case nameof(RealTimeItemSettings.ValueSeriesPresentationStyle):
                    this.RaisePropertyChanged(e.PropertyName);
                    break;
                // An index change only invalidates the cache; a Color change also re-parses the
                // explicit color before invalidating.
                case nameof(RealTimeItemSettings.ColorIndex):
                    this.actualColor = null;
                    this.RaisePropertyChanged(nameof(this.ActualColor));
                    break;
                case nameof(RealTimeItemSettings.Color):
                    this.actualColor = null;
                    this.RetrieveColor();
                    this.RaisePropertyChanged(nameof(this.ActualColor));
                    break;
                case nameof(RealTimeItemSettings.OverrideAccumulationSettings):
                case nameof(RealTimeItemSettings.AccumulationSettings):
                    this.RaisePropertyChanged(nameof(this.AccumulationSettings));
                    break;
            }

            // Runs for every settings change after the cases above so subclasses can react; the
            // group view model uses it to refresh its children on color changes.
            this.OnSettingsPropertyChanged(e.PropertyName);
        }

        internal void NotifyGroupExpandChange()
        {
            this.RaisePropertyChanged(nameof(this.IsVisible));
        }

        public virtual void Dispose()
        {
            if (!this.disposed)
            {
                // Unsubscribing stops the settings object calling back into a disposed item; the
                // flag makes later calls no-ops, and assigning null swaps in a fresh
                // AccumulationSettings and raises a change.
                this.Settings.PropertyChanged -= this.Settings_PropertyChanged;
                this.AccumulationSettings = null;
                this.disposed = true;
            }
        }

        internal virtual void UpdateLabelText()
        {
        }

        public SeriesValue[] Values
        {
            get { return this.values; }
            internal set
            {
                // Reference comparison: writing the same array instance again raises no
                // notification even if its contents changed.
                if (this.values != value)
                {
                    this.values = value;
                    this.RaisePropertyChanged(nameof(this.Values));
                }
            }
        }

        public string Value0
        {
            // The ValueN slots expose the text of the first eight entries. Example: a
            // three-element array gives text for Value0 to Value2 and null for Value3 to Value7; a
            // null array gives null for all.
            get { return (this.values?.Length > 0) ? this.values[0].Value : null; }
        }

        public string Value1
        {
            get { return (this.values?.Length > 1) ? this.values[1].Value : null; }
        }

        public string Value2
        {
            get { return (this.values?.Length > 2) ? this.values[2].Value : null; }
        }

        public string Value3
        {
            get { return (this.values?.Length > 3) ? this.values[3].Value : null; }
        }

        public string Value4
        {
            get { return (this.values?.Length > 4) ? this.values[4].Value : null; }
        }

        public string Value5
        {
            get { return (this.values?.Length > 5) ? this.values[5].Value : null; }
        }

        public string Value6
        {
            get { return (this.values?.Length > 6) ? this.values[6].Value : null; }
        }

        public string Value7
        {
            get { return (this.values?.Length > 7) ? this.values[7].Value : null; }
        }
    }
}
