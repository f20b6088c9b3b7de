using System;
using System.Drawing;
using System.Globalization;
using System.Collections;
using GaltaVan.Util;
using GaltaVan.UI;
using GaltaVan.Drawing;
using GaltaVan.Diagnostics;
using GaltaVan.Collections;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Plot is a class containing all of the definitions that "make up
	/// a plot" (data from the user, current scaling, actual pixel
	/// values, etc).  Once a plot is made, the Plot contains all
	/// pertinent information about the plot, except the size of the
	/// client area in which it resides.  The Plot does contain the
	/// normalized size of the plot area.
	/// </summary>
	public partial class Plot : IDisposable
	{
		private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.UI.Plots.Plot");

		/// <summary>
		/// Index 0 and 1 are the two label layers; DrawLabels and addPlotText take the layer as
		/// this index, so any other value throws.
		/// </summary>
		private FastPlotTextVector[] labelLists = new FastPlotTextVector[2];
		/// <summary>
		/// Filled in parallel with labelLists by DrawLabels; each placed label adds one entry to
		/// the list of the same layer.
		/// </summary>
		private FastDrawnPlotTextVector[] seriesLists = new FastDrawnPlotTextVector[2];
		/// <summary>
		/// Built once on first call to GetCombinedSeries and then reused; nothing here clears it,
		/// so later series are not included.
		/// </summary>
		private DrawnPlotText[] combinedSeries;
		private RectangleF plotArea;
		private RectangleF bounds;
		private RectangleF contentArea;
		private GraphicsScale renderer;
		private PlotPart[] selectedItems;
		protected IPlotListener Host;
		private CultureInfo culture;
		/// <summary>
		/// Per-axis start and end offsets computed in LayoutGraph, parallel to entries by index;
		/// reallocated only when the axis count changes.
		/// </summary>
		private AxisPosition[] itemOffsets;
		/// <summary>
		/// Scratch buffer for collision tests in DrawLabels; it grows to the largest label count
		/// seen and is never shrunk.
		/// </summary>
		private RectangleF[] labelRects;
		public event PlotPartEventHandler PlotPartRemoved;
		private ArrayList entries = new ArrayList(5);
		private ArrayList items = new ArrayList(5);
		protected Point Origin = new Point(0, 0);
		internal bool drawPlotPartRect = true;
		internal PenDescr plotPartRectPen = new PenDescr(Color.LightGray, 0.75f,
			GraphicsUnit.Point);
		private HybridBrush background = HybridBrushes.Black;
		private HybridBrush foreground = new HybridSolidBrush(Color.FromArgb(0, 0, 128));
		internal bool optimizeDrawing = true;
		private float scale = 1f;
		/// <summary>
		/// Maximum distance, in the units distanceFromPoint returns, for getPlotPartAt to report a hit.
		/// </summary>
		internal int HitTolerance = 2;
		/// <summary>
		/// 1 at default scale, 100 otherwise; rich text sizes are multiplied by it before measuring
		/// and divided after, so non-default scales keep two extra digits.
		/// </summary>
		internal float RichTextScaler = 1f;
		private ArrayList overlays = new ArrayList();
		/// <summary>
		/// Made on the first label measured, as it holds a native formatter (NativeGaltaVanUI.dll).
		/// </summary>
		private RichText richText;
		private ArrayList links = new ArrayList();
		private bool isActive;
		private bool isSuspended;

		public Plot(IPlotListener host, CultureInfo culture)
		{
			Host = host;
			this.culture = culture;
			for (int i = 0; i < 2; i++)
			{
				labelLists[i] = new FastPlotTextVector();
				seriesLists[i] = new FastDrawnPlotTextVector();
			}
		}
		public Plot(CultureInfo culture) : this(null, culture)
		{
		}
		public Plot(IPlotListener host) : this(host, CultureInfo.CurrentUICulture)
		{
		}
		public Plot() : this(null, CultureInfo.CurrentUICulture)
		{
		}
		public bool Active
		{
			get
			{
				return isActive;
			}
			// Pushes the new state to every item only on a real change, so repeated sets cost
			// nothing.
			set
			{
				if (isActive != value)
				{
					isActive = value;
					foreach (PlotPart curData in items)
					{
						curData.Active = value;
					}
				}
			}
		}
		protected void OnItemsChanged(PlotPartEventArgs e)
		{
			if (null != PlotPartRemoved)
				PlotPartRemoved(this, e);
		}
		/// <summary>
		/// Transparent clears the fill so nothing is painted; a brush of the same colour is kept
		/// rather than replaced.
		/// </summary>
		public void setBkColor(Color c)
		{
			if (c == Color.Transparent)
			{
				background = null;
				return;
			}

			if (!(background is HybridSolidBrush) ||
				((HybridSolidBrush)background).Color != c)
				background = new HybridSolidBrush(c);
		}
		/// <summary>
		/// Reports Transparent both when there is no fill and when the fill is not a plain colour
		/// brush.
		/// </summary>
		public Color GetBackground()
		{
			if (background is HybridSolidBrush)
				return ((HybridSolidBrush)background).Color;
			else
				return Color.Transparent;
		}
		public void setPlotPartBkColor(Color c)
		{
			if (c == Color.Transparent)
			{
				foreground = null;
				return;
			}

			if (!(foreground is HybridSolidBrush) ||
				((HybridSolidBrush)foreground).Color != c)
				foreground = new HybridSolidBrush(c);
		}
		public Color getPlotPartBkColor()
		{
			if (foreground is HybridSolidBrush)
				return ((HybridSolidBrush)foreground).Color;
			else
				return Color.Transparent;
		}
		public bool GetBorderVisible()
		{
			return optimizeDrawing;
		}
		/// <summary>
		/// Despite its name and the parameter name this sets optimizeDrawing.
		/// </summary>
		public void SetBorderVisible(bool showLegend)
		{
			optimizeDrawing = showLegend;
		}
		public bool OneToOneResolution
		{
			get
			{
				return scale == 1f;
			}
		}
		public float DeviceUnitSize
		{
			get
			{
				return scale;
			}
			set
			{
				scale = value;
			}
		}
		public bool IsSuspended
		{
			get { return isSuspended; }
			internal set { isSuspended = value; }
		}
		public GraphicsScale GraphicsScale
		{
			get
			{
				return renderer;
			}
			// Setting a scale also resets the rich text scaler and the resolution of the rich-text
			// formatter, once there is one.
			set
			{
				renderer = value;
				float f = renderer.Dpi;
				RichTextScaler = OneToOneResolution ? 1 : 100;
				// Twips are 1/1440 inch, so at 96 dpi and a scale other than 1:1 the device ratio
				// is 9600 per 1440 twips.
				if (richText != null)
					richText.setTwipsResolution(new ScaleXY((int)(f * RichTextScaler), 1440, (int)(f * RichTextScaler), 1440));
			}
		}
		public CultureInfo PlotCulture
		{
			get 
			{
				return culture;
			}
			set 
			{
				// Null is rejected so formatting always has a culture to use.
				if (value == null)
					throw new ArgumentNullException();
				else
					culture = value;
			}
		}
		public RectangleF PlotPartArea
		{
			get
			{
				return plotArea;
			}
		}
		public RectangleF GraphBounds
		{
			get
			{
				return bounds;
			}
		}
		internal PointF PlotOrigin
		{
			get
			{
				return new PointF(plotArea.Left, plotArea.Top);
			}
		}
		public RectangleF InnerRect
		{
			get
			{
				return contentArea;
			}
		}
		/// <summary>
		/// Returns the closest item only when it lies within HitTolerance; with no items, or all
		/// too far, returns null. On ties the earlier item wins.
		/// </summary>
		public PlotPart getPlotPartAt(Point point)
		{
			PlotPart dataMatch = null;
			float dataDistance = 0;

			for (int i = 0; i < items.Count; i++)
			{
				// The first item always becomes the candidate so dataDistance starts from a real
				// distance.
				float distance = ((PlotPart)items[i]).distanceFromPoint(point);
				if (dataMatch == null || distance < dataDistance)
				{
					dataDistance = distance;
					dataMatch = (PlotPart)items[i];
				}
			}

			if (dataMatch != null && dataDistance <= HitTolerance)
				return dataMatch;
			else
				return null;
		}

		public PlotPart GetItemAt(int i)
		{
			if (i < 0 || i >= items.Count)
				return null;
			return (PlotPart)items[i];
		}

		public PlotPart[] getPlotParts()
		{
			PlotPart[] dataInfo = new PlotPart[items.Count];
			items.CopyTo(dataInfo);
			return dataInfo;
		}

		/// <summary>
		/// The element learns its host before it is listed, so it can reach the plot from then on.
		/// </summary>
		public void addAxis(Axis axis)
		{
			axis.setPlot(this);
			entries.Add(new AxisData(axis));
		}

		public void removeAxis(Axis axis)
		{
			if (axis != null)
			{
				int i;
				int iCount = entries.Count;
				// Linear scan for reference equality; only the first matching entry is disposed
				// and removed.
				for (i = 0; i < iCount && ((AxisData)entries[i]).axis != axis; i++)
					;
				if (i < iCount)
				{
					((AxisData)entries[i]).axis.Dispose();
					entries.RemoveAt(i);
				}
			}
		}

		public void removeAllAxes(AxisType axisType)
		{
			// Walks backwards so RemoveAt does not shift entries still to be visited.
			int i = entries.Count;
			while (--i >= 0)
			{
				AxisData axis = (AxisData)entries[i];
				if (axis.axis.AxisType == axisType)
				{
					axis.axis.Dispose();
					entries.RemoveAt(i);
				}
			}
		}
		public Axis[] getAxes()
		{
			Axis[] axes = new Axis[entries.Count];
			for (int i = 0; i < entries.Count; i++)
			{
				axes[i] = ((AxisData)entries[i]).axis;
			}
			return axes;
		}
		/// <summary>
		/// Returns the first entry whose sameInfo accepts the state, or null when none does.
		/// </summary>
		public Axis findAxis(AxisInfo aPos)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				AxisData axis = (AxisData)entries[i];
				if (axis.axis.sameInfo(aPos))
					return axis.axis;
			}
			return null;
		}
		public void addPlotPart(PlotPart data)
		{
			items.Add(data);
			data.setPlot(this);
			data.Active = isActive;
		}
		/// <summary>
		/// An unknown or null 'before' item appends at the end instead of failing.
		/// </summary>
		public void InsertItemBefore(PlotPart data, PlotPart before)
		{
			int i = items.IndexOf(before);
			if (i < 0)
				items.Add(data);
			else
				items.Insert(i, data);
			data.setPlot(this);
			data.Active = isActive;
		}
		public void InsertItemAt(PlotPart data, int index)
		{
			items.Insert(index, data);
			data.setPlot(this);
			data.Active = isActive;
		}
		public void AddLink(PlotPart data1, PlotPart data2)
		{
			// Links are unordered: (a,b) and (b,a) are the same pair, so a duplicate in either
			// order is ignored.
			foreach (Link pair in links)
			{
				if (pair.First == data1 && pair.Second == data2 ||
					pair.First == data2 && pair.Second == data1)
					return;
			}

			links.Add(new Link(data1, data2));
		}
		public void RemoveLink(PlotPart data1, PlotPart data2)
		{
			int count = links.Count;

			// Backwards so removals inside the loop skip nothing; also removes any duplicates that
			// were stored.
			while (--count >= 0)
			{
				Link pair = (Link)links[count];
				if (pair.First == data1 && pair.Second == data2 ||
					pair.First == data2 && pair.Second == data1)
				{
					links.RemoveAt(count);
				}
			}
		}
		public void RemoveLinksOf(PlotPart data)
		{
			int count = links.Count;

			while (--count >= 0)
			{
				Link pair = (Link)links[count];
				if (pair.First == data || pair.Second == data)
				{
					links.RemoveAt(count);
				}
			}
		}
		/// <summary>
		/// Each partner is returned once even when linked through several pairs.
		/// </summary>
		public PlotPart[] GetPlotPartAssociations(PlotPart data)
		{
			ArrayList pairedData = new ArrayList();
			foreach (Link pair in links)
			{
				if (pair.First == data)
				{
					if (!pairedData.Contains(pair.Second))
						pairedData.Add(pair.Second);
				}
				else if (pair.Second == data)
				{
					if (!pairedData.Contains(pair.First))
						pairedData.Add(pair.First);
				}
			}
			return (PlotPart[])pairedData.ToArray(typeof(PlotPart));
		}
		/// <summary>
		/// Order matters: selection and links are cleared and listeners notified before the item is
		/// disposed, so handlers still see a live item.
		/// </summary>
		public bool removePlotPart(PlotPart data)
		{
			if (items.Contains(data))
			{
				items.Remove(data);

				if (selectedItems != null)
					ArrayHelper.NullRemove<PlotPart>(ref selectedItems, data);

				RemoveLinksOf(data);
				OnItemsChanged(new PlotPartEventArgs(data));
				data.Dispose();
				return true;
			}
			else
				return false;
		}
		public void removeAllPlotParts()
		{
			// Iterates from the end because removePlotPart shrinks the list on each call.
			int index = items.Count;
			while (--index >= 0)
				removePlotPart((PlotPart)items[index]);
		}
		public void AddOverlay(PlotPart data)
		{
			overlays.Add(data);
		}
		public void RemoveOverlay(PlotPart data)
		{
			overlays.Remove(data);
		}
		public void SetSelectedItem(PlotPart data)
		{
			selectedItems = new PlotPart[] { data };
		}
		public void SetTopMostPlotParts(PlotPart[] data)
		{
			selectedItems = data;
		}
		public int scrollRange(AxisType axisType, int i)
		{
			bool found = false;

			for (int j = 0; j < entries.Count; j++)
			{
				AxisData axis = (AxisData)entries[j];
				if (axis.axis != null)
				{
					if (axis.axis.AxisType == axisType)
					{
						// Every entry of a horizontal or vertical kind is assumed to be a
						// ScalarAxis; other element types of those kinds would throw here.
						ScalarAxis scaled = (ScalarAxis)axis.axis;
						if (!scaled.scrollRange(i))
						{
							found = true;
						}
					}
					if (axis.axis.AxisType != AxisType.X && axis.axis.AxisType != AxisType.Y)
						found = true;
				}
			}

			// Items are checked only when no axis handled the shift and no non-axis entry exists;
			// the first item that rejects stops the scan.
			if (!found)
			{
				for (int j = 0; j < items.Count; j++)
					if (!((PlotPart)items[j]).canScroll(axisType))
						break;
			}

			// The index is returned unchanged whatever the checks found.
			return i;
		}
		public void resetRelativeRange(AxisType axisType)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				AxisData axis = (AxisData)entries[i];
				if (axis.axis != null)
				{
					if (axis.axis.AxisType == axisType)
						((ScalarAxis)axis.axis).resetRelativeRange();
				}
			}
		}
		public void setRelativeRange(AxisType axisType, Range tickType)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				AxisData axis = (AxisData)entries[i];
				if (axis.axis != null)
				{
					if (axis.axis.AxisType == axisType)
						((ScalarAxis)axis.axis).setRelativeRange(tickType);
				}
			}
		}
		/// <summary>
		/// Empty when inactive or before layout has given the plot a positive size; otherwise the
		/// union of every non-empty item bound.
		/// </summary>
		public RectangleF Update()
		{
			if (!isActive)
				return RectangleF.Empty;
			if (plotArea.Width <= 0 || plotArea.Height <= 0)
				return RectangleF.Empty;
			else
			{
				RectangleF rect = new RectangleF();

				for (int i = 0; i < items.Count; i++)
				{
					RectangleF curRect = ((PlotPart)items[i]).Update();
					if (!curRect.IsEmpty)
					{
						if (rect.IsEmpty)
							rect = curRect;
						else
							rect = RectangleF.Union(rect, curRect);
					}
				}

				return rect;
			}
		}
		/// <summary>
		/// Ranges and bins must be cleared before autoscaling, or stale counts would feed the new
		/// range.
		/// </summary>
		public bool AutoScale(ScalarAxis axis, bool recalcData)
		{
			// Reset NiceNumber info
			axis.resetAutoScaleData();

			// Reset bin counts
			for (int i = 0; i < items.Count; i++)
				if (items[i] is ScalarPlotPart)
					((ScalarPlotPart)items[i]).informAxisAboutBounds(axis.AxisType);

			// True when the autoscale asked for the data to be recalculated.
			return axis.AutoScaleRange(recalcData);
		}

		public bool AutoScale(AxisType axisType)
		{
			// Reset NiceNumber info
			for (int i = 0; i < entries.Count; i++)
			{
				AxisData axis = (AxisData)entries[i];
				if (axis.axis.AxisType == axisType)
					((ScalarAxis)axis.axis).resetAutoScaleData();
			}

			// Reset bin counts
			for (int i = 0; i < items.Count; i++)
				if (items[i] is ScalarPlotPart)
					((ScalarPlotPart)items[i]).informAxisAboutBounds(axisType);

			// See if any axis needs to recalc ranges
			bool recalcRanges = false;
			// Every matching axis is autoscaled, even after one has already requested a
			// recalculation.
			for (int i = 0; i < entries.Count; i++)
			{
				Axis axis = ((AxisData)entries[i]).axis;
				if (axis.AxisType == axisType && ((ScalarAxis)axis).AutoScaleRange(true))
					recalcRanges = true;
			}

			return recalcRanges;
		}

		/// <summary>
		/// Recalculates all ranges for a given AXIS Type.
		/// </summary>
		/// <param name="axisType">AXIS Type which needs to recalc ranges</param>
		public void scaleToShowAll(AxisType axisType)
		{
			// Reset NiceNumber info
			for (int i = 0; i < entries.Count; i++)
			{
				AxisData axis = (AxisData)entries[i];
				if (axis.axis.AxisType == axisType)
					((ScalarAxis)axis.axis).resetAutoScaleData();
			}

			// Reset bin counts
			for (int i = 0; i < items.Count; i++)
				if (items[i] is ScalarPlotPart)
					((ScalarPlotPart)items[i]).informAxisAboutBounds(axisType);

			// Runs only after all ranges and bins for the kind are reset, so each axis pans
			// against fresh state.
			for (int i = 0; i < entries.Count; i++)
			{
				AxisData axis = (AxisData)entries[i];
				if (axis.axis.AxisType == axisType)
					((ScalarAxis)axis.axis).scaleToShowAll();
			}
		}
		public void zoomIn(Point point)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				((AxisData)entries[i]).axis.zoomIn(point);
			}
		}
		public void zoomOut(Point point)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				((AxisData)entries[i]).axis.zoomOut(point);
			}
		}
		public void zoomRect(RectangleF rect, ZoomDirection draggingPart)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				((AxisData)entries[i]).axis.zoomRect(rect, draggingPart);
			}
		}
		public void zoomRect(RectangleF rect)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				((AxisData)entries[i]).axis.zoomRect(rect, ZoomDirection.BOTH);
			}
		}
		public void addPlotText(PlotText Info, int layer)
		{
			labelLists[layer].addPlotText(Info);
		}

		/// <summary>
		/// Returns true when the plot area or any axis position changed relative to the window,
		/// telling the caller to lay out again.
		/// </summary>
		public bool LayoutGraph(HybridGraphics graph, RectangleF WindowSize, RectangleF maximumBounds)
		{
			// The scale is taken from the graphics of the first layout unless one was set.
			if (!renderer.IsDefined)
				GraphicsScale = GraphicsScale.FromSource(graph);

			int axisCount = entries.Count;
			if (itemOffsets == null || itemOffsets.Length != axisCount)
			{
				itemOffsets = new AxisPosition[axisCount];
				for (int i = 0; i < axisCount; i++)
					itemOffsets[i] = new AxisPosition();
			}

			// contentArea holds the total extents of all axes
			RectangleF extent = WindowSize;
			contentArea = WindowSize;

			// ascentOffset holds the offset to skip for each axis category
			RectangleF ascentOffset = new RectangleF();
			// maxOffset holds the offset the whole set of axes will skip
			// when we try to fit it into the maximum bounds.  It is necessary
			// to calculate a decent estimate for the client size.
			RectangleF maxOffset = WindowSize;

			for (int i = 0; i < axisCount; i++)
			{
				AxisData curAxis = (AxisData)entries[i];
				ExtraAxisSize plotSize = curAxis.axis.GetExtraAxisSize(graph);

				switch (curAxis.axis.AxisType)
				{
					// Bottom and top are handled symmetrically: the outer size, then the inner
					// size, are taken from contentArea. E.g. an axis with Bottom 20 and InHigh 5
					// lowers contentArea.Bottom by 25 while extent moves up only by 20.
					case AxisType.X:
						// For X1 & X2 only subtract the total of each axis.
						// Overlapping should be handled automatically
						RectangleUtil.MoveBottom(ref ascentOffset, plotSize.inHigh);
						itemOffsets[i].high = ascentOffset.Bottom;
						RectangleUtil.MoveBottom(ref ascentOffset, plotSize.bottom);
						RectangleUtil.MoveBottom(ref contentArea, -plotSize.bottom);
						if (plotSize.bottom != 0)
							RectangleUtil.SetBottom(ref extent, contentArea.Bottom);
						RectangleUtil.MoveBottom(ref contentArea, -plotSize.inHigh);

						RectangleUtil.MoveTop(ref ascentOffset, -plotSize.inLow);
						itemOffsets[i].low = ascentOffset.Top;
						RectangleUtil.MoveTop(ref ascentOffset, -plotSize.top);
						RectangleUtil.MoveTop(ref contentArea, plotSize.top);
						if (plotSize.top != 0)
							RectangleUtil.SetTop(ref extent, contentArea.Top);
						RectangleUtil.MoveTop(ref contentArea, plotSize.inLow);

						// Range for X axis is independant of Y axis
						RectangleUtil.SetLeft(ref maxOffset, Math.Max(maxOffset.Left, WindowSize.Left + plotSize.left));
						RectangleUtil.SetRight(ref maxOffset, Math.Min(maxOffset.Right, WindowSize.Right - plotSize.right));

						curAxis.lowAxisLineWidth = plotSize.lowAxisLineWidth;
						curAxis.highAxisLineWidth = plotSize.highAxisLineWidth;
						break;
					case AxisType.Y:
						// For Y1 & Y2 only subtract the total of each axis.
						// Overlapping should be handled automatically
						RectangleUtil.MoveLeft(ref ascentOffset, -plotSize.inLow);
						itemOffsets[i].low = ascentOffset.Left;
						RectangleUtil.MoveLeft(ref ascentOffset, -plotSize.left);
						RectangleUtil.MoveLeft(ref contentArea, plotSize.left);
						if (plotSize.left != 0)
							RectangleUtil.SetLeft(ref extent, contentArea.Left);
						RectangleUtil.MoveLeft(ref contentArea, plotSize.inLow);

						RectangleUtil.MoveRight(ref ascentOffset, plotSize.inHigh);
						itemOffsets[i].high = ascentOffset.Right;
						RectangleUtil.MoveRight(ref ascentOffset, plotSize.right);
						RectangleUtil.MoveRight(ref contentArea, -plotSize.right);
						if (plotSize.right != 0)
							RectangleUtil.SetRight(ref extent, contentArea.Right);
						RectangleUtil.MoveRight(ref contentArea, -plotSize.inHigh);

						// Range for Y axis is independant of X axis
						RectangleUtil.SetTop(ref maxOffset, Math.Max(maxOffset.Top, WindowSize.Top + plotSize.top));
						RectangleUtil.SetBottom(ref maxOffset, Math.Min(maxOffset.Bottom, WindowSize.Bottom - plotSize.bottom));

						curAxis.lowAxisLineWidth = plotSize.lowAxisLineWidth;
						curAxis.highAxisLineWidth = plotSize.highAxisLineWidth;
						break;
					// Elements other than axes take no space and are placed at zero.
					default:
						itemOffsets[i].low = itemOffsets[i].high = 0;
						curAxis.lowAxisLineWidth = curAxis.highAxisLineWidth = 0;
						break;
				}
			}

			// See if anything needs to be moved to avoid exceeding the maximum bounds
			if (extent.Left < maxOffset.Left)
			{
				RectangleUtil.SetLeft(ref contentArea, maxOffset.Left + contentArea.Left - extent.Left);
				RectangleUtil.SetLeft(ref extent, maxOffset.Left);
			}
			if (extent.Top < maxOffset.Top)
			{
				RectangleUtil.SetTop(ref contentArea, maxOffset.Top + contentArea.Top - extent.Top);
				RectangleUtil.SetTop(ref extent, maxOffset.Top);
			}
			if (extent.Right > maxOffset.Right)
			{
				RectangleUtil.SetRight(ref contentArea, maxOffset.Right + contentArea.Right - extent.Right);
				RectangleUtil.SetRight(ref extent, maxOffset.Right);
			}
			if (extent.Bottom > maxOffset.Bottom)
			{
				RectangleUtil.SetBottom(ref contentArea, maxOffset.Bottom + contentArea.Bottom - extent.Bottom);
				RectangleUtil.SetBottom(ref extent, maxOffset.Bottom);
			}

			// Apply the offset to the axes for the axes to be shown in the designated range
			for (int i = 0; i < axisCount; i++)
			{
				AxisData curAxis = (AxisData)entries[i];
				switch (curAxis.axis.AxisType)
				{
					case AxisType.X:
						// Offsets were relative; they become absolute only now that contentArea is
						// final.
						itemOffsets[i].low += contentArea.Top;
						itemOffsets[i].high += contentArea.Bottom;
						break;
					case AxisType.Y:
						itemOffsets[i].low += contentArea.Left;
						itemOffsets[i].high += contentArea.Right;
						break;
				}
			}

			// The layout is stable only when the window size is unchanged and every axis sits at
			// the same position relative to the window.
			bool bStable = bounds.Size == WindowSize.Size;
			for (int i = 0; i < axisCount; i++)
			{
				AxisData curAxis = (AxisData)entries[i];
				float WindowPos;
				float curPos;
				if (curAxis.axis.AxisType == AxisType.X)
				{
					WindowPos = WindowSize.Top;
					curPos = bounds.Top;
				}
				else
				{
					WindowPos = WindowSize.Left;
					curPos = bounds.Left;
				}
				// Positions are compared relative to the old and new window origins, so a pure
				// move of the window is not a change.
				if (curAxis.low - curPos != itemOffsets[i].low - WindowPos)
					bStable = false;
				curAxis.low = itemOffsets[i].low;
				if (curAxis.high - curPos != itemOffsets[i].high - WindowPos)
					bStable = false;
				curAxis.high = itemOffsets[i].high;
			}

			// If we only have code which can calculate a minimal
			// WindowSize (visible), we can not handle that condition
			// If we calculate a min/max range, this can happen
			if (extent.Width < 0 || extent.Height < 0)
				extent = RectangleF.Empty;
			if (extent != plotArea)
			{
				if (extent.Size != plotArea.Size)
					bStable = false;
				plotArea = extent;
			}
			bounds = WindowSize;

			for (int i = 0; i < entries.Count; i++)
			{
				AxisData curAxis = (AxisData)entries[i];
				curAxis.axis.SetAxisPosition(plotArea, curAxis.low, curAxis.high);
			}

			return !bStable;
		}
		private SizeF MeasureLabel(HybridGraphics graph, PlotText dip, out RectangleF rect, out PointF drawPoint)
		{
			if (richText == null)
			{
				richText = new RichText();
				richText.BackColor = Color.Transparent;
				// Setting the scale again gives the formatter its resolution.
				GraphicsScale = renderer;
			}
			SizeF txtSize;
			// Rich text is used for visible labels or any rotation; only unrotated, non-rich
			// labels use plain string measuring.
			if (dip.isRichText || dip.orientation != 0)
			{
				richText.clear();
				richText.setDefaultFont(dip.font);
				richText.setOrientation(dip.orientation);
				richText.setText(dip.str);

				IntPtr hDC = graph.GdiGraphics.GetHdc();
				Size twipSize = richText.CalculateSize(hDC, (int)(dip.width * RichTextScaler));
				// Measured at the scaled resolution and divided back, e.g. 2400 at resolution 100
				// gives 24.
				txtSize = new SizeF(twipSize.Width / RichTextScaler, twipSize.Height / RichTextScaler);
				graph.GdiGraphics.ReleaseHdc(hDC);
			}
			else
			{
				HybridFont font = dip.font.GetFont(renderer);
				txtSize = graph.MeasureString(dip.str, font);
			}

			PointF offset = new PointF();

			// Low two bits choose horizontal anchoring: 1 right edge, 2 centre, else left.
			switch (dip.align & 3)
			{
				case 1:
					offset.X = -txtSize.Width;
					break;
				case 2:
					offset.X = -txtSize.Width / 2;
					break;
			}

			// Bits 2 and 3 choose vertical anchoring: 4 bottom, 8 middle, else top.
			switch (dip.align & 12)
			{
				case 4:
					offset.Y = -txtSize.Height;
					break;
				case 8:
					offset.Y = -txtSize.Height / 2;
					break;
			}

			int orientation = dip.orientation;
			richText.setOrientation(orientation);
			if (orientation == 0)
			{
				drawPoint = new PointF(dip.pos.X + offset.X, dip.pos.Y + offset.Y);
				rect = new RectangleF(drawPoint, txtSize);
			}
			else
			{
				// Orientation is in tenths of a degree, so 900 is 90 degrees.
				double angle = orientation / 10.0;
				RichText.Rotate(ref offset, angle);
				drawPoint = new PointF(dip.pos.X + offset.X, dip.pos.Y + offset.Y);
				rect = RichText.GetRotatedSizeExtent(txtSize, angle);
				rect.Offset(drawPoint.X, drawPoint.Y);
			}

			return txtSize;
		}
		public void DrawLabel(HybridGraphics graph, PlotText dip, int orientation)
		{
			PointF drawPoint;
			RectangleF zap;

			MeasureLabel(graph, dip, out zap, out drawPoint);

			if (dip.isRichText)
			{
				richText.TextColor = ((HybridSolidBrush)dip.textBrush).Color;

				IntPtr hDC = graph.GdiGraphics.GetHdc(RichTextScaler, true);
				richText.draw(hDC, (int)drawPoint.X, (int)drawPoint.Y, (int)dip.width, (int)dip.width);
				graph.GdiGraphics.ReleaseHdc(hDC);
			}
			else
			{
				graph.DrawString(dip.str, dip.font.GetFont(renderer), dip.textBrush, drawPoint);
			}
		}

		/// <summary>
		/// Labels with a higher index are placed first, so they win collisions against lower ones;
		/// index 0 is never drawn.
		/// </summary>
		private void DrawLabels(HybridGraphics graph, RectangleF WindowSize, int layer)
		{
			int count = labelLists[layer].Count;
			if (labelRects == null || labelRects.Length < count)
				labelRects = new RectangleF[count];

			int arrayCount = 0;
			FastDrawnPlotTextVector unsortedUCDipInfo = seriesLists[layer];
			unsortedUCDipInfo.ClearEntries();

			// Each pass selects the largest index below the previous pass's, so every distinct
			// level is handled once.
			int maxLayer = Int32.MaxValue;
			int curLayer;
			do
			{
				// First sort the user control dipInfo based on layer
				curLayer = 0;
				for (int index = 0; index < count; index++)
				{
					PlotText dip = labelLists[layer].plotTextAt(index);
					if (dip.priority > curLayer && dip.priority < maxLayer)
						curLayer = dip.priority;
				}

				if (curLayer == 0)
					break;

				// Now sort the layer based on text justification
				// (eliminate collision: collision criteria)
				for (int index = 0; index < count; index++)
				{
					PlotText dip = labelLists[layer].plotTextAt(index);
					if (dip.priority == curLayer)
					{
						RectangleF drawRect;
						PointF drawPoint;
						SizeF dipSize = MeasureLabel(graph, dip, out drawRect, out drawPoint);

						bool bColl = false;
						bool disableCollision = false;
						bool bMov;
						// One retry only: after the first move a further overlap drops the label
						// instead of looping.
						do
						{
							bMov = false;
							for (int i = 0; !bColl && i < arrayCount; i++)
							{
								RectangleF sort = labelRects[i];
								if (sort.IntersectsWith(drawRect))
								{
									if (disableCollision || dip.moveDirection == 0)
										bColl = true;
									else
									{
										// Try another location for the text
										switch (dip.moveDirection)
										{
											case 4:
												drawPoint.Y = sort.Bottom;
												break;
											case 3:
												drawPoint.Y = sort.Top - dipSize.Height;
												break;
											case 1:
												drawPoint.X = sort.Left - dipSize.Width;
												break;
											case 2:
												drawPoint.X = sort.Right;
												break;
										}
										drawRect = new RectangleF(drawPoint, dipSize);
										disableCollision = true;
										bMov = true;
										break;
									}
								}
							}
						} while (bMov);

						if (!bColl)
						{
							// Placed labels block later ones even when they lie outside the window
							// and are not drawn.
							labelRects[arrayCount++] = drawRect;
							if (drawRect.IntersectsWith(WindowSize))
							{
								if (dip.isRichText)
								{
									richText.TextColor = ((HybridSolidBrush)dip.textBrush).Color;

									IntPtr hDC = graph.GdiGraphics.GetHdc(RichTextScaler, true);
									richText.draw(hDC, new Point((int)(drawPoint.X * RichTextScaler), (int)(drawPoint.Y * RichTextScaler)),
										(int)(dip.width * RichTextScaler), (int)(dip.width * RichTextScaler));
									graph.GdiGraphics.ReleaseHdc(hDC);
								}
								else
									graph.DrawString(dip.str, dip.font.GetFont(renderer), dip.textBrush, drawPoint);
							}
							unsortedUCDipInfo.addDrawnPlotText(this, dip.id, drawRect, dip.scrollDirection);
						}
					}
				}
				maxLayer = curLayer;
			} while (curLayer != 0);
		}

		public DrawnPlotText[] GetCombinedSeries()
		{
			if (combinedSeries == null)
			{
				combinedSeries = new DrawnPlotText[seriesLists[0].Count + seriesLists[1].Count];
				int index = 0;
				for (int array = 0; array < 2; array++)
				{
					for (int i = 0; i < seriesLists[array].Count; i++)
					{
						combinedSeries[index++] = (DrawnPlotText)seriesLists[array][i];
					}
				}
			}
			return combinedSeries;
		}

		internal void axisRangeChanged(Axis sender, Range draggingPart)
		{
			if (null != Host)
				Host.axisRangeChanged(sender, draggingPart);
		}
		internal void axisRangeSet(Axis sender, Range draggingPart)
		{
			if (null != Host)
				Host.axisRangeSet(sender, draggingPart);

		}
		public IPlotListener GetHost()
		{
			return Host;
		}
		public void SetHost(IPlotListener tool)
		{
			Host = tool;
		}
		/// <summary>
		/// </summary>
		/// <param name="disposing"> True when called by Dispose and false
		/// when called by garbage collection. Disposing is true when
		/// the object itself needs to releases its reference to other objects</param>
		protected virtual void Dispose2( bool disposing )
		{
			if( disposing )
			{
				foreach (PlotPart curValues in items)
				{
					curValues.Dispose();
				}

				foreach (AxisData axis in entries)
					axis.axis.Dispose();

				if (richText != null)
					richText.Dispose();
			}
		}

		/// <summary>
		/// Dispose of the entire plot. Also informs user's controls that
		/// their data has been disposed.
		/// </summary>
		public void Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		~Plot()
		{
			Dispose2(false);
		}

		private sealed class Link
		{
			internal PlotPart First;
			internal PlotPart Second;
			internal Link(PlotPart first, PlotPart second)
			{
				First = first;
				Second = second;
			}
		}
	}
}
