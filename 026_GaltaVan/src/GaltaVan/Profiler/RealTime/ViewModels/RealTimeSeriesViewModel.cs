/*
 * Holds one real-time series across several sources. UpdateFromSettings builds one presentation
 * series per source and hands them to SetSeries. SetSeries moves the series into the series
 * updater, subscribes to their DataUpdated events and keeps a Values array of formatted strings
 * whose slots line up with the sources. The first source's series is the primary series, and the
 * other slots are sampled at the primary series' latest timestamp. Label text is rebuilt whenever
 * the naming, accumulation, group or value availability changes. SeriesValue holds one formatted
 * string and raises a change notification only when that string changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq.Expressions;
using System.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.MemProfiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.ViewModels;
using GaltaVan.Util;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public class RealTimeSeriesViewModel : RealTimeItemViewModel
    {
        /// <summary>
        /// Instances come from Create, which uses the POCO ViewModelSource so that virtual
        /// properties raise notifications and the On...Changed methods run. The handler is built
        /// once here, so SetSeries can add and remove the same delegate instance. It wraps
        /// Series_DataUpdated through the sync context that is current at construction.
        /// </summary>
        protected RealTimeSeriesViewModel(RealTimeSeriesDescription seriesDescription, RealTimeSeriesSettings settings,
            RealTimeSeriesCategorySettings category) : base(seriesDescription, settings, category)
        {
            ArgumentChecker.NotNull(seriesDescription, nameof(seriesDescription));
            ArgumentChecker.NotNull(settings, nameof(settings));

            var synchContext = SyncContextEx.Current;
            dataChangedHandler = synchContext.CreateEventHandler(this.Series_DataUpdated);

            // The description and the settings must name the same factory id and item key;
            // otherwise an ArgumentException is thrown after the base constructor has already run.
            if (seriesDescription.Factory.Id != settings.FactoryId || seriesDescription.ItemKey != settings.ItemKey)
            {
                throw new ArgumentException("seriesFactory does not match settings.");
            }

            this.UpdateLabelText();
            // Values starts as an empty array, never null, so Series_DataUpdated can check its
            // length before the first SetSeries.
            this.Values = ArrayUtilities<SeriesValue>.Empty;
        }
        
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-" + nameof(GaltaVan) + "." +
                                                                            nameof(Profiler) + "." +
                                                                            nameof(RealTime) + "." +
                                                                            nameof(ViewModels) + "." +
                                                                            nameof(RealTimeSeriesViewModel));

        #region Settings
        /// <summary>
        /// A null IsIncluded in the settings means the description default applies. The setter
        /// compares against that effective value, so with DefaultIncluded true and no setting,
        /// assigning true writes nothing and the setting stays null.
        /// </summary>
        public override bool? IsIncluded
        {
            get => this.SeriesSettings.IsIncluded ?? this.SeriesDescription.DefaultIncluded;
            set
            {
                if (value != this.IsIncluded)
                {
                    this.SeriesSettings.IsIncluded = value;
                }
            }
        }

        /// <summary>
        /// Turns settings changes into view-model notifications; IconInfo depends on both the
        /// presentation type and the presentation style.
        /// </summary>
        protected override void OnSettingsPropertyChanged(string? propertyName)
        {
            base.OnSettingsPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(this.Settings.PresentationType):
                    this.RaisePropertyChanged(nameof(this.PresentationType));
                    this.RaisePropertyChanged(nameof(this.IconInfo));
                    break;
                case nameof(this.Settings.ValueSeriesPresentationStyle):
                    this.RaisePropertyChanged(nameof(this.ValueSeriesPresentationStyle));
                    this.RaisePropertyChanged(nameof(this.IconInfo));
                    break;
            }
        }

        /// <summary>
        /// Builds the expression (sd, s, c) =&gt; new RealTimeSeriesViewModel(sd, s, c) by hand,
        /// using the non-public constructor found by reflection. ViewModelSource.Factory reads this
        /// new-expression to build the generated subclass, and the returned delegate is invoked at
        /// once.
        /// </summary>
        public static RealTimeSeriesViewModel Create(RealTimeSeriesDescription seriesDescription,
            RealTimeSeriesSettings settings, RealTimeSeriesCategorySettings category)
        {
            var descriptionParam = Expression.Parameter(typeof(RealTimeSeriesDescription), "sd");
            var settingsParam = Expression.Parameter(typeof(RealTimeSeriesSettings), "s");
            var categoryParam = Expression.Parameter(typeof(RealTimeSeriesCategorySettings), "c");
            return ViewModelSource.Factory(
                Expression.Lambda<Func<RealTimeSeriesDescription, RealTimeSeriesSettings, RealTimeSeriesCategorySettings, RealTimeSeriesViewModel>>
                (
                    Expression.New(typeof(RealTimeSeriesViewModel).GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, 
                    Type.DefaultBinder, new Type[] {typeof(RealTimeSeriesDescription), typeof(RealTimeSeriesSettings), typeof(RealTimeSeriesCategorySettings)}, null), descriptionParam, settingsParam, categoryParam), descriptionParam, settingsParam, categoryParam
                )).Invoke(seriesDescription, settings, category);
        }
        
        public RealTimeSeriesDescription SeriesDescription => (RealTimeSeriesDescription) this.Description;
        public RealTimeSeriesSettings SeriesSettings => (RealTimeSeriesSettings) this.Settings;

        public bool IsAvailable => true;

        /// <summary>
        /// The updater that currently holds this.series; SetSeries needs it to remove those series
        /// before switching to a new updater.
        /// </summary>
        private RealTimeSeriesUpdater? currSeriesUpdater;

        private EventHandler? dataChangedHandler;

        /// <summary>
        /// When true, each slot is sampled at its source's end time measured from the source's
        /// origin, not at the latest sample.
        /// </summary>
        private bool useEndTime;

        /// <summary>
        /// Index-aligned with sources: element i came from sources[i] and is null when no series
        /// exists for that source.
        /// </summary>
        private ReadOnlyCollection<RealTimeSeries>? series = ArrayUtilities<RealTimeSeries>.EmptyCollection;

        private IReadOnlyList<RealTimeSourceViewModel>? sources = ArrayUtilities<RealTimeSourceViewModel>.EmptyCollection;

        private IReadOnlyList<double>? timeMarkers;
        
        /// <summary>
        /// Per-slot timestamps; when present, slot i is sampled at timeMarkers[i]. The check is by
        /// reference, so changing the contents of the same list and assigning it again does not
        /// refresh the values.
        /// </summary>
        internal IReadOnlyList<double>? TimeMarkers
        {
            get => this.timeMarkers;
            set {
                if (!ReferenceEquals(this.timeMarkers, value))
                {
                    this.timeMarkers = value;
                    this.UpdateAllSeriesValues();
                }
            }               
        }
        
        /// <summary>
        /// True when at least one slot has a timed series. The generated change callback,
        /// OnHasAnyValueChanged, adds or removes the trailing colon on the label.
        /// </summary>
        public virtual bool HasAnyValue { get; protected set; }

        private bool showRecent;
        
        protected void OnHasAnyValueChanged()
        {
            this.UpdateLabelText(); 
        }

        public override SeriesPresentationType PresentationType
        {
            get => this.SeriesSettings.PresentationType;
            set
            {
                if (this.SeriesSettings.PresentationType != value)
                {
                    this.SeriesSettings.PresentationType = value;
                    this.RaisePropertyChanged(nameof(this.PresentationType));
                }
            }
        }

        protected override void UpdateAccumulationSettings()
        {
            // Precedence is the series' own override, then the group's settings, then the default.
            // The conditional binds looser than ??, so the fallback to the default applies only to
            // the group branch.
            this.AccumulationSettings = this.SeriesSettings.OverrideAccumulationSettings 
                ? this.SeriesSettings.AccumulationSettings : this.Group?.AccumulationSettings ?? this.DefaultAccumulationSettings;

            this.UpdateLabelText();
        }

        public override int? AxisOrder
        {
            // Null for the EventLine style, which needs no axis; otherwise the stored order or the
            // description default. The setter compares against the stored value, not this
            // effective one.
            get => this.NeedAxis ? this.SeriesSettings.AxisOrder ?? this.SeriesDescription.DefaultAxisOrder : (int?) null;
            set
            {
                if (this.SeriesSettings.AxisOrder != value)
                { 
                    this.SeriesSettings.AxisOrder = value;
                    this.RaisePropertyChanged(nameof(this.AxisOrder));
                }
            }
        }

        private bool NeedAxis => this.Settings.ValueSeriesPresentationStyle != ValueSeriesPresentationStyle.EventLine;
        
        public override ValueSeriesPresentationStyle ValueSeriesPresentationStyle
        {
            get => this.SeriesSettings.ValueSeriesPresentationStyle;
            set
            {
                if (this.SeriesSettings.ValueSeriesPresentationStyle != value)
                {
                    this.SeriesSettings.ValueSeriesPresentationStyle = value;
                    this.RaisePropertyChanged(nameof(this.ValueSeriesPresentationStyle));
                }
            }
        }


        /// <summary>
        /// For each resolved source, the description's factory creates raw series, and the
        /// presentation factory wraps them into the presentation series kept at that source's
        /// index. Unresolved sources get a warning issue and a null slot. With no updater, every
        /// slot stays null. The index stays aligned with sources, so Values[i] always describes
        /// sources[i].
        /// </summary>
        public void UpdateFromSettings(IReadOnlyList<RealTimeSourceViewModel> sources,
            RealTimePresentationSeriesFactory presentationSeriesFactory, 
            RealTimeSeriesUpdater? seriesUpdater, bool useEndTime, bool showRecent)
        {
            this.showRecent = showRecent;
            this.UpdateLabelText();
            this.useEndTime = useEndTime;
            var issues = new List<RealTimeSeriesIssue>();
            var factory = this.Description.Factory;
            var unpresentedSeries = new RealTimeSeries[sources.Count];
            TimedRealTimeSeriesBase? primarySeries = null;
            try
            {
                if (seriesUpdater != null)
                {
                    int seriesIndex = 0;
                    bool isFirst = true;
                    foreach (var viewSource in sources)
                    {
                        var source = viewSource.Source;
                        if (source.IsResolved)
                        {
                            bool discrete = !this.Description.HasContinuousData;

                            var series = factory.CreateSeries(source, this.Settings.ItemKey,
                                discrete);
                            if (series != null)
                            {
                                try
                                {
                                    var seriesPresentationSettings = new SeriesPresentationSettings(this,
                                        viewSource.ResolvedTimeOffsets, showRecent, discrete);
                                    var newSeries = presentationSeriesFactory.CreatePresentationSeries 
                                        (series, this.SeriesDescription, seriesPresentationSettings);
                                    if (newSeries != null)
                                    {
                                        unpresentedSeries[seriesIndex] = newSeries;
                                    }

                                    // Only the first source can supply the primary series, and
                                    // only if its series is a TimedRealTimeSeriesBase. If the
                                    // first source is unresolved, isFirst is still cleared, so
                                    // PrimarySeries ends up null.
                                    if (isFirst)
                                    {
                                        primarySeries = newSeries as TimedRealTimeSeriesBase;
                                    }
                                }
                                finally
                                {
                                    // The raw series from the factory are released whether or not
                                    // wrapping succeeded.
                                    foreach (var s in series)
                                    {
                                        s.Release();
                                    }
                                }
                            }
                        }
                        else
                        {                            
                            issues.Add(new RealTimeSeriesIssue( RealTimeSeriesIssueLevel.Warning, "M",
                                0));
                        }

                        ++seriesIndex;
                        isFirst = false;
                    }
                }

                // This must come before SetSeries, because SetSeries computes each slot's value
                // and those computations read PrimarySeries.
                this.PrimarySeries = primarySeries;
                this.SetSeries(sources, new ReadOnlyCollection<RealTimeSeries>(unpresentedSeries), 
                    seriesUpdater);
            }
            catch (Exception)
            {
                // On failure, an all-null collection of the same length is installed, so Values
                // and the slot indices still match sources; then the exception is rethrown.
                this.SetSeries(sources, new ReadOnlyCollection<RealTimeSeries>(new TimedRealTimeSeries<double>[sources.Count]), 
                    seriesUpdater);
                throw;
            }
            finally
            {
                // Each created presentation series is released here on both the success path and
                // the failure path, after SetSeries has been called.
                foreach (var s in unpresentedSeries)
                {
                    s?.Release();
                }
            }
        }
        
        /// <summary>
        /// With UseFullName and a group, the label is the group's time-unit text with the series
        /// name in parentheses, as in "G (S)"; otherwise it is the series' own time-unit text. A
        /// trailing colon is added when HasAnyValue is true.
        /// </summary>
        internal override void UpdateLabelText()
        {
            var seriesDescription = this.SeriesDescription;
            
            string? labelText;
            if (this.UseFullName && this.GroupDescription != null)
            {
                var groupDescription = this.GroupDescription;
                labelText = RealTimeSeriesCommon.GetTimeUnitText(groupDescription.Name,
                    groupDescription.NamePerTimeUnit, RelateTimeNameType.Graph, this.PresentationType,
                    seriesDescription.ValueType, this.AccumulationSettings, this.showRecent);

                labelText = string.Format("{0} ({1})", labelText, seriesDescription.Name);
            }
            else
            {
                labelText = RealTimeSeriesCommon.GetTimeUnitText(seriesDescription.Name, seriesDescription.NamePerTimeUnit,
                    RelateTimeNameType.Graph, this.PresentationType, seriesDescription.ValueType, this.AccumulationSettings,
                    this.showRecent);
            }

            if (this.HasAnyValue)
            {
                this.LabelText = labelText + ":";
            }
            else
            {
                this.LabelText = labelText;
            }
        }

        public ReadOnlyCollection<RealTimeSeries>? Series => this.series;

        /// <summary>
        /// Clears the time markers without recomputing. It detaches the old series from the old
        /// updater, then attaches the new ones to the new updater. Only non-null series with a
        /// non-null updater are hooked, and the same test is used for both attaching and detaching,
        /// so adds and removes stay paired. Dispose passes all nulls to detach everything.
        /// </summary>
        private void SetSeries(IReadOnlyList<RealTimeSourceViewModel>? sources, ReadOnlyCollection<RealTimeSeries>? value, 
            RealTimeSeriesUpdater? seriesUpdater)
        {
            this.timeMarkers = null;

            bool hasValue = false;
            if (this.series != null)
            {
                foreach (var s in this.series)
                {
                    if (s != null && this.currSeriesUpdater != null)
                    {
                        s.DataUpdated -= this.dataChangedHandler;
                        this.currSeriesUpdater.Remove(s);
                    }
                }
            }

            this.sources = sources;
            this.series = value;
            this.currSeriesUpdater = seriesUpdater;
            if (this.series != null)
            {
                foreach (var s in this.series)
                {
                    if (s != null && this.currSeriesUpdater != null)
                    {
                        s.DataUpdated += this.dataChangedHandler;
                        this.currSeriesUpdater.Add(s);
                    }
                }
            }

            if (this.series?.Count > 0)
            {
                var labels = this.Values;
                // An existing Values array of the right length is reused, so bound SeriesValue
                // objects survive; otherwise a new array of empty SeriesValue objects is created.
                if (labels?.Length != this.series.Count)
                {
                    labels = new SeriesValue[this.series.Count];
                    for (int i = 0; i < labels.Length; i++)
                    {
                        labels[i] = new SeriesValue();
                    }

                    this.Values = labels;
                }

                // HasAnyValue is set from UpdateSeriesValue's return value, which is true for
                // every slot that holds a timed series, even one with no data yet.
                for (int i = 0; i < labels.Length; i++)
                {
                    if (this.UpdateSeriesValue(i))
                    {
                        hasValue = true;
                    }
                }
            }
            else
            {
                this.Values = ArrayUtilities<SeriesValue>.Empty;
            }

            this.HasAnyValue = hasValue;
        }

        public TimedRealTimeSeriesBase? PrimarySeries { get; private set; }

        public virtual bool UseFullName { get; protected internal set; }
        
        public string? DisplayFormat => this.Settings.DisplayFormat ?? this.Description.DisplayFormat;

        protected void OnUseFullNameChanged()
        {
            this.UpdateLabelText();
        }

        protected override void OnGroupDescriptionChanged()
        {
            base.OnGroupDescriptionChanged();
            this.UpdateLabelText();
        }
        
        /// <summary>
        /// Slot 0 belongs to the first source, and the other slots read at its latest timestamp, so
        /// an update there refreshes every slot; other slots refresh only themselves. A sender that
        /// is not in this.series is ignored.
        /// </summary>
        private void Series_DataUpdated(object? sender, EventArgs eventArgs)
        {
            var series = sender as TimedRealTimeSeries<double>;
            int seriesIndex = this.series?.IndexOf(series) ?? -1;

            if (seriesIndex >= 0 && seriesIndex < this.Values.Length)
            {
                if (seriesIndex == 0)
                {
                    this.UpdateAllSeriesValues();
                }
                else
                {
                    this.UpdateSeriesValue(seriesIndex);
                }
            }
        }

        private void UpdateAllSeriesValues()
        {
            var values = this.Values;
            if (values != null)
            {
                for (int i = 0; i < values.Length; ++i)
                {
                    if (values[i] == null)
                    {
                        values[i] = new SeriesValue();
                    }

                    this.UpdateSeriesValue(i);
                }
            }
        }
        
        /// <summary>
        /// With no format string, the precision is chosen by magnitude: |v| &lt; 1e-6 gives "0",
        /// &lt; 1e-3 uses N6, &lt; 1 uses N3, &lt; 100 uses N1, and anything else uses N0. For
        /// example, 0.5 becomes "0.500" and 42.37 becomes "42.4".
        /// </summary>
        private static string ConvertValue(double value, string? formatString, CultureInfo formatProvider)
        {
            if (string.IsNullOrEmpty(formatString))
            {
                double absValue = Math.Abs(value);
                if (absValue < 1e-6)
                {
                    return "0";
                }

                formatString = "N0";
                if (absValue < 1e-3)
                {
                    formatString = "N6";
                }
                else if (absValue < 1.0)
                {
                    formatString = "N3";
                }
                else if (absValue < 100)
                {
                    formatString = "N1";
                }
            }

            return value.ToString(formatString, formatProvider);
        }
        
        /// <summary>
        /// The value is chosen in this order: the time marker; then the source's end minus origin
        /// when useEndTime is set and both times are known; then the last sample for the primary
        /// series, or, for any other series, the value at the primary series' last timestamp. A
        /// Label-type series or a missing series gives null, an updated series with no samples
        /// gives null, and a missing or NaN value gives "". Returns whether the slot holds a timed
        /// series.
        /// </summary>
        private bool UpdateSeriesValue(int valueIndex)
        {
            var valueSeries = this.series?[valueIndex] as TimedRealTimeSeries<double>;

            double? pointTimeStamp = null;
            if (this.timeMarkers != null &&
                this.timeMarkers.Count > valueIndex)
            {
                pointTimeStamp = this.timeMarkers[valueIndex];
            }

            var presentedValue = this.Values[valueIndex];
            string? newValueString = presentedValue.Value;
            if (valueSeries != null && this.SeriesDescription.ValueType != SeriesValueType.Label)
            {
                var primarySeries = this.PrimarySeries;
                // The primary series' read lock is taken first and held while the value series is
                // read. When the value series is the primary series itself, no second lock is
                // taken.
                using (var primaryLock =
                    primarySeries?.EnterRead()) // Cache lock to allow support for multiple updates/holding read lock on primary series.
                {
                    // Until the primary series has been updated, the slot keeps its previous text.
                    if (primarySeries != null && !primarySeries.IsUpdated)
                    {
                        return valueSeries != null;
                    }
                    
                    using (var valueLock = ReferenceEquals(valueSeries, primarySeries) ? default : valueSeries.EnterRead())
                    {
                        if (valueSeries.IsUpdated)
                        {
                            int count = valueSeries.UpdatedCount;
                            if (count > 0)
                            {
                                double? seriesValue = null;
                                if (pointTimeStamp != null)
                                {
                                    seriesValue = valueSeries.GetValueAt(pointTimeStamp.Value);
                                }
                                else
                                {
                                    bool fetchedValue = false;
                                    if (this.useEndTime)
                                    {
                                        // sources is indexed like series, so this is the source
                                        // that produced valueSeries.
                                        var sourceViewModel = this.sources[valueIndex];
                                        if (sourceViewModel.OriginTime != null && sourceViewModel.EndTime != null)
                                        {
                                            var originTime = sourceViewModel.OriginTime.Value;
                                            var endTime = sourceViewModel.EndTime.Value;
                                            // If either inner time is null, the last sample is
                                            // used instead; in both cases fetchedValue stops the
                                            // fallback below.
                                            if (originTime != null && endTime != null)
                                            {
                                                seriesValue = valueSeries.GetValueAt(endTime.Value - originTime.Value);
                                            }
                                            else
                                            {
                                                seriesValue = GetLastSeriesValue(valueSeries, count);
                                            }

                                            fetchedValue = true;
                                        }
                                    }

                                    if (!fetchedValue)
                                    {
                                        if (ReferenceEquals(valueSeries, primarySeries))
                                        {
                                            seriesValue = GetLastSeriesValue(valueSeries, count);
                                        }
                                        else if (this.PrimarySeries != null)
                                        {
                                            // Reading every series at the primary series' last
                                            // timestamp keeps all slots at the same moment. If the
                                            // primary series has no samples, seriesValue stays
                                            // null and the text becomes "".
                                            int primaryCount = primarySeries.UpdatedCount;
                                            if (primaryCount > 0)
                                            {
                                                var timeStamp =
                                                    primarySeries.GetUpdatedTimeStamp(
                                                        GetLastSeriesValueIndex(primarySeries, primaryCount));
                                                seriesValue = valueSeries.GetValueAt(timeStamp);
                                            }
                                        }
                                    }
                                }
                                
                                newValueString = seriesValue != null && !Double.IsNaN(seriesValue.Value)
                                    ? ConvertValue(seriesValue.Value, this.DisplayFormat, ProfilerCultureInfo.CurrentCulture)
                                    : "";
                            }
                            else
                            {
                                newValueString = null;
                            }
                        }
                    }
                }
            }
            else
            {
                newValueString = null;
            }

            // The notification name "Value{i}" is raised only when the text actually changes.
            if (presentedValue.Value != newValueString)
            {
                presentedValue.Value = newValueString;
                this.RaisePropertyChanged($"Value{valueIndex}");
            }

            return valueSeries != null;
        }

        /// <summary>
        /// For an IntervalSeries with at least two samples, the second-to-last sample is used
        /// (count 5 gives index 3); otherwise the last one is used. GetLastSeriesValueIndex returns
        /// the same index, so the timestamp and the value agree.
        /// </summary>
        private static T GetLastSeriesValue<T>(TimedRealTimeSeries<T> cs, int count)
        {
            if (cs is IntervalSeries && count > 1)
            {
                return cs.GetUpdatedSample(count - 2).Value;
            }

            return cs.GetUpdatedSample(count - 1).Value;
        }

        private static int GetLastSeriesValueIndex(RealTimeSeries cs, int count)
        {
            if (cs is IntervalSeries && count > 1)
            {
                return count - 2;
            }

            return count - 1;
        }

        /// <summary>
        /// Detaches every series from its updater and from the DataUpdated handler, and empties
        /// Values.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.SetSeries(null, null, null);
        }
        #endregion
    }

    /// <summary>
    /// One instance per source slot, bound by index. A notification is raised only when the string
    /// really differs.
    /// </summary>
    public class SeriesValue : ObservableBase
    {
        private string? value;

        public string? Value
        {
            get => this.value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    this.RaisePropertyChanged();
                }
            }
        }
    }
}
