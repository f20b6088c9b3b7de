#region

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using GaltaVan;
using GaltaVan.Charts;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;

#endregion

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// Graph panel used by the real-time profiler.
    /// </summary>
    public class RealTimeGraphViewModel : ScreenViewModel
    {
        /// <summary>
        /// Curves and YAxes are exposed straight from these read-only fields, so callers change
        /// their contents but never replace the collections.
        /// </summary>
        private readonly BulkObservableCollection<ChartSeriesInfo> curves = new BulkObservableCollection<ChartSeriesInfo>();
        private readonly BulkObservableCollection<ChartAxisInfo> yAxes = new BulkObservableCollection<ChartAxisInfo>();

        private GaltaVan.Charts.AxisCursorPositions timeMarkers;
        private GaltaVan.Charts.AxisCursorPositions recentDataTimeMarkers;
        private RealTimeGraphSettings graphSettings;
        private bool? connectDiscrete;
        private bool timeMarkerVisible;
        private ActiveTimeMarkers activeTimeMarkers;
        private IDataSeries overviewSeries;
        private bool updatingRecentGraphSize;
        private double normalGraphRelativeSize;
        private double recentGraphRelativeSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeGraphViewModel"/> class.
        /// </summary>
        protected RealTimeGraphViewModel()
        {
            // The recent data graph has its own primary time axis in seconds, with autoscale on.
            this.RecentDataXAxis = ChartAxisInfo.Create(
                "primaryTimeAxis",
                "s",
                NumericScaling.Normal, 0);
            this.RecentDataXAxis.AutoscaleSettings = new AutoscaleSettings();
            this.RecentDataXAxis.IsPrimary = true;

            // GraphSettings must be set before the other steps, because ShowRecentDataGraph and
            // the size setup both read graphSettings.
            this.GraphSettings = new RealTimeGraphSettings();
            this.UpdateActiveTimeMarkers(this.ShowRecentDataGraph);
            this.InitRecentDataGraphSize();
        }

        /// <summary>
        /// Called when the main time markers has changed.
        /// </summary>
        public event EventHandler TimeMarkersChanged;

        /// <summary>
        /// Called when the graph settings has changed.
        /// </summary>
        public event EventHandler GraphSettingsChanged;

        /// <summary>
        /// Creates a new instance of the <see cref="RealTimeGraphViewModel"/> class.
        /// </summary>
        /// <returns>The created view model.</returns>
        public static RealTimeGraphViewModel Create()
        {
            return ViewModelSource.Create(() => new RealTimeGraphViewModel());
        }

        /// <summary>
        /// Gets a value indicating whether the X-axis can be set to automatically scale.
        /// </summary>
        /// <value>
        /// <c>true</c> if the X-axis can be autoscaled; otherwise, <c>false</c>.
        /// </value>
        public bool AutoscaleXRight
        {
            // AutoscaleXRight, LockXAxisRange and ScaleToShowAll each stand for one value of
            // GraphSettings.Autoscale. Turning one on sets that value, and turning it off falls
            // back to Scroll, so at most one of them is true at a time.
            get => this.GraphSettings.Autoscale == AxisAutoscale.AutoscaleXRight;
            set
            {
                if (value != this.AutoscaleXRight)
                {
                    if (value)
                    {
                        this.GraphSettings.Autoscale = AxisAutoscale.AutoscaleXRight;
                    }
                    else
                    {
                        this.GraphSettings.Autoscale = AxisAutoscale.Scroll;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the available recent data lengths.
        /// </summary>
        /// <value>
        /// The available recent data lengths.
        /// </value>
        public IReadOnlyList<ValueTextItem<double>> AvailableRecentDataLengths { get; } = new ValueTextItem<double>[]
        {
            new ValueTextItem<double>("30 seconds", 30),
            new ValueTextItem<double>("1 minute", 60),
            new ValueTextItem<double>("10 minutes", 600),
            new ValueTextItem<double>("1 hour", 3600)
        };

        /// <summary>
        /// Gets the recent data curves.
        /// </summary>
        /// <value>
        /// The recent data curves.
        /// </value>
        public BulkObservableCollection<ChartSeriesInfo> RecentDataCurves { get; }
            = new BulkObservableCollection<ChartSeriesInfo>();

        /// <summary>
        /// Gets the default annotations.
        /// </summary>
        /// <value>The annotations.</value>
        public BulkObservableCollection<SciChart.Charting.Visuals.Annotations.AnnotationBase> Annotations { get; }
            = new BulkObservableCollection<SciChart.Charting.Visuals.Annotations.AnnotationBase>();

        /// <summary>
        /// Gets the recent data x axis.
        /// </summary>
        /// <value>
        /// The recent data x axis.
        /// </value>
        public ChartAxisInfo RecentDataXAxis { get; }

        /// <summary>
        /// Gets the recent data annotations.
        /// </summary>
        /// <value>The recent data annotations.</value>
        public BulkObservableCollection<SciChart.Charting.Visuals.Annotations.AnnotationBase> RecentDataAnnotations { get; }
            = new BulkObservableCollection<SciChart.Charting.Visuals.Annotations.AnnotationBase>();

        /// <summary>
        /// Gets or sets a value indicating whether the X-axis range is locked.
        /// </summary>
        /// <value>
        /// <c>true</c> if the X-axis range is locked; otherwise, <c>false</c>.
        /// </value>
        public bool LockXAxisRange
        {
            get => this.GraphSettings.Autoscale == AxisAutoscale.LockXAxisRange;
            set
            {
                if (value != this.LockXAxisRange)
                {
                    if (value)
                    {
                        this.GraphSettings.Autoscale = AxisAutoscale.LockXAxisRange;
                    }
                    else
                    {
                        this.GraphSettings.Autoscale = AxisAutoscale.Scroll;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the X-axis can be set to show all data.
        /// </summary>
        /// <value>
        /// <c>true</c> if the X-axis is set to show all data; otherwise, <c>false</c>.
        /// </value>
        public bool ScaleToShowAll
        {
            get => this.GraphSettings.Autoscale == AxisAutoscale.AutoscaleXSettings;
            set
            {
                if (value != this.ScaleToShowAll)
                {
                    if (value)
                    {
                        this.GraphSettings.Autoscale = AxisAutoscale.AutoscaleXSettings;
                    }
                    else
                    {
                        this.GraphSettings.Autoscale = AxisAutoscale.Scroll;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the graph should connect points for discrete series.
        /// </summary>
        public bool? ConnectDiscrete
        {
            get => this.connectDiscrete;
            set
            {
                if (this.connectDiscrete != value)
                {
                    this.connectDiscrete = value;
                    this.RaisePropertyChanged(nameof(this.ConnectDiscrete));
                }
            }
        }

        /// <summary>
        /// Gets the current overview series used by the across all graph.
        /// </summary>
        /// <value>
        /// The overview series.
        /// </value>
        public IDataSeries OverviewSeries
        {
            get => this.overviewSeries;
            protected internal set
            {
                // The series is ref-counted when it supports it: the old one is released and the
                // new one gets AddRef, so this view model holds exactly one reference to the
                // current series.
                if (this.overviewSeries != (object)value)
                {
                    (this.overviewSeries as IRefCounted)?.Release();
                    this.overviewSeries = value;
                    (this.overviewSeries as IRefCounted)?.AddRef();
                    this.RaisePropertyChanged(nameof(this.OverviewSeries));
                }
            }
        }

        /// <summary>
        /// Gets the odd axis id 1.
        /// </summary>
        /// <value>
        /// The odd axis id.
        /// </value>
        public virtual string OddAxisId1 { get; protected internal set; }

        /// <summary>
        /// Gets the odd axis id 2.
        /// </summary>
        /// <value>
        /// The odd axis id.
        /// </value>
        public virtual string OddAxisId2 { get; protected internal set; }

        /// <summary>
        /// Gets the number of rows used by the Y axes.
        /// </summary>
        /// <value>
        /// The y axis row count.
        /// </value>
        public virtual int YAxisRowCount { get; protected internal set; }

        /// <summary>
        /// Gets the number of regular columns in the Y axes.
        /// </summary>
        /// <value>
        /// The primary y axis column count.
        /// </value>
        public virtual int YAxisColumnCount { get; protected internal set; }

        /// <summary>
        /// Gets the number of slave columns in the Y axes.
        /// </summary>
        /// <value>
        /// The slave axis column count.
        /// </value>
        public virtual int SlaveYAxisColumnCount { get; protected internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether time markers are visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the time markers are visible; otherwise, <c>false</c>.
        /// </value>
        public bool TimeMarkerVisible
        {
            get => this.timeMarkerVisible;
            set
            {
                if (this.timeMarkerVisible != value)
                {
                    this.timeMarkerVisible = value;
                    // The flag is also written back into the settings, so it is kept when the
                    // settings are saved.
                    if (this.graphSettings != null)
                    {
                        this.graphSettings.TimeMarkerVisible = value;
                    }

                    this.RaisePropertyChanged(nameof(this.TimeMarkerVisible));
                    this.RaisePropertyChanged(nameof(this.TimeMarkerHidden));
                    // Showing or hiding the markers changes what listeners see even if the
                    // positions stay the same.
                    this.TimeMarkersChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether time markers are hidden; opposite of <see cref="TimeMarkerVisible"/>.
        /// </summary>
        /// <value>
        ///   <c>true</c> if time markers are hidden; otherwise, <c>false</c>.
        /// </value>
        public bool TimeMarkerHidden => !this.TimeMarkerVisible;

        /// <summary>
        /// Gets or sets the time markers.
        /// </summary>
        /// <value>
        /// The time markers, or <c>null</c> if there are no time markers.
        /// </value>
        public GaltaVan.Charts.AxisCursorPositions TimeMarkers
        {
            get => this.timeMarkers;
            set
            {
                // Small position changes of 0.1 or less are ignored, which keeps tiny cursor
                // jitter from raising updates.
                if (HandleChangedTimeMarkers(this.timeMarkers, value))
                {
                    this.timeMarkers = value;
                    this.RaisePropertyChanged(nameof(this.TimeMarkers));

                    // Clearing the main markers moves the active set over to the recent graph when
                    // that graph is shown.
                    this.UpdateActiveTimeMarkers(preferRecent: value == null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the time markers.
        /// </summary>
        /// <value>
        /// The time markers, or <c>null</c> if there are no time markers.
        /// </value>
        public GaltaVan.Charts.AxisCursorPositions RecentDataTimeMarkers
        {
            get => this.recentDataTimeMarkers;
            set
            {
                if (HandleChangedTimeMarkers(this.recentDataTimeMarkers, value))
                {
                    this.recentDataTimeMarkers = value;
                    this.RaisePropertyChanged(nameof(this.RecentDataTimeMarkers));

                    // When recent markers are set, they become the active set while the recent
                    // graph is shown. When they are cleared, the main markers are preferred.
                    this.UpdateActiveTimeMarkers(preferRecent: value != null);
                }
            }
        }

        /// <summary>
        /// Gets the active time markers.
        /// </summary>
        public ActiveTimeMarkers ActiveTimeMarkers
        {
            get => this.activeTimeMarkers;
            set
            {
                // Equality compares the recent flag and the marker object by reference, so a new
                // AxisCursorPositions instance always counts as a change.
                if (!object.Equals(this.activeTimeMarkers, value))
                {
                    this.activeTimeMarkers = value;

                    this.RaisePropertyChanged(nameof(this.ActiveTimeMarkers));
                    this.TimeMarkersChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// The recent markers win when recent is preferred and the recent graph is shown, unless
        /// they are null while main markers exist. Otherwise the main markers are used, then the
        /// recent ones if that graph is shown, and last of all an empty main set. The result is
        /// never null.
        /// </summary>
        private void UpdateActiveTimeMarkers(bool preferRecent)
        {
            ActiveTimeMarkers activeTimeMarkers = null;
            if (preferRecent && this.ShowRecentDataGraph)
            {
                if (this.recentDataTimeMarkers != null || this.timeMarkers == null)
                {
                    activeTimeMarkers = new ActiveTimeMarkers(true, this.recentDataTimeMarkers);
                }
            }

            if (activeTimeMarkers == null)
            {
                if (this.timeMarkers != null)
                {
                    activeTimeMarkers = new ActiveTimeMarkers(false, this.timeMarkers);
                }
                else if (this.ShowRecentDataGraph)
                {
                    activeTimeMarkers = new ActiveTimeMarkers(true, this.recentDataTimeMarkers);
                }
                else
                {
                    activeTimeMarkers = new ActiveTimeMarkers(false, null);
                }
            }

            this.ActiveTimeMarkers = activeTimeMarkers;
        }

        /// <summary>
        /// Returns true when the markers differ in count, in which axis they cover, or by more than
        /// 0.1 in a position. A change to or from null also counts. Example: 10.00 to 10.05 is no
        /// change, but 10.00 to 10.2 is.
        /// </summary>
        private static bool HandleChangedTimeMarkers(
            GaltaVan.Charts.AxisCursorPositions timeMarkers,
            GaltaVan.Charts.AxisCursorPositions newTimeMarkers)
        {
            if (timeMarkers != null && newTimeMarkers != null)
            {
                if (timeMarkers.Positions.Count != newTimeMarkers.Positions.Count)
                {
                    return true;
                }

                foreach (var pos in newTimeMarkers.Positions)
                {
                    var oldPos = timeMarkers.GetPosition(pos.AxisId);
                    if (!oldPos.HasValue || Math.Abs(pos.Position - oldPos.Value) > 0.1)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return timeMarkers != newTimeMarkers;
            }
        }

        /// <summary>
        /// Gets the curves.
        /// </summary>
        /// <value>The curves.</value>
        public BulkObservableCollection<ChartSeriesInfo> Curves => this.curves;

        /// <summary>
        /// Gets the y axes.
        /// </summary>
        /// <value>The y axes.</value>
        public BulkObservableCollection<ChartAxisInfo> YAxes => this.yAxes;

        /// <summary>
        /// Gets the x axes.
        /// </summary>
        /// <value>The x axes.</value>
        public BulkObservableCollection<ChartAxisInfo> XAxes { get; }
            = new BulkObservableCollection<ChartAxisInfo>();


        /// <summary>
        /// Gets the graph settings.
        /// </summary>
        /// <value>
        /// The graph settings, or <c>null</c> if no graph settings are available.
        /// </value>
        public RealTimeGraphSettings GraphSettings
        {
            get => this.graphSettings;
            internal set
            {
                // Null is refused, so the getters that use graphSettings without a check can rely
                // on it once the constructor has run.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(this.GraphSettings));
                }

                if (!object.ReferenceEquals(this.graphSettings, value))
                {
                    if (this.graphSettings != null)
                    {
                        // The handler is removed from the old settings so that settings no longer
                        // in use cannot raise events here.
                        this.graphSettings.ItemChanged -= this.GraphSettings_PropertyChanged;
                    }

                    this.graphSettings = value;
                    if (this.graphSettings != null)
                    {
                        this.graphSettings.ItemChanged += this.GraphSettings_PropertyChanged;
                        // The visible flag is read from the new settings so the view matches the
                        // loaded layout.
                        this.TimeMarkerVisible = this.graphSettings.TimeMarkerVisible;
                    }

                    this.RaisePropertyChanged(nameof(this.GraphSettings));
                    // A new settings object can change Autoscale and ShowRecentDataGraph, so the
                    // derived properties are raised as well.
                    this.RaiseGraphSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the recent data graph can be shown.
        /// </summary>
        /// <value>
        /// <c>true</c> if the recent data graph can be shown; otherwise, <c>false</c>.
        /// </value>
        public virtual bool CanShowRecentDataGraph { get; protected internal set; }

        /// <summary>
        /// Raises the <see cref="ObservableBase.PropertyChanged" /> event.
        /// </summary>
        protected override void RaisePropertyChanged(PropertyType propertyType, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            base.RaisePropertyChanged(propertyType, memberName);
            // Any change to ShowRecentDataGraph, whichever path raised it, resets the split sizes
            // to match the new visibility.
            if (memberName == nameof(this.ShowRecentDataGraph))
            {
                this.InitRecentDataGraphSize();
            }
        }

        /// <summary>
        /// Called when <see cref="CanShowRecentDataGraph"/> has changed.
        /// </summary>
        protected void OnCanShowRecentDataGraphChanged()
        {
            // ShowRecentDataGraph also depends on CanShowRecentDataGraph, but the effective value
            // can only change if the setting asks for the graph.
            if (this.GraphSettings.ShowRecentDataGraph)
            {
                this.RaisePropertyChanged(nameof(this.ShowRecentDataGraph));
            }
        }

        /// <summary>
        /// Gets or sets the relative size of the normal graph when the recent data graph is shown.
        /// </summary>
        /// 
        /// <remarks>
        /// The value does not nessesarily have to be sum to one; it's just the relative sizes of the
        /// graphs that matter.
        /// </remarks>
        /// <value>
        /// The relative size of the normal graph.
        /// </value>
        public virtual double NormalGraphRelativeSize
        {
            get => this.normalGraphRelativeSize;
            set
            {
                if (this.normalGraphRelativeSize != value)
                {
                    this.normalGraphRelativeSize = value;
                    this.UpdateRecentDataGraphSize();
                    this.RaisePropertyChanged(nameof(this.NormalGraphRelativeSize));
                }
            }
        }

        /// <summary>
        /// Gets or sets the relative size of the recent data graph when recent data graph is shown.
        /// <para>
        /// The value does not nessesarily have to be sum to one; it's just the sizes of the
        /// graphs that matter.
        /// </para>
        /// </summary>
        /// <value>
        /// The relative size of the recent data graph.
        /// </value>
        public double RecentGraphRelativeSize
        {
            get => this.recentGraphRelativeSize;
            set
            {
                if (this.recentGraphRelativeSize != value)
                {
                    this.recentGraphRelativeSize = value;
                    this.UpdateRecentDataGraphSize();
                    this.RaisePropertyChanged(nameof(this.RecentGraphRelativeSize));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the recent data graph should be shown.
        /// </summary>
        /// <value>
        /// <c>true</c> if a recent data graph should be shown; otherwise, <c>false</c>.
        /// </value>
        public bool ShowRecentDataGraph
        {
            get
            {
                // The recent graph is shown only when it is asked for, is allowed, and the
                // autoscale mode is not Scroll.
                if (this.graphSettings.ShowRecentDataGraph && this.CanShowRecentDataGraph)
                {
                    switch (this.graphSettings.Autoscale)
                    {
                        case AxisAutoscale.LockXAxisRange:
                        case AxisAutoscale.AutoscaleXRight:
                        case AxisAutoscale.AutoscaleXSettings:
                            return true;
                    }
                }
                return false;
            }
            set
            {
                if (value != this.ShowRecentDataGraph)
                {
                    if (value)
                    {
                        // Turning the recent graph on while in Scroll mode switches to show-all,
                        // because the getter would otherwise go on returning false.
                        var autoscale = this.graphSettings.Autoscale;
                        if (autoscale != AxisAutoscale.LockXAxisRange
                            && autoscale != AxisAutoscale.AutoscaleXSettings
                            && autoscale != AxisAutoscale.AutoscaleXRight)
                        {
                            // If not already, autoscale value to show all data.
                            this.graphSettings.Autoscale = AxisAutoscale.AutoscaleXSettings;
                        }
                    }

                    this.graphSettings.ShowRecentDataGraph = value;
                    this.RaisePropertyChanged(nameof(ShowRecentDataGraph));

                    // The active markers are worked out again, preferring the recent ones if the
                    // graph is now shown.
                    this.UpdateActiveTimeMarkers(this.ShowRecentDataGraph);
                }
            }
        }

        /// <summary>
        /// The sizes are stored normalised: with normal 3 and recent 1, the settings get 1 / 4 =
        /// 0.25. A total of zero or less is skipped to avoid dividing by zero. The flag keeps
        /// InitRecentDataGraphSize's own writes from being sent back.
        /// </summary>
        private void UpdateRecentDataGraphSize()
        {
            if (!this.updatingRecentGraphSize)
            {
                this.updatingRecentGraphSize = true;
                if (this.ShowRecentDataGraph)
                {
                    var totalSize = this.normalGraphRelativeSize + this.recentGraphRelativeSize;
                    if (totalSize > 0)
                    {
                        this.graphSettings.RecentGraphRelativeSize = this.recentGraphRelativeSize / totalSize;
                    }
                }
                this.updatingRecentGraphSize = false;
            }
        }

        /// <summary>
        /// This fills both relative sizes from the settings, or uses 1 and 0 when the graph is
        /// hidden. The guard flag stops these writes from changing the stored ratio again.
        /// </summary>
        internal void InitRecentDataGraphSize()
        {
            if (!this.updatingRecentGraphSize)
            {
                var recentGraphVisible = this.ShowRecentDataGraph;
                this.updatingRecentGraphSize = true;
                if (recentGraphVisible)
                {
                    this.RecentGraphRelativeSize = this.graphSettings.RecentGraphRelativeSize;
                    this.NormalGraphRelativeSize = 1.0 - this.graphSettings.RecentGraphRelativeSize;
                }
                else
                {
                    this.NormalGraphRelativeSize = 1;
                    this.RecentGraphRelativeSize = 0;
                }
                this.updatingRecentGraphSize = false;
            }
        }

        private void GraphSettings_PropertyChanged(object sender, EventArgs e)
        {
            this.RaiseGraphSettingsChanged();
        }

        /// <summary>
        /// A change to any setting may affect the autoscale mode, so every property derived from it
        /// is raised again.
        /// </summary>
        private void RaiseGraphSettingsChanged()
        {
            this.GraphSettingsChanged?.Invoke(this, EventArgs.Empty);
            this.RaiseAutoscalePropertyChanged();
        }

        private void RaiseAutoscalePropertyChanged()
        {
            this.RaisePropertyChanged(nameof(this.AutoscaleXRight));
            this.RaisePropertyChanged(nameof(this.LockXAxisRange));
            this.RaisePropertyChanged(nameof(this.ScaleToShowAll));
            this.RaisePropertyChanged(nameof(this.ShowRecentDataGraph));
        }

        private void AutoscaleXSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.RaiseAutoscalePropertyChanged();
        }

    }

    /// <summary>
    /// The currently active time markers.
    /// </summary>
    /// <seealso cref="System.IEquatable{ActiveTimeMarkers}" />
    public sealed class ActiveTimeMarkers : IEquatable<ActiveTimeMarkers>
    {
        /// <summary>
        /// TimeMarkers may be null, meaning no markers; IsRecentData still tells which graph the
        /// set belongs to.
        /// </summary>
        internal ActiveTimeMarkers(bool isRecentData, AxisCursorPositions timeMarkers)
        {
            this.IsRecentData = isRecentData;
            this.TimeMarkers = timeMarkers;
        }

        /// <summary>
        /// Gets a value indicating whether the positions are from the recent data graph.
        /// <para>
        /// If <c>true</c>, <see cref="TimeMarkers"/> are positions from the recent data graph.
        /// Otherwise, <see cref="TimeMarkers"/> are positions from the main graph.
        /// </para>
        /// </summary>
        public bool IsRecentData { get; }

        /// <summary>
        /// Gets the currently active time markers, or <c>null</c> if no time markers are available.
        /// </summary>
        public AxisCursorPositions TimeMarkers { get; }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to another instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>
        /// <c>true</c> if they are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ActiveTimeMarkers other)
            => other != null
            && other.IsRecentData == this.IsRecentData
            && object.ReferenceEquals(other.TimeMarkers, this.TimeMarkers);

        /// <summary>
        /// Returns a value indicating whether this instance is equal to another object.
        /// </summary>
        /// <param name="obj">The other instance.</param>
        /// <returns>
        /// <c>true</c> if they are equal; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => this.Equals(obj as ActiveTimeMarkers);

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        /// <exception cref="NotSupportedException">Always</exception>
        public override int GetHashCode() => throw new NotSupportedException();
    }
}
