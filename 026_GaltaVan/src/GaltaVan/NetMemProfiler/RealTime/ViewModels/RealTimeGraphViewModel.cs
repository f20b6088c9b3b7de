/*
 * Holds the state that a real-time memory chart binds to: X and Y autoscale settings, the curves
 * with their data series, annotations, per-axis visibility flags, a time marker, and selectors for
 * plots and collected events. Most properties raise change notifications only when the value
 * actually changes. AutoscaleXRight, LockXAxisRange and ScaleToShowAll are not stored anywhere;
 * each one reads and writes AutoscaleXSettings.DefaultAutoscale. Any change to that settings
 * object re-raises all three, so the view sees them switch together. RealTimePlotSelector wraps a
 * PlotInfo and raises SelectedChanged whenever its selection flips. PlotInfo carries a plot's
 * name, unit, kind, type and update mode, and derives the label text from the update mode.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Numerics.CoordinateCalculators;
using Abt.Controls.SciChart.Visuals.Annotations;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using I = System.Collections.Generic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GaltaVan.Charts;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.ViewModels
{
    public class RealTimeGraphViewModel : ProfilerViewModelBase
    {
        /// <summary>
        /// Selector lists are replaced as a whole through their setters; each setter raises a
        /// notification only when a different list instance is assigned.
        /// </summary>
        private IList<RealTimePlotSelector> managedSummaryPlotSelectors;
        private IList<RealTimePlotSelector> unmanagedSummaryPlotSelectors;
        private IList<RealTimePlotSelector> instanceSetPlotSelectors;
        private ObservableCollection<ChartSeriesInfo> curves = new ObservableCollection<ChartSeriesInfo>();
        private bool collectPanelVisible;
        /// <summary>
        /// Starts false so that the constructor's assignment of true goes through the setter as a
        /// real change.
        /// </summary>
        private bool connectGC = false;
        private double? timeMarker;
        private bool timeMarkerVisible;
        private ObservableCollection<AnnotationBase> annotations = new ObservableCollection<AnnotationBase>();
        private IDataSeries overviewSeries;
        private bool bytesAxisVisible;
        private bool instancesAxisVisible;
        private bool instancesPerSecAxisVisible;
        private bool bytesPerSecAxisVisible;
        private bool countAxisVisible;
        private bool hasStaleEntries = false;

        /// <summary>
        /// Pushed into the averaging delta series only when UpdateAveragingTime is called, not when
        /// the property is set.
        /// </summary>
        private double averagingTime = 1.0;

        public RealTimeGraphViewModel()
        {
            // ViewModelSource.Create builds a DevExpress POCO proxy, so the settings' virtual
            // properties raise PropertyChanged.
            AutoscaleXSettings = ViewModelSource.Create<AutoscaleSettings>();
            AutoscaleXSettings.DefaultAutoscale = GaltaVan.Charts.StandardAutoscale.MinMax;
            // The handler is attached after DefaultAutoscale gets its first value, so that first
            // assignment does not re-raise the three X-autoscale flags.
            AutoscaleXSettings.PropertyChanged += AutoscaleXSettings_PropertyChanged;
            AutoscaleXSettings.IncludeHiddenSeries = true;

            AutoscaleYSettings = ViewModelSource.Create<AutoscaleSettings>();
            AutoscaleYSettings.DefaultAutoscale = GaltaVan.Charts.StandardAutoscale.MinMax;
            // Y autoscaling keeps zero inside the range, so a series that never nears zero is
            // still drawn from zero.
            AutoscaleYSettings.IncludeZero = true;

            ConnectGC = true;

            XVisibleRange = new DoubleRange(0.0, 100.0);

            TooltipLabelDataContextSelector = SelectToolTipContext;
            // Starts empty; the three selectors created below are stored in their own properties
            // and are not put into this list here.
            CollectedPlotSelectors = new ObservableCollection<CollectedPlotSelector>();
            CommentsSelector = CollectedPlotSelector.Create(
                "Comments", Color.FromRgb(0x04, 0x5a, 0x8d));
            GcEventsSelector = CollectedPlotSelector.Create(
                "Garbage collections", Colors.DarkGray);
            SnapshotsSelector = CollectedPlotSelector.Create(
                "Snapshots", Color.FromRgb(0x04, 0x8d, 0x5a));
            // Snapshots start hidden; the other two selectors keep the Visible = true set by the
            // CollectedPlotSelector constructor.
            SnapshotsSelector.Visible = false;
        }

        private void AutoscaleXSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaiseAutoscalePropertyChanged();
        }
        
        /// <summary>
        /// The three X-autoscale flags are mutually exclusive views of one enum. For example, while
        /// the mode is MinMax, setting LockXAxisRange to true switches the mode to MaxLockedRange.
        /// ScaleToShowAll then reads false, and all three flags are re-raised through the settings'
        /// PropertyChanged handler.
        /// </summary>
        public bool AutoscaleXRight
        {
            get
            {
                return AutoscaleXSettings.DefaultAutoscale == GaltaVan.Charts.StandardAutoscale.Max;
            }
            set
            {
                // Setting a flag to false when it already reads false does nothing. So while the
                // mode is MinMax, setting AutoscaleXRight to false leaves MinMax in place instead
                // of switching to None.
                if (value != AutoscaleXRight)
                {
                    if (value)
                        AutoscaleXSettings.DefaultAutoscale = GaltaVan.Charts.StandardAutoscale.Max;
                    else
                        AutoscaleXSettings.DefaultAutoscale = GaltaVan.Charts.StandardAutoscale.None;
                }
            }
        }

        public bool LockXAxisRange
        {
            get
            {
                return AutoscaleXSettings.DefaultAutoscale == GaltaVan.Charts.StandardAutoscale.MaxLockedRange;
            }
            set
            {
                // Turning this off sets None even if another mode would have applied before the
                // lock, so no earlier mode is restored.
                if (value != LockXAxisRange)
                {
                    if (value)
                        AutoscaleXSettings.DefaultAutoscale = GaltaVan.Charts.StandardAutoscale.MaxLockedRange;
                    else
                        AutoscaleXSettings.DefaultAutoscale = GaltaVan.Charts.StandardAutoscale.None;
                }
            }
        }


        public bool ScaleToShowAll
        {
            get
            {
                return AutoscaleXSettings.DefaultAutoscale == GaltaVan.Charts.StandardAutoscale.MinMax;
            }
            set
            {
                if (value != ScaleToShowAll)
                {
                    if (value)
                        AutoscaleXSettings.DefaultAutoscale = GaltaVan.Charts.StandardAutoscale.MinMax;
                    else
                        AutoscaleXSettings.DefaultAutoscale = GaltaVan.Charts.StandardAutoscale.None;
                }
            }
        }

        public AutoscaleSettings AutoscaleXSettings
        {
            get;
            private set;
        }

        public AutoscaleSettings AutoscaleYSettings
        {
            get;
            private set;
        }


        /// <summary>
        /// Has no setter; the TimeMarkerVisible setter raises this name as well, so bindings to
        /// either property stay in step.
        /// </summary>
        public bool TimeMarkerHidden
        {
            get
            {
                return !TimeMarkerVisible;
            }
        }

        public ICommand StartCommand { get; internal set; }
        public ICommand PauseCommand { get; internal set; }

        /// <summary>
        /// Set to SelectToolTipContext in the constructor, so the chart asks this view model for
        /// each tooltip's data context.
        /// </summary>
        public Func<SeriesInfo, object> TooltipLabelDataContextSelector { get; private set; }

        public bool ConnectGC
        {
            get
            {
                return connectGC;
            }
            set
            {
                if (connectGC != value)
                {
                    // The field is written before the notification, so handlers that read
                    // ConnectGC see the new value.
                    connectGC = value;
                    RaisePropertyChanged("ConnectGC");
                }
            }
        }

        public bool TimeMarkerVisible
        {
            get
            {
                return timeMarkerVisible;
            }
            set
            {
                if (timeMarkerVisible != value)
                {
                    timeMarkerVisible = value;
                    RaisePropertyChanged("TimeMarkerVisible");
                    RaisePropertyChanged("TimeMarkerHidden");
                }
            }
        }

        public double? TimeMarker
        {
            get
            {
                return timeMarker;
            }
            set
            {
                // Don't send change message if the value changed less than 0.1
                if (timeMarker.HasValue && value.HasValue)
                {
                    if (Math.Abs(TimeMarker.Value - value.Value) <= 0.1)
                        return;
                }
                else if (TimeMarker == value)
                    return;

                timeMarker = value;
                RaisePropertyChanged("TimeMarker");
            }
        }

        public double AveragingTime
        {
            get
            {
                return averagingTime;
            }
            // The setter is internal and only stores and notifies; callers must follow it with
            // UpdateAveragingTime for the curves to use the new time.
            internal set
            {
                if (averagingTime != value)
                {
                    averagingTime = value;
                    RaisePropertyChanged("AveragingTime");                    
                }
            }
        }

        internal void UpdateAveragingTime()
        {
            // Only curves whose data series is a RealTimeAveragingDeltaDataSeries take the
            // averaging time; every other curve is skipped.
            foreach (ChartSeriesInfo curve in Curves)
            {
                var delta = curve.DataSeries as RealTimeAveragingDeltaDataSeries;
                if (delta != null)
                    delta.AveragingTime = averagingTime;
            }
        }


        public virtual string PrimaryYAxis { get; set; }


        /// <summary>
        /// The chart's visible X range starts as 0 to 100 in the constructor; this property raises
        /// no notification of its own here.
        /// </summary>
        public virtual IRange XVisibleRange
        { get; set; }


        public IList<RealTimePlotSelector> ManagedSummarySelectors
        {
            get
            {
                return managedSummaryPlotSelectors;
            }
            set
            {
                if (this.managedSummaryPlotSelectors != value)
                {
                    this.managedSummaryPlotSelectors = value;
                    RaisePropertyChanged("ManagedSummarySelectors");
                }
            }
        }

        public IList<RealTimePlotSelector> UnmanagedSummarySelectors
        {
            get
            {
                return unmanagedSummaryPlotSelectors;
            }

            // Do not set externally, since this list is modified from the grid
            internal set
            {
                if (this.unmanagedSummaryPlotSelectors != value)
                {
                    this.unmanagedSummaryPlotSelectors = value;
                    RaisePropertyChanged("UnmanagedSummarySelectors");
                }
            }
        }

        public IList<RealTimePlotSelector> InstanceSetPlotSelectors
        {
            get
            {
                return instanceSetPlotSelectors;
            }

            // Do not set externally, since this list is modified from the grid
            internal set
            {
                if (this.instanceSetPlotSelectors != value)
                {
                    this.instanceSetPlotSelectors = value;
                    RaisePropertyChanged("InstanceSetPlotSelectors");
                }
            }
        }


        public IList<CollectedPlotSelector> CollectedPlotSelectors { get; private set; }
        public CollectedPlotSelector CommentsSelector { get; private set; }
        public CollectedPlotSelector SnapshotsSelector { get; private set; }
        public CollectedPlotSelector GcEventsSelector { get; private set; }


        public bool CollectPanelVisible
        {
            get
            {
                return collectPanelVisible;
            }
            set
            {
                if (collectPanelVisible != value)
                {
                    collectPanelVisible = value;
                    RaisePropertyChanged("CollectPanelVisible");
                }
            }
        }

        public IDataSeries OverviewSeries
        {
            get
            {
                return overviewSeries;
            }
            set
            {
                if (overviewSeries != value)
                {
                    overviewSeries = value;
                    RaisePropertyChanged("OverviewSeries");
                }
            }
        }

        /// <summary>
        /// Has no setter, so the same collection instance is kept for the whole lifetime; change
        /// what it contains rather than replacing it.
        /// </summary>
        public ObservableCollection<AnnotationBase> Annotations
        {

            get
            {
                return annotations;
            }
        }

        public ObservableCollection<ChartSeriesInfo> Curves
        {
            get
            {
                return curves;
            }
            // Replacing the collection raises Curves; code still holding the old instance keeps
            // the old curves, and UpdateAveragingTime walks only the current one.
            set
            {
                if (curves != value)
                {
                    curves = value;
                    RaisePropertyChanged("Curves");
                }
            }
        }

        public bool BytesAxisVisible
        {
            get
            {
                return bytesAxisVisible;
            }
            set
            {
                if (this.bytesAxisVisible != value)
                {
                    this.bytesAxisVisible = value;
                    RaisePropertyChanged("BytesAxisVisible");
                }
            }
        }

        public bool InstancesAxisVisible
        {
            get
            {
                return this.instancesAxisVisible;
            }
            set
            {
                if (this.instancesAxisVisible != value)
                {
                    this.instancesAxisVisible = value;
                    RaisePropertyChanged("InstancesAxisVisible");
                }
            }
        }

        public bool InstancesPerSecAxisVisible
        {
            get
            {
                return instancesPerSecAxisVisible;
            }
            set
            {
                if (this.instancesPerSecAxisVisible != value)
                {
                    this.instancesPerSecAxisVisible = value;
                    RaisePropertyChanged("InstancesPerSecAxisVisible");
                }
            }
        }

        public bool BytesPerSecAxisVisible
        {
            get
            {
                return this.bytesPerSecAxisVisible;
            }
            set
            {
                if (this.bytesPerSecAxisVisible != value)
                {
                    this.bytesPerSecAxisVisible = value;
                    RaisePropertyChanged("BytesPerSecAxisVisible");
                }
            }
        }

        public bool CountAxisVisible
        {
            get
            {
                return this.countAxisVisible;
            }
            set
            {
                if (this.countAxisVisible != value)
                {
                    this.countAxisVisible = value;
                    RaisePropertyChanged("CountAxisVisible");
                }
            }
        }

        private void RaiseAutoscalePropertyChanged()
        {
            // Uses the DevExpress expression-based RaisePropertyChanged, so the property names
            // come from the lambdas.
            this.RaisePropertyChanged(vm => vm.AutoscaleXRight);
            this.RaisePropertyChanged(vm => vm.LockXAxisRange);
            this.RaisePropertyChanged(vm => vm.ScaleToShowAll);
        }

        private object SelectToolTipContext(SeriesInfo seriesInfo)
        {
            // Returns null for a hidden series, and for a series whose data is not a
            // RealTimeDataSeries; either way, that series gets no tooltip context from here.
            if (seriesInfo.IsVisible)
            {
                var realTimeSeries = seriesInfo.RenderableSeries.DataSeries as RealTimeDataSeries;
                if (realTimeSeries != null)
                {
                    // The cast unboxes XValue as a double, so it relies on the X values of
                    // real-time series being doubles.
                    string xTimeFormatString = GetTimeFormatString((double)seriesInfo.XValue);

                    return new SeriesToolTipData()
                    {
                        Name = seriesInfo.SeriesName,
                        Value = seriesInfo.Value.ToString("N0"),
                        XValue = DateTimeUtils.TimeSpanStandardFormat((double)seriesInfo.XValue, xTimeFormatString),
                    };

                }
            }
            return null;
        }

        private string GetTimeFormatString(double value)
        {
            // The same format string is returned for every value and is handed to
            // DateTimeUtils.TimeSpanStandardFormat.
            return "#d #h #m #s";
        }



        public bool HasStaleEntries
        {
            get
            {
                return hasStaleEntries;
            }
            set
            {
                if (hasStaleEntries != value)
                {
                    hasStaleEntries = value;
                    RaisePropertyChanged("HasStaleEntries");
                }
            }
        }
    }


    /// <summary>
    /// Describes one curve to draw: its data series, the Y axis it belongs to, and how it is
    /// rendered. A new curve starts visible.
    /// </summary>
    public class ChartSeriesInfo
    {
        public ChartSeriesInfo()
        {
            this.IsVisible = true;
        }

        public IDataSeries DataSeries { get; set; }

        public bool IncludeMarker { get; set; }

        public bool IsDigitalLine { get; set; }

        public virtual bool IsVisible { get; set; }
        public virtual Color Color { get; set; }

        public string YAxisId { get; set; }
    }



    /// <summary>
    /// Describes one plottable quantity: its name and unit, whether it is class-level or another
    /// kind, which counter it is, the inclusion flags, and its update mode. LabelText is derived
    /// from the update mode when the object is built.
    /// </summary>
    public class PlotInfo
    {
        internal String unit;
        internal bool stdInclude;
        internal bool disposeInclude;
        internal bool m_needFullInstanceTracking;
        internal RealTimePlotKind plotKind;
        internal RealTimePlotType plotType;
        private bool beginGroup;

        internal PlotInfo(String name, String unit, RealTimePlotKind plotKind, RealTimePlotType plotType, bool stdInclude,
            bool disposeInclude, bool needFullInstanceTracking, bool beginGroup = false, PlotUpdate plotUpdate = PlotUpdate.Delta)
        {
            Name = name;
            this.unit = unit;
            this.stdInclude = stdInclude;
            this.disposeInclude = disposeInclude;
            this.plotKind = plotKind;
            this.plotType = plotType;
            this.beginGroup = beginGroup;
            PlotUpdate = plotUpdate;
            m_needFullInstanceTracking = needFullInstanceTracking;

            // Asterisks in the label mark how the value is refreshed. Named "Bytes", a plot gets
            // "Bytes:" for Delta, "Bytes*:" for GC and "Bytes**:" for FullGC. A PlotUpdate value
            // not listed here leaves LabelText null.
            switch (plotUpdate)
            {
                case GaltaVan.NetMemProfiler.RealTime.ViewModels.PlotUpdate.Delta:
                    LabelText = Name + ":";
                    break;
                case GaltaVan.NetMemProfiler.RealTime.ViewModels.PlotUpdate.GC:
                    LabelText = Name + "*:";
                    break;
                case GaltaVan.NetMemProfiler.RealTime.ViewModels.PlotUpdate.FullGC:
                    LabelText = Name + "**:";
                    break;
            }
        }

        /// <summary>
        /// The plotUpdate argument is forwarded, so plots built through this overload get the
        /// label of their update mode.
        /// </summary>
        internal PlotInfo(String name, String unit, RealTimePlotKind plotKind, RealTimePlotType plotType, bool beginGroup = false, PlotUpdate plotUpdate = PlotUpdate.Delta)
            : this(name, unit, plotKind, plotType, true, true, false, beginGroup, plotUpdate)
        {
        }

        /// <summary>
        /// This overload fixes the kind to Class and, as above, forwards the given plotUpdate.
        /// </summary>
        internal PlotInfo(String name, String unit, RealTimePlotType plotType, bool stdInclude,
            bool disposeInclude, bool needFullInstanceTracking, bool beginGroup = false, PlotUpdate plotUpdate = PlotUpdate.Delta)
            : this(name, unit, RealTimePlotKind.Class, plotType, stdInclude, disposeInclude, needFullInstanceTracking, beginGroup, plotUpdate)
        {
        }

        public String Name
        {
            get;
            private set;
        }

        public String LabelText
        {
            get;
            private set;
        }

        public PlotUpdate PlotUpdate
        {
            get;
            private set;
        }

        public bool IsDefault { get; internal set; }

        public bool BeginGroup
        {
            get
            {
                return beginGroup;
            }
        }

        /// <summary>
        /// Only these four plot types count as delta plots; every other type, including the
        /// non-delta forms of the same counters, returns false.
        /// </summary>
        internal bool IsDelta
        {
            get
            {
                switch (plotType)
                {
                    case RealTimePlotType.InstancesAlive_Delta:
                    case RealTimePlotType.BytesAlive_Delta:
                    case RealTimePlotType.DisposedInstances_Delta:
                    case RealTimePlotType.FinalizedGarbageInstance_Delta:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }


    /// <summary>
    /// Drives the check boxes for collected events such as comments, GC events and snapshots.
    /// Instances are built only through Create, which returns a DevExpress POCO proxy, so the
    /// virtual Selected, Visible and Enabled raise change notifications. By the POCO naming
    /// convention, the proxy calls OnSelectedChanged after Selected changes, which fires
    /// SelectedChanged. New selectors start visible, enabled and selected.
    /// </summary>
    public class CollectedPlotSelector : ObservableBase
    {
        protected CollectedPlotSelector(string name, Color color)
        {
            this.Name = name;
            this.Color = color;
            Visible = true;
            Enabled = true;
            Selected = true;
        }

        public static CollectedPlotSelector Create(string name, Color color)
        {
            // Going through ViewModelSource.Factory with a lambda lets the protected constructor
            // run inside a generated proxy subclass, not a plain instance.
            return ViewModelSource.Factory((string n, Color c) => new CollectedPlotSelector(n, c)).Invoke(name, color);
        }

        public string Name
        { get; private set; }

        public Color Color { get; private set; }


       

        public virtual bool Selected { get; set; }
        public virtual bool Visible { get; set; }
        public virtual bool Enabled { get; set; }

        public event EventHandler SelectedChanged;

        protected void OnSelectedChanged()
        {
            if (SelectedChanged != null)
                SelectedChanged(this, EventArgs.Empty);
        }

    }

    /// <summary>
    /// Ties one PlotInfo to the graph view model and tracks its selection, enabled and visible
    /// state, along with the current value shown beside it. All three flags start false, and
    /// notifications are raised by hand rather than through a POCO proxy.
    /// </summary>
    public class RealTimePlotSelector : ObservableBase
    {
        private bool selected;
        private bool enabled;
        private bool visible;

        internal RealTimePlotSelector(RealTimeGraphViewModel viewModel, PlotInfo plotInfo)
        {
            ViewModel = viewModel;
            PlotInfo = plotInfo;
        }


        public RealTimeGraphViewModel ViewModel { get; private set; }

        public PlotInfo PlotInfo { get; private set; }

        public bool Selected 
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    // PropertyChanged is raised before SelectedChanged, so SelectedChanged
                    // handlers run after bindings have seen the new selection.
                    RaisePropertyChanged("Selected");
                    if (SelectedChanged != null)
                    {
                        SelectedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler SelectedChanged;

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    RaisePropertyChanged("Enabled");
                }
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    RaisePropertyChanged("Visible");
                }
            }
        }

        private object value;
        public object Value
        {
            get
            {
                return value;
            }
            internal set
            {
                // The comparison uses object reference equality. Two separately boxed values such
                // as 5 and 5 count as different, so setting an equal boxed number raises Value
                // again.
                if (this.value != value)
                {
                    this.value = value;
                    RaisePropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// A plain property with no change notification; a binding only picks up a color that was
        /// set before it read the property.
        /// </summary>
        public Color Color { get; set; }
    }
}
