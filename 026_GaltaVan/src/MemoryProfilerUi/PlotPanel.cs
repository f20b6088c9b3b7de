/*
 * Draws time series on a plot control for each tracked managed type or unmanaged resource. Each
 * tracked item gets a series object holding up to three data collectors, and each collected item
 * and enabled metric becomes one plot shape. Static tables give each metric's title, axis unit,
 * visibility in the two display modes and whether it is cumulative. UpdateSeries walks the
 * per-series table against one series to add, restyle or remove its shapes. Session, data and
 * counter handlers, detached from D in Dispose, feed into Reset, RefreshCollectors and
 * RebuildSeries. Plot changes are grouped in nestable BeginUpdate/EndUpdate pairs, so only the
 * outermost pair prunes vertical axes and redraws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.UI;

namespace MemoryProfilerUi
{
	internal sealed partial class PlotPanel : PresenterBase, s.nS, s.IPresenterComponent, IDisposable
	{
        /// <summary>
        /// Eight metrics drawn per tracked type or resource. UpdateSeries and RemoveAllShapes pass
        /// each PlotType to SeriesBase.GetCollector, whose cases cover all eight, so its throwing
        /// default is not reached from here. The array order sets each metric's shade in
        /// UpdateSeries.
        /// </summary>
        static private readonly SeriesDefinition[] UnmanagedSeriesDefs;
        /// <summary>
        /// Nineteen plot-wide metrics, toggled in ApplyDisplayMode through K.aJ by PlotKind and
        /// PlotType; the last four use the Unmanaged kind.
        /// </summary>
        static private readonly SeriesDefinition[] ManagedSeriesDefs;
		/// <summary>
		/// Nine base colors cycled by NextSeriesColor; a series' individual metrics are drawn in
		/// lighter shades of its base color.
		/// </summary>
		static readonly Color[] SeriesPalette = {Color.Green, Color.Yellow, Color.Magenta, 
            Color.Cyan, Color.Pink, Color.Gray, Color.DarkGray, Color.Turquoise, Color.YellowGreen};
		private sealed partial class SeriesDefinition
		{
		    internal SeriesDefinition(string title, string unit, s.PlotType plotKind, s.MetricKind plotType, bool showInLive, bool showInTotal, bool isCumulative) 
            {
                Title = title;
                Unit = unit;
                ShowInLive = showInLive;
                ShowInTotal = showInTotal;
                PlotKind = plotKind;
                PlotType = plotType;
                this.IsCumulative = isCumulative;
		    }
		    /// <summary>
		    /// Shorthand for a non-cumulative definition shown in both modes, used for the resource
		    /// rows of ManagedSeriesDefs.
		    /// </summary>
		    internal SeriesDefinition(string title, string unit, s.PlotType plotKind, s.MetricKind plotType) 
                : this(title, unit, plotKind, plotType, true, true, false)
            {
            }
		    /// <summary>
		    /// Shorthand that fixes PlotKind to PerType; most of the per-series table is built with
		    /// it.
		    /// </summary>
		    internal SeriesDefinition(string title, string unit, s.MetricKind plotType, bool showInLive, bool showInTotal, bool isCumulative) 
                : this(title, unit, s.PlotType.PerType, plotType, showInLive, showInTotal, isCumulative) 
            {
		    }
		    /// <summary>
		    /// True for exactly the four kinds that SeriesBase.GetCollector routes to the primary
		    /// collector.
		    /// </summary>
		    internal bool IsTotalKind
		    {
		        get
		        {
		            switch (PlotType)
		            {
		                case s.MetricKind.TotalInstances:
		                case s.MetricKind.TotalBytes:
		                case s.MetricKind.AllocsPerSec:
		                case s.MetricKind.BytesPerSec:
		                    return true;
		                default:
		                    return false;
		            }
		        }
		    }
		}
        private partial class SeriesBase
        {
            /// <summary>
            /// TypeSeries fills all three collectors, ResourceSeries only the primary and leaves
            /// the other two null. TypeName is copied from item.J once, at construction.
            /// </summary>
            protected SeriesBase(EZ item, ISeriesItem display, Color color, OR primary, Ds secondary, Ds tertiary) 
            {
                primaryCollector = primary;
                secondaryCollector = secondary;
                tertiaryCollector = tertiary;
                seriesColor = color;
                presenter = display;
                TypeName = item.J;
            }
            internal Color Color { get { return seriesColor; } }
            internal ISeriesItem Display { get { return presenter; } }
            /// <summary>
            /// Combines SE() of every non-null collector with &amp;=, which still calls each SE()
            /// after an earlier one returns false. A series with no collectors counts as ready.
            /// RefreshCollectors rebuilds the shapes of any series that is not ready.
            /// </summary>
            internal bool IsReady()
            {
                bool ready = true;
                if (primaryCollector != null)
                {
                    ready &= primaryCollector.SE();
                }
                if (secondaryCollector != null)
                {
                    ready &= secondaryCollector.SE();
                }
                if (tertiaryCollector != null)
                {
                    ready &= tertiaryCollector.SE();
                }
                return ready;
            }
            internal OR Collector { get { return primaryCollector; } }
            /// <summary>
            /// Totals and rates come from the primary collector, undisposed kinds from the
            /// secondary, live and disposed kinds from the tertiary. For a ResourceSeries the last
            /// two are null, so callers skip those metrics. Kinds outside these nine throw
            /// ArgumentException.
            /// </summary>
            internal Oq GetCollector(s.MetricKind plotType)
            {
				switch (plotType)
				{
					case s.MetricKind.TotalInstances:
					case s.MetricKind.TotalBytes:
					case s.MetricKind.AllocsPerSec:
					case s.MetricKind.BytesPerSec:
						return primaryCollector;
					case s.MetricKind.UndisposedInstances:
					case s.MetricKind.UndisposedBytes:
						return secondaryCollector;
					case s.MetricKind.LiveInstances:
					case s.MetricKind.LiveBytes:
					case s.MetricKind.DisposedInstances:
						return tertiaryCollector;
					default:
						throw new System.ArgumentException("realTimePlotType", "realTimePlotType");
				}
            }
        }
        private sealed partial class TypeSeries : SeriesBase
        {
            /// <summary>
            /// Builds Ok, Dl and DG collectors from the same type row. It also records whether the
            /// type is disposable, which UpdateSeries and RebuildSeries check in managed mode.
            /// </summary>
            internal TypeSeries(Om type, ISeriesItem display, Color color)
                : base(type, display, color, new Ok(type), new Dl(type), new DG(type))
		    {
                IsDisposable = type.B.IsDisposable;
		    }
        }
        private sealed class ResourceSeries : SeriesBase
        {
            /// <summary>
            /// Only a Wsk primary collector, built with option. Metrics routed to the secondary or
            /// tertiary collector get null from GetCollector and are not drawn.
            /// </summary>
            internal ResourceSeries(OW resource, ISeriesItem display, Color color, bool option) 
                : base(resource, display, color, new Wsk(resource, option), null, null)
            {
            }
        }
        private sealed partial class FixedValueSource : O.yD 
        {
            internal FixedValueSource(double value)
            {
                wo = value;
            }
            /// <summary>
            /// Two styles per point: slot 0 keeps the default and slot 1 is a label, matching the
            /// two Y slots written in FillDataPoint.
            /// </summary>
            public override O.VK[] GetSeriesStyles()
            {
                O.VK[] styles = new O.VK[2];
                styles[1] = O.VK.Label;
                return styles;
            }
            /// <summary>
            /// Writes the stored value into the first Y slot for every index, whatever the index,
            /// and returns false.
            /// </summary>
            public override bool FillDataPoint(int index, O.Vx point)
            {
                point.Y[0].l = wo;
                point.Y[1].k = "";
                return false;
            }
            public override int GetSeriesCount()
            {
                return 1;
            }
            internal double Value {
                get { 
                    return wo;
                }
                // s() is called after wo is assigned, so it runs with the new value.
                set {
                    wo = value;
                    this.s();
                }
            }
        }
        private sealed partial class ByteUnitFormatter : O.yh
        {
            internal ByteUnitFormatter(string[] units)
            {
                this.units = units;
            }
            /// <summary>
            /// Divides by 1024 while the value is above 10240 and a larger unit remains, then
            /// returns the accumulated scale and the chosen unit. Example with 5,000,000 and at
            /// least two units: one division gives about 4882.8, so the result is scale 1/1024 with
            /// units[1]. A value of 10240 or less keeps scale 1 and units[0].
            /// </summary>
            public O.yS FormatByteValue(double value, string format, string unit)
            {
                int index = 0;
                double scale = 1;
                while (value > 10240 && index < this.units.Length - 1)
                {
                    index++;
                    value /= 1024;
                    scale /= 1024;
                }
                return new O.yS(scale, this.units[index], null);
            }
        }
        /// <summary>
        /// Acts only when the value changes. It reapplies the offset to every PlotShape on the plot
        /// and redraws with qJ(true). UpdateSeries gives new shapes the same offset, so old and new
        /// shapes match.
        /// </summary>
        public bool IsHighlighted
        {
			get
			{
				return this.isHighlighted;
			}
			set
			{
				if (isHighlighted != value)
				{
				    isHighlighted = value;
				    i.Iz offset = isHighlighted ? new i.Iz(0, 0) : global::i.Iz.c;
				    foreach (O.PlotElement element in this.K.j.rD().Wb())
				    {
				        O.PlotShape shape = element as O.PlotShape;
				        if (shape != null)
				        {
				            shape.XU(offset);
				        }
				    }
				    this.K.j.qJ(true);
				}
			}
        }
	    /// <summary>
	    /// When the value changes, all series are recomputed in one update batch. UpdateSeries then
	    /// creates stacked shapes when true, or removes them when false.
	    /// </summary>
	    public bool IsStacked
	    {
			get
			{
				return this.isStacked;
			}
			set
			{
				if (isStacked != value)
				{
				    isStacked = value;
				    BeginUpdate();
				    try
				    {
				        QJ(false);
				        UpdateAllSeries();
				    }
				    finally
				    {
				        EndUpdate();
				    }
				}
			}
	    }
		/// <summary>
		/// Nesting counter: only the outermost BeginUpdate calls qe. Nested batches, such as
		/// ApplyDisplayMode calling RebuildSeries, suspend the plot only once.
		/// </summary>
		void BeginUpdate()
		{
			if (updateDepth == 0)
			{
				this.K.j.qe();
			}
			updateDepth++;
		}
		/// <summary>
		/// Each BeginUpdate needs exactly one EndUpdate, hence the try/finally at every call site.
		/// When the depth returns to zero, unused vertical axes are pruned before qi and qJ(true).
		/// An unmatched BeginUpdate would keep the depth above zero, and OnPlotLayoutChanged would
		/// then stop updating the range marker.
		/// </summary>
		void EndUpdate()
		{
			updateDepth--;
			if (updateDepth == 0)
			{
				RemoveUnusedAxes();
				this.K.j.qi();
				this.K.j.qJ(true);
			}
		}
		protected internal override void OnInitialized()
		{
		    base.OnInitialized();
		    hs();
		}
        /// <summary>
        /// Sets every metric's visibility (k) and q for the current mode, then rebuilds all series,
        /// all in one batch. A cumulative metric's q follows I; every other metric gets true.
        /// </summary>
        private void ApplyDisplayMode()
        {
            bool showCumulative = I;
			BeginUpdate();
			try
			{
				for (int index = 0; index < ManagedSeriesDefs.Length; index++)
				{
					SeriesDefinition definition = ManagedSeriesDefs[index];
					// With isManagedMode true this is !ShowInLive || ShowInTotal, and with it
					// false it is ShowInLive || !ShowInTotal. So "Total managed bytes" (live only)
					// is hidden in managed mode, and "Disposed instances" (total only) is hidden
					// otherwise.
					bool visible = definition.ShowInLive != isManagedMode || definition.ShowInTotal == isManagedMode;
					ISeriesItem item = this.K.aJ(definition.PlotKind, definition.PlotType);
					item.k = visible;
					item.q = definition.IsCumulative ? showCumulative : true;
				}
				for (int index = 0; index < UnmanagedSeriesDefs.Length; index++)
				{
					SeriesDefinition definition = UnmanagedSeriesDefs[index];
					bool visible = definition.ShowInLive != isManagedMode || definition.ShowInTotal == isManagedMode;
					// Per-series metrics are looked up by PlotType alone through hU, the same
					// lookup UpdateSeries uses to check f.
					ISeriesItem item = this.K.hU(definition.PlotType);
					item.k = visible;
					item.q = definition.IsCumulative ? showCumulative : true;
				}
				RebuildSeries();
			}
			finally
			{
				EndUpdate();
			}
		}
		/// <summary>
		/// Runs UpdateSeries for each series without forced removal, so existing shapes are kept
		/// and only missing or disabled ones change. In managed mode a type display's q is true
		/// only for disposable types; resource displays are not touched here.
		/// </summary>
		private void RebuildSeries()
		{
			BeginUpdate();
			try
			{
				QJ(false);
				foreach (TypeSeries series in typeSeries.Values)
				{
				    UpdateSeries(series, false);
					series.Display.q = !isManagedMode || series.IsDisposable;
				}
                foreach (ResourceSeries series in resourceSeries.Values)
                {
                    UpdateSeries(series, false);
                }
				hF();
				hs();
			}
			finally
			{
				EndUpdate();
			}
		}
        private void OnProfileDataChanged(object sender, EventArgs e)
        {
            hV();
        }
        private void OnPlotOptionsChanged(object sender, System.EventArgs e)
        {
            hV();
        }
        private void OnPlotLayoutChanged(object sender, System.EventArgs e)
        {
        	// Skipped while an update batch is open.
        	if (updateDepth == 0)
        	{
        	    UpdateRangeMarker();
        	}
        }
        private void OnRefreshRequested(object sender, System.EventArgs e)
        {
            // Does nothing until profileSource is set.
            if (profileSource != null)
			{
				profileSource.ur();
			}
        }
        private void OnSessionChanged(object sender, System.EventArgs e)
        {
			// Collectors are refreshed before RebuildSeries, so rebuilding works from what the
			// collectors hold after SE().
			RefreshCollectors();
			RebuildSeries();
        }
		private void OnDataCleared(object sender, System.EventArgs e)
		{
			Reset(false);
		}
		private void OnSessionStarted(object sender, System.EventArgs e)
		{
			Reset(true);
		}
		private void OnCountersUpdated(object sender, OG e)
		{
			RefreshCollectors();
		}
		/// <summary>
		/// Clears the plot, refreshes the collectors and rebuilds the series, in that order.
		/// resetView only decides whether ClearPlot also calls rv and rF(Both). OnDataCleared
		/// passes false and OnSessionStarted passes true.
		/// </summary>
		private void Reset(bool resetView)
		{
			ClearPlot(resetView);
			RefreshCollectors();
			RebuildSeries();
		}
		private void ClearPlot(bool resetView)
		{
			// The selection is released before series are removed. rangeMarker is nulled after qw,
			// so UpdateRangeMarker will not call qA on a marker from the cleared plot.
			ReleaseSelectedItem();
			RemoveAllSeries();
			O.PlotControl plot = this.K.j;
			plot.qw();
			captions.Clear();
			rangeMarker = null;
			plot.qr(O.Kc.Vertical);
			if (resetView)
			{
				plot.rv();
				plot.rF(O.hS.Both);
			}
		}
		private void RefreshCollectors()
		{
			bool reset = false;
			// Each collector's SE() has its own if, so all six are called every time. Any false
			// result triggers QJ(true) further down.
			if (!instanceCounts.SE())
			{
				reset = true;
			}
			if (!liveInstances.SE())
			{
				reset = true;
			}
			if (!byteCounts.SE())
			{
				reset = true;
			}
			if (!rateCounts.SE())
			{
				reset = true;
			}
			if (!gcCounts.SE())
			{
				reset = true;
			}
			if (!resourceCounts.SE())
			{
				reset = true;
			}
		    Wsc source;
		    foreach (O.PlotCaption caption in captions)
		    {
                source = caption.Ok() as Wsc;
		        if (source != null)
		        {
		            source.kB();
		        }
		    }
		    BeginUpdate();
			try
			{
				if (reset)
				{
				    QJ(true);
				}
				// Only series whose own collectors are not ready are redrawn with rebuild true,
				// which removes their shapes before recreating them.
				foreach (TypeSeries series in typeSeries.Values)
				{
					if (!series.IsReady())
					{
					    UpdateSeries(series, true);
					}
				}
                foreach (ResourceSeries series in resourceSeries.Values)
                {
                    if (!series.IsReady())
                    {
                        UpdateSeries(series, true);
                    }
                }
			}
			finally
			{
				EndUpdate();
			}
		}
		/// <summary>
		/// Detaches the panel's handlers from K's and D's events before base disposal, so those
		/// events no longer call into this panel.
		/// </summary>
		public override void Dispose()
		{
            this.K.J -= this.OnPlotReset;
            this.K.x -= this.OnPlotOptionsChanged;
            this.K.g -= this.OnPlotLayoutChanged;
			D.l -= this.OnSessionChanged;
			D.A -= this.OnDataCleared;
			D.w -= this.OnSessionStarted;
			D.FO(new Oh(OnCountersUpdated));
			D.p -= OnRefreshRequested;
			D.r -= OnProfileDataChanged;
			base.Dispose();
		}
		/// <summary>
		/// totalSeries guards the whole selection. When it is set, selectedPanel and selectedItem
		/// are removed from the plot and all three fields are cleared together; when it is null
		/// nothing happens.
		/// </summary>
		public void ReleaseSelectedItem()
		{
			if (totalSeries != null)
			{
				O.PlotControl plot = this.K.j;
				plot.sF((O.Px)selectedPanel);
				plot.qA((O.PlotElement)selectedItem);
				selectedPanel = null;
				totalSeries = null;
				selectedItem = null;
			}
		}
		/// <summary>
		/// Dragging updates both D.T and totalSeries.Value, while a plain move (OnMarkerMoved)
		/// updates D.T only. This handler needs a non-null totalSeries.
		/// </summary>
		private void OnMarkerDragged(object sender, O.Pe e)
		{
			D.T = e.g;
			totalSeries.Value = e.g;
		}
		private void OnMarkerMoved(object sender, O.Pe e)
		{
			D.T = e.g;
		}
		public void MarkSeriesVisible(s.PlotType plotKind, s.MetricKind plotType)
		{
			// Sets f on the plot-wide display found by kind and metric through K.aJ.
			this.K.aJ(plotKind, plotType).f = true;
		}
		public void MarkSeriesHidden(s.PlotType plotKind, s.MetricKind plotType)
		{
			this.K.aJ(plotKind, plotType).f = false;
		}
		/// <summary>
		/// Always removes the previous marker. A new one is created only when K.t is true and
		/// profileSource is set: a horizontal caption fed by profileSource, using the plot's font.
		/// It is not added to captions, so RefreshCollectors does not call kB on it.
		/// </summary>
		private void UpdateRangeMarker()
		{
			O.PlotControl plot = this.K.j;
			if (rangeMarker != null)
			{
				plot.qA((O.PlotElement)rangeMarker);
			}
			rangeMarker = null;
			if (this.K.t && profileSource != null)
			{
				rangeMarker = new O.PlotCaption(plot.qq(), O.Kc.Horizontal, (O.yD)profileSource);
				rangeMarker.wj(new FontDescr(this.K.j.Font));
				plot.rZ((O.PlotElement)rangeMarker);
			}
		}
		/// <summary>
		/// Removes one metric's shapes from both the plot and the collector, so UpdateSeries can
		/// recreate them. A Ds collector is cleared through its Op list for the kind. Any other
		/// collector is cast to OR, and each item's own shape from ah is removed.
		/// </summary>
		private void RemoveSeriesShapes(SeriesDefinition definition, Oq collector)
		{
			O.PlotControl plot = this.K.j;
			EN items = collector.j;
			for (int index = 0; index < items.N; index++)
			{
				Oj item = items[index];
				Ds dataSeries = collector as Ds;
				if (dataSeries != null)
				{
					O.PlotShape[] shapes = dataSeries.Op(definition.PlotType);
					for (int shapeIndex = 0; shapeIndex < shapes.Length; shapeIndex++)
					{
						plot.qA(shapes[shapeIndex]);
						dataSeries.Ob(shapes[shapeIndex]);
					}
				}
				else
				{
					OR rangeSeries = collector as OR;
					O.PlotShape shape = rangeSeries.ah(item, definition.PlotType);
					if (shape != null)
					{
						plot.qA((O.PlotElement)shape);
						collector.Ob(shape);
					}
				}
			}
		}
        /// <summary>
        /// Starts from every plot item, drops those referenced by any shape's oR(), and removes the
        /// remaining vertical yP axes. Horizontal axes are kept even when nothing refers to them.
        /// GetValueAxis recreates a vertical axis when its unit is needed again.
        /// </summary>
        private void RemoveUnusedAxes()
        {
            O.PlotControl plot = this.K.j;
            List<O.PlotItem> unused = new List<O.PlotItem>();
            unused.AddRange(plot.qs());
            foreach (O.PlotElement element in plot.rD().Wb())
            {
                O.PlotShape shape = element as O.PlotShape;
                if (shape != null)
                {
                    unused.Remove((O.PlotItem)shape.oR());
                }
            }
            foreach (O.PlotItem item in unused)
            {
                O.yP axis = item as O.yP;
                if (axis != null)
                {
                    if (item.t() == O.Kc.Vertical)
                    {
                        plot.rH(item);
                    }
                }
            }
        }
		/// <summary>
		/// Chooses one of the six panel-wide collectors by plot kind and metric. Example: (Managed,
		/// Roots) gives rateCounts, (Unmanaged, TotalBytes) gives resourceCounts, and (Unmanaged,
		/// LiveBytes) gives null. Unknown managed metrics and unknown kinds throw
		/// ArgumentException.
		/// </summary>
		private Oq GetCounterCollector(s.PlotType plotKind, s.MetricKind plotType)
		{
			switch (plotKind)
			{
				case s.PlotType.Managed:
					switch (plotType)
					{
						case s.MetricKind.TotalInstances:
						case s.MetricKind.TotalBytes:
						case s.MetricKind.AllocsPerSec:
						case s.MetricKind.BytesPerSec:
							return instanceCounts;
						case s.MetricKind.UndisposedInstances:
						case s.MetricKind.UndisposedBytes:
							return byteCounts;
						case s.MetricKind.LiveInstances:
						case s.MetricKind.LiveBytes:
						case s.MetricKind.DisposedInstances:
							return liveInstances;
						case s.MetricKind.Gen0Collects:
						case s.MetricKind.Gen1Collects:
						case s.MetricKind.Gen2Collects:
						case s.MetricKind.Roots:
						case s.MetricKind.NonNullRoots:
						case s.MetricKind.BytesMoved:
							return rateCounts;
						case s.MetricKind.InstanceRefs:
						    return gcCounts;
						default:
							throw new ArgumentException("Invalid plotType", "plotType");
					}
				case s.PlotType.Unmanaged:
					switch (plotType)
					{
						case s.MetricKind.TotalInstances:
						case s.MetricKind.TotalBytes:
						case s.MetricKind.AllocsPerSec:
						case s.MetricKind.BytesPerSec:
							return resourceCounts;
						default:
							return null;
					}
				default:
					throw new ArgumentException("Invalid plotKind supplied.", "plotKind");
			}
		}
		/// <summary>
		/// Returns the first vertical axis whose gZ() equals the unit, comparing an empty unit as
		/// null. Otherwise it creates a new vertical axis, registers it with qF and rY, and returns
		/// it.
		/// </summary>
		private O.yP GetValueAxis(string unit)
		{
			O.PlotControl plot = this.K.j;
			foreach (O.PlotItem item in plot.qs())
			{
			    if (item.t() == O.Kc.Vertical)
			    {
			        string title = unit == null || unit.Length > 0 ? unit : null;
			        O.yP axis = (O.yP)item;
			        if (axis.gZ() == title)
			        {
			            return axis;
			        }
			    }
			}
			O.yy created = new O.yy(O.Kc.Vertical, unit, "", 8);
			// Only the two byte-based units get an extra i(...) setting on the new axis.
			if (unit == "Bytes")
			{
				created.i(vz);
			}
			else if (unit == "Bytes/sec")
			{
				created.i(wb);
			}
			plot.qF(created);
			plot.rY(created);
			return created;
		}
		private Color NextSeriesColor()
		{
			// Picks the color by the combined series count before the new series is stored.
			// Example: 3 type series plus 7 resource series gives 10 % 9 = 1, which is Yellow; the
			// first series ever added gets Green.
			return SeriesPalette[(typeSeries.Count + resourceSeries.Count) % SeriesPalette.Length];
		}
        /// <summary>
        /// Moves each channel a seventh of its distance to 255 per step, so step 0 keeps the base
        /// color and step 7 reaches white. Example: Green (0,128,0) at step 2 becomes about
        /// (72,164,72).
        /// </summary>
        Color LightenColor(Color baseColor, int step)
        {
            float redStep = (255F - baseColor.R) / 7;
            float greenStep = (255F - baseColor.G) / 7;
            float blueStep = (255F - baseColor.B) / 7;
            return Color.FromArgb((byte)(baseColor.R + redStep * step), (byte)(baseColor.G + greenStep * step), (byte)(baseColor.B + blueStep * step));
        }
        /// <summary>
        /// Brings one series' shapes in line with the current mode, flags and IsStacked state,
        /// metric by metric in UnmanagedSeriesDefs order. Missing shapes are created, disabled
        /// metrics lose theirs, and rebuild forces existing shapes to be recreated. Axes are pruned
        /// and the plot redrawn at the end.
        /// </summary>
        private void UpdateSeries(SeriesBase series, bool rebuild)
        {
            // Same offset rule as IsHighlighted, so new shapes match existing ones.
            i.Iz offset = isHighlighted ? new i.Iz(0, 0) : global::i.Iz.c;
			// Counts the enabled metrics seen so far, so the n-th enabled metric is drawn with
			// LightenColor step n-1, where step 0 is the base color.
			int shade = -1;
            var plot = this.K.j;
            for (int index = 0; index < UnmanagedSeriesDefs.Length; index++)
            {
                SeriesDefinition definition = UnmanagedSeriesDefs[index];
                bool enabled;
                // In managed mode only disposable types draw the ShowInTotal metrics, and resource
                // series draw nothing. Otherwise every ShowInLive metric is drawn.
                if (isManagedMode)
                {
                    if (series is TypeSeries)
                    {
                        enabled = definition.ShowInTotal && ((TypeSeries)series).IsDisposable;
                    }
                    else
                    {
                        enabled = false;
                    }
                }
                else
                {
                    enabled = definition.ShowInLive;
                }
				if (enabled)
				{
					shade++;
				}
                // Null for a ResourceSeries on secondary and tertiary metrics, which skips them
                // entirely.
                Oq collector = series.GetCollector(definition.PlotType);
                if (collector != null)
                {
                    Ds dataSeries = collector as Ds;
                    OR rangeSeries = collector as OR;
                    EN items = collector.j;
                    ISeriesItem plotItem = this.K.hU(definition.PlotType);
                    // Drawn only if the metric is enabled, its plot-wide display from hU has f
                    // set, and the series display has f set. Otherwise the else branch removes all
                    // of the metric's shapes.
                    if (enabled && plotItem.f && series.Display.f)
                    {
                        if (rebuild)
                        {
                            RemoveSeriesShapes(definition, collector);
                        }
                        O.yP axis = GetValueAxis(definition.Unit);
                        string title = UnmanagedSeriesDefs[index].Title;
                        // Example title: "Live bytes: ", a line break, then the type name.
                        title += ": \r\n" + series.TypeName;
                        Color color = this.LightenColor(series.Color, shade);
                        for (int itemIndex = 0; itemIndex < items.N; itemIndex++)
                        {
                            Oj item = items[itemIndex];
                            // OR collectors get one plain shape per item, created only if ah finds
                            // none yet.
                            if (rangeSeries != null)
                            {
                                if (rangeSeries.ah(item, definition.PlotType) == null)
                                {
                                    O.yD source = rangeSeries.aQ(item, definition.PlotType);
                                    O.PlotShape shape = new O.PlotShape(plot.qq(), axis, source);
                                    shape.D(title);
                                    shape.XK(color);
                                    shape.XU(offset);
                                    plot.rZ(shape);
                                    rangeSeries.ON(shape);
                                }
                            }
                            else
                            {
                                // Ds collectors always keep a total shape per item, drawn with a
                                // PB marker and n.s of 0. A second, stacked shape exists only
                                // while isStacked is true.
                                O.PlotShape totalShape = dataSeries.t(item, definition.PlotType, false);
                                if (totalShape == null)
                                {
                                    O.yD source = dataSeries.O(item, definition.PlotType, false);
                                    totalShape = new O.PlotShape(plot.qq(), axis, source);
                                    totalShape.D(title);
                                    totalShape.n.s = 0;
                                    totalShape.n.H = new O.PB(5, new Size(4, 4), new O.ym(color, 1, GraphicsUnit.Point));
                                    totalShape.n.H.MU(GraphicsUnit.Point);
                                    totalShape.XU(offset);
                                    plot.rZ(totalShape);
                                    dataSeries.ON(totalShape);
                                }
                                O.PlotShape stackedShape = dataSeries.t(item, definition.PlotType, true);
                                if (isStacked)
                                {
                                    if (stackedShape == null)
                                    {
                                        O.yD source = dataSeries.O(item, definition.PlotType, true);
                                        stackedShape = new O.PlotShape(plot.qq(), axis, source);
                                        stackedShape.D(title);
                                        stackedShape.XK(color);
                                        stackedShape.XU(offset);
                                        plot.rZ(stackedShape);
                                        dataSeries.ON(stackedShape);
                                    }
                                    // Links the stacked shape to its total shape through rD().D on
                                    // every pass, even when both already existed.
                                    plot.rD().D(stackedShape, totalShape);
                                }
                                else
                                {
                                    // When not stacked, a leftover stacked shape is removed, so
                                    // only the total shape stays.
                                    if (stackedShape != null)
                                    {
                                        plot.qA((O.PlotElement)stackedShape);
                                        dataSeries.Ob(stackedShape);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        O.PlotShape[] shapes = collector.Op(definition.PlotType);
                        for (int shapeIndex = 0; shapeIndex < shapes.Length; shapeIndex++)
                        {
                            plot.qA((O.PlotElement)shapes[shapeIndex]);
                            collector.Ob(shapes[shapeIndex]);
                        }
                    }
                }
            }
            // Disabling a metric can leave an axis without shapes, so axes are pruned here as well
            // as in EndUpdate.
            RemoveUnusedAxes();
			plot.qJ(true);
        }
		private void UpdateAllSeries()
		{
			foreach (TypeSeries series in typeSeries.Values)
			{
				UpdateSeries(series, false);
			}
			foreach (ResourceSeries series in resourceSeries.Values)
			{
				UpdateSeries(series, false);
			}
		}
		/// <summary>
		/// Sets K.w before the series exists and takes the next palette color from the current
		/// counts. The series is stored under the type, replacing any entry with the same key, and
		/// drawn immediately.
		/// </summary>
		private void AddTypeSeries(ManagedType type)
		{
			this.K.w = true;
			Om row = D.Fn(type);
			Color clr = NextSeriesColor();
			ISeriesItem display = this.K.aF(C.GetNestedName(type), NextSeriesColor());
			TypeSeries series = new TypeSeries(row, display, clr);
			this.typeSeries[type] = series;
			this.UpdateSeries(series, false);
		}
		/// <summary>
		/// Removes every shape of each per-series metric from both the plot and its collector; null
		/// collectors of resource series are skipped.
		/// </summary>
		private void RemoveAllShapes(SeriesBase series)
		{
			for (int index = 0; index < UnmanagedSeriesDefs.Length; index++)
			{
				SeriesDefinition definition = UnmanagedSeriesDefs[index];
				Oq collector = series.GetCollector(definition.PlotType);
				if (collector != null)
				{
					O.PlotShape[] shapes = collector.Op(definition.PlotType);
					for (int shapeIndex = 0; shapeIndex < shapes.Length; shapeIndex++)
					{
						this.K.j.qA(shapes[shapeIndex]);
						collector.Ob(shapes[shapeIndex]);
					}
				}
			}
		}
	    /// <summary>
	    /// Does nothing when the type has no series. Otherwise it removes the shapes, then the
	    /// display, then the entry, and recomputes K.w.
	    /// </summary>
	    private void RemoveTypeSeries(ManagedType type)
		{
			TypeSeries series;
			if (typeSeries.TryGetValue(type, out series))
			{
				RemoveAllShapes(series);
				this.K.Qa(series.Display);
				typeSeries.Remove(type);
				UpdateHasSeries();
			}
		}
		private void UpdateHasSeries()
		{
			// K.w stays true while at least one type or resource series remains.
			this.K.w = typeSeries.Count != 0 || resourceSeries.Count != 0;
		}
		internal void RemoveResourceSeries(UnmanagedResource resource)
		{
            ResourceSeries series;
			if (resourceSeries.TryGetValue(resource, out series))
			{
				RemoveAllShapes(series);
				this.K.Qa(series.Display);
				resourceSeries.Remove(resource);
				UpdateHasSeries();
			}
		}
		/// <summary>
		/// Each dictionary is cleared only after its loop, because changing a Dictionary during
		/// foreach throws InvalidOperationException. UpdateHasSeries runs after the batch closes
		/// and sets K.w false.
		/// </summary>
		void RemoveAllSeries()
		{
			BeginUpdate();
			try
			{
				foreach (KeyValuePair<ManagedType, TypeSeries> entry in typeSeries)
				{
					RemoveAllShapes(entry.Value);
					this.K.Qa(entry.Value.Display);
				}
				typeSeries.Clear();
                foreach (KeyValuePair<UnmanagedResource, ResourceSeries> entry in resourceSeries)
                {
                    RemoveAllShapes(entry.Value);
                    this.K.Qa(entry.Value.Display);
                }
				resourceSeries.Clear();
			}
			finally
			{
				EndUpdate();
			}
			UpdateHasSeries();
		}
		private void OnPlotReset(object sender, System.EventArgs e)
		{
			QJ(false);
		}
        /// <summary>
        /// Array order matters: shade in UpdateSeries follows the order of UnmanagedSeriesDefs,
        /// whose last two entries use the Managed kind instead of PerType.
        /// </summary>
        static PlotPanel()
        {
            UnmanagedSeriesDefs = new SeriesDefinition[8]; 
            UnmanagedSeriesDefs[0] = new SeriesDefinition("Total instances", "Instances", s.MetricKind.TotalInstances, true, true, true);
            UnmanagedSeriesDefs[1] = new SeriesDefinition("Live instances", "Instances", s.MetricKind.LiveInstances, true, true, false);
            UnmanagedSeriesDefs[2] = new SeriesDefinition("Total bytes", "Bytes", s.MetricKind.TotalBytes, true, false, true);
            UnmanagedSeriesDefs[3] = new SeriesDefinition("Live bytes", "Bytes", s.MetricKind.LiveBytes, true, false, false);
            UnmanagedSeriesDefs[4] = new SeriesDefinition("Allocs/sec", "Allocs/sec", s.MetricKind.AllocsPerSec, true, false, false);
            UnmanagedSeriesDefs[5] = new SeriesDefinition("Bytes/sec", "Bytes/sec", s.MetricKind.BytesPerSec, true, false, false);
            UnmanagedSeriesDefs[6] = new SeriesDefinition("Disposed instances", "Instances", s.PlotType.Managed, s.MetricKind.DisposedInstances, false, true, true);
            UnmanagedSeriesDefs[7] = new SeriesDefinition("Undisposed instances", "Instances", s.PlotType.Managed, s.MetricKind.UndisposedInstances, false, true, true);
            ManagedSeriesDefs = new SeriesDefinition[19];
            ManagedSeriesDefs[0] = new SeriesDefinition("Total managed instances", "Instances", s.PlotType.Managed, s.MetricKind.TotalInstances, true, true, true);
            ManagedSeriesDefs[1] = new SeriesDefinition("Live managed instances", "Instances", s.PlotType.Managed, s.MetricKind.LiveInstances, true, true, false);
            ManagedSeriesDefs[2] = new SeriesDefinition("Total managed bytes", "Bytes", s.PlotType.Managed, s.MetricKind.TotalBytes, true, false, true);
            ManagedSeriesDefs[3] = new SeriesDefinition("Live managed bytes", "Bytes", s.PlotType.Managed, s.MetricKind.LiveBytes, true, false, false);
            ManagedSeriesDefs[4] = new SeriesDefinition("Managed allocs/sec", "Allocs/sec", s.PlotType.Managed, s.MetricKind.AllocsPerSec, true, false, false);
            ManagedSeriesDefs[5] = new SeriesDefinition("Managed bytes/sec", "Bytes/sec", s.PlotType.Managed, s.MetricKind.BytesPerSec, true, false, false);
            ManagedSeriesDefs[6] = new SeriesDefinition("Disposed instances", "Instances", s.PlotType.Managed, s.MetricKind.DisposedInstances, false, true, true);
            ManagedSeriesDefs[7] = new SeriesDefinition("Undisposed instances", "Instances", s.PlotType.Managed, s.MetricKind.UndisposedInstances, false, true, true);
            ManagedSeriesDefs[8] = new SeriesDefinition("Gen #0 GCs", "", s.PlotType.Managed, s.MetricKind.Gen0Collects, true, true, false);
            ManagedSeriesDefs[9] = new SeriesDefinition("Gen #1 GCs", "", s.PlotType.Managed, s.MetricKind.Gen1Collects, true, true, false);
            ManagedSeriesDefs[10] = new SeriesDefinition("Gen #2 GCs", "", s.PlotType.Managed, s.MetricKind.Gen2Collects, true, true, false);
            ManagedSeriesDefs[11] = new SeriesDefinition("Root references", "", s.PlotType.Managed, s.MetricKind.Roots, true, true, false);
            ManagedSeriesDefs[12] = new SeriesDefinition("Non-null root references", "", s.PlotType.Managed, s.MetricKind.NonNullRoots, true, true, false);
            ManagedSeriesDefs[13] = new SeriesDefinition("Instance references", "", s.PlotType.Managed, s.MetricKind.InstanceRefs, true, true, false);
            ManagedSeriesDefs[14] = new SeriesDefinition("Bytes moved", "Bytes", s.PlotType.Managed, s.MetricKind.BytesMoved, true, true, false);
            ManagedSeriesDefs[15] = new SeriesDefinition("Total resource instances", "Instances", s.PlotType.Unmanaged, s.MetricKind.TotalInstances);
            ManagedSeriesDefs[16] = new SeriesDefinition("Total resource bytes", "Bytes", s.PlotType.Unmanaged, s.MetricKind.TotalBytes);
            ManagedSeriesDefs[17] = new SeriesDefinition("Resource allocs/sec", "Allocs/sec", s.PlotType.Unmanaged, s.MetricKind.AllocsPerSec);
            ManagedSeriesDefs[18] = new SeriesDefinition("Resource bytes/sec", "Bytes/sec", s.PlotType.Unmanaged, s.MetricKind.BytesPerSec);
        }
	}
}
