using System;
using System.Drawing;
using System.Globalization;
using System.Collections;
using GaltaVan.Util;
using GaltaVan.UI;
using GaltaVan.Drawing;
using GaltaVan.Diagnostics;

using PlotCore;

namespace Plots
{
	/// <summary>
	/// PlotControl is a class containing all of the definitions that "make up
	/// a plot" (data from the user, current scaling, actual pixel
	/// values, etc).  Once a plot is made, the PlotControl contains all
	/// pertinent information about the plot, except the size of the
	/// client area in which it resides.  The PlotControl does contain the
	/// normalized size of the plot area.
	/// </summary>
	public class PlotControl : IDisposable
	{
		private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.UI.Plots.Plot");

		/// <summary>
		/// Index 0 and 1 are the two label layers; DrawLabels and AddLabelToList take the layer as
		/// this index, so any other value throws.
		/// </summary>
		private LabelList[] labelLists = new LabelList[2];
		/// <summary>
		/// Filled in parallel with labelLists by DrawLabels; each placed label adds one entry to
		/// the list of the same layer.
		/// </summary>
		private SeriesList[] seriesLists = new SeriesList[2];
		/// <summary>
		/// Built once on first call to GetCombinedSeries and then reused; nothing here clears it,
		/// so later series are not included.
		/// </summary>
		private SeriesEntry[] combinedSeries;
		private RectangleF plotArea;
		private RectangleF bounds;
		private RectangleF contentArea;
		private PlotContext renderer;
		private CurveHost[] selectedItems;
		protected PlotHost Host;
		private CultureInfo culture;
		/// <summary>
		/// Per-axis start and end offsets computed in LayoutEntries, parallel to entries by index;
		/// reallocated only when the axis count changes.
		/// </summary>
		private ItemOffset[] itemOffsets;
		/// <summary>
		/// Scratch buffer for collision tests in DrawLabels; it grows to the largest label count
		/// seen and is never shrunk.
		/// </summary>
		private RectangleF[] labelRects;
		public event PlotPartEventHandler ItemsChanged;
		private ArrayList entries = new ArrayList(5);
		private ArrayList items = new ArrayList(5);
		protected Point Origin = new Point(0, 0);
		internal bool ShowGrid = true;
		internal LinePen GridPen = new LinePen(Color.LightGray, 0.75f,
			GraphicsUnit.Point);
		private FillStyle background = Defaults.CreateBackground();
		private FillStyle foreground = new ColorBrush(Color.FromArgb(0, 0, 128));
		internal bool ShowBorder = true;
		private float scale = 1f;
		/// <summary>
		/// Maximum distance, in the units GetDistance returns, for FindNearestItem to report a hit.
		/// </summary>
		internal int HitTolerance = 2;
		/// <summary>
		/// 1 at default scale, 100 otherwise; rich text sizes are multiplied by it before measuring
		/// and divided after, so non-default scales keep two extra digits.
		/// </summary>
		private float resolution = 1f;
		private ArrayList overlays = new ArrayList();
		private RichText richText = new RichText();
		private ArrayList links = new ArrayList();
		private bool isActive;
		private bool isSuspended;

		public PlotControl(PlotHost host, CultureInfo culture)
		{
			Host = host;
			this.culture = culture;
			for (int i = 0; i < 2; i++)
			{
				labelLists[i] = new LabelList();
				seriesLists[i] = new SeriesList();
			}
			richText.BackColor = Color.Transparent;
		}
		public PlotControl(CultureInfo culture) : this(null, culture)
		{
		}
		public PlotControl(PlotHost host) : this(host, CultureInfo.CurrentUICulture)
		{
		}
		public PlotControl() : this(null, CultureInfo.CurrentUICulture)
		{
		}
		public bool IsActive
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
					foreach (CurveHost curData in items)
					{
						curData.SetActive(value);
					}
				}
			}
		}
		protected void OnItemsChanged(ItemEventArgs E)
		{
			if (null != ItemsChanged)
				ItemsChanged(this, E);
		}
		/// <summary>
		/// Transparent clears the fill so nothing is painted; a brush of the same colour is kept
		/// rather than replaced.
		/// </summary>
		public void SetBackground(Color c)
		{
			if (c == Color.Transparent)
			{
				background = null;
				return;
			}

			if (!(background is ColorBrush) ||
				((ColorBrush)background).GetColor() != c)
				background = new ColorBrush(c);
		}
		/// <summary>
		/// Reports Transparent both when there is no fill and when the fill is not a plain colour
		/// brush.
		/// </summary>
		public Color GetBackground()
		{
			if (background is ColorBrush)
				return ((ColorBrush)background).GetColor();
			else
				return Color.Transparent;
		}
		public void SetForeground(Color c)
		{
			if (c == Color.Transparent)
			{
				foreground = null;
				return;
			}

			if (!(foreground is ColorBrush) ||
				((ColorBrush)foreground).GetColor() != c)
				foreground = new ColorBrush(c);
		}
		public Color GetForeground()
		{
			if (foreground is ColorBrush)
				return ((ColorBrush)foreground).GetColor();
			else
				return Color.Transparent;
		}
		public bool GetBorderVisible()
		{
			return ShowBorder;
		}
		/// <summary>
		/// Despite the parameter name this only toggles the border.
		/// </summary>
		public void SetBorderVisible(bool showLegend)
		{
			ShowBorder = showLegend;
		}
		public bool IsDefaultScale
		{
			get
			{
				return scale == 1f;
			}
		}
		public float Scale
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
		public PlotContext Renderer
		{
			get
			{
				return renderer;
			}
			// Setting a renderer also resets the text resolution; a null value throws because the
			// pixels-per-point call is made on it.
			set
			{
				renderer = value;
				float f = renderer.GetPixelsPerPoint();
				resolution = IsDefaultScale ? 1 : 100;
				// Twips are 1/1440 inch, so at 1.333 pixels per point and non-default scale the
				// device ratio is 133 per 1440 twips.
				richText.setTwipsResolution(new ScaleXY((int)(f * resolution), 1440, (int)(f * resolution), 1440));
			}
		}
		public CultureInfo Culture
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
		public RectangleF PlotArea
		{
			get
			{
				return plotArea;
			}
		}
		public RectangleF Bounds
		{
			get
			{
				return bounds;
			}
		}
		internal PointF GetPlotLocation()
		{
			return new PointF(plotArea.Left, plotArea.Top);
		}
		public RectangleF ContentArea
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
		public CurveHost FindNearestItem(Point A)
		{
			CurveHost dataMatch = null;
			float dataDistance = 0;

			for (int i = 0; i < items.Count; i++)
			{
				// The first item always becomes the candidate so dataDistance starts from a real
				// distance.
				float distance = ((CurveHost)items[i]).GetDistance(A);
				if (dataMatch == null || distance < dataDistance)
				{
					dataDistance = distance;
					dataMatch = (CurveHost)items[i];
				}
			}

			if (dataMatch != null && dataDistance <= HitTolerance)
				return dataMatch;
			else
				return null;
		}

		public CurveHost GetItemAt(int i)
		{
			if (i < 0 || i >= items.Count)
				return null;
			return (CurveHost)items[i];
		}

		public CurveHost[] GetItems()
		{
			CurveHost[] dataInfo = new CurveHost[items.Count];
			items.CopyTo(dataInfo);
			return dataInfo;
		}

		/// <summary>
		/// The element learns its host before it is listed, so it can reach the plot from then on.
		/// </summary>
		public void AddEntry(PlotElement A)
		{
			A.AttachHost(this);
			entries.Add(new PlotEntry(A));
		}

		public void RemoveEntry(PlotElement A)
		{
			if (A != null)
			{
				int i;
				int iCount = entries.Count;
				// Linear scan for reference equality; only the first matching entry is disposed
				// and removed.
				for (i = 0; i < iCount && ((PlotEntry)entries[i]).Entry != A; i++)
					;
				if (i < iCount)
				{
					((PlotEntry)entries[i]).Entry.Dispose();
					entries.RemoveAt(i);
				}
			}
		}

		public void RemoveEntriesOfKind(AxisOrientation axisType)
		{
			// Walks backwards so RemoveAt does not shift entries still to be visited.
			int i = entries.Count;
			while (--i >= 0)
			{
				PlotEntry axis = (PlotEntry)entries[i];
				if (axis.Entry.Kind == axisType)
				{
					axis.Entry.Dispose();
					entries.RemoveAt(i);
				}
			}
		}
		public PlotElement[] GetEntries()
		{
			PlotElement[] A = new PlotElement[entries.Count];
			for (int i = 0; i < entries.Count; i++)
			{
				A[i] = ((PlotEntry)entries[i]).Entry;
			}
			return A;
		}
		/// <summary>
		/// Returns the first entry whose RestoreState accepts the state, or null when none does.
		/// </summary>
		public PlotElement FindEntry(ElementState aPos)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				PlotEntry axis = (PlotEntry)entries[i];
				if (axis.Entry.RestoreState(aPos))
					return axis.Entry;
			}
			return null;
		}
		public void AddItem(CurveHost data)
		{
			items.Add(data);
			data.Owner = this;
			data.SetActive(isActive);
		}
		/// <summary>
		/// An unknown or null 'before' item appends at the end instead of failing.
		/// </summary>
		public void InsertItemBefore(CurveHost data, CurveHost before)
		{
			int i = items.IndexOf(before);
			if (i < 0)
				items.Add(data);
			else
				items.Insert(i, data);
			data.Owner = this;
			data.SetActive(isActive);
		}
		public void InsertItemAt(CurveHost data, int index)
		{
			items.Insert(index, data);
			data.Owner = this;
			data.SetActive(isActive);
		}
		public void AddLink(CurveHost data1, CurveHost data2)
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
		public void RemoveLink(CurveHost data1, CurveHost data2)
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
		public void RemoveLinksOf(CurveHost data)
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
		public CurveHost[] GetLinkedItems(CurveHost data)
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
			return (CurveHost[])pairedData.ToArray(typeof(CurveHost));
		}
		/// <summary>
		/// Order matters: selection and links are cleared and listeners notified before the item is
		/// disposed, so handlers still see a live item.
		/// </summary>
		public bool RemoveItem(CurveHost data)
		{
			if (items.Contains(data))
			{
				items.Remove(data);

				if (selectedItems != null)
					ArrayHelper.Remove<CurveHost>(ref selectedItems, data);

				RemoveLinksOf(data);
				OnItemsChanged(new ItemEventArgs(data));
				data.Dispose();
				return true;
			}
			else
				return false;
		}
		public void RemoveAllItems()
		{
			// Iterates from the end because RemoveItem shrinks the list on each call.
			int index = items.Count;
			while (--index >= 0)
				RemoveItem((CurveHost)items[index]);
		}
		public void AddOverlay(CurveHost data)
		{
			overlays.Add(data);
		}
		public void RemoveOverlay(CurveHost data)
		{
			overlays.Remove(data);
		}
		public void SetSelectedItem(CurveHost data)
		{
			selectedItems = new CurveHost[] { data };
		}
		public void SetSelectedItems(CurveHost[] data)
		{
			selectedItems = data;
		}
		public int ValidateEntryIndex(AxisOrientation AX, int i)
		{
			bool found = false;

			for (int j = 0; j < entries.Count; j++)
			{
				PlotEntry axis = (PlotEntry)entries[j];
				if (axis.Entry != null)
				{
					if (axis.Entry.Kind == AX)
					{
						// Every entry of a horizontal or vertical kind is assumed to be a
						// ScalarAxisBase; other element types of those kinds would throw here.
						ScalarAxisBase scaled = (ScalarAxisBase)axis.Entry;
						if (!scaled.ShiftLabels(i))
						{
							found = true;
						}
					}
					if (axis.Entry.Kind != AxisOrientation.Horizontal && axis.Entry.Kind != AxisOrientation.Vertical)
						found = true;
				}
			}

			// Items are checked only when no axis handled the shift and no non-axis entry exists;
			// the first item that rejects stops the scan.
			if (!found)
			{
				for (int j = 0; j < items.Count; j++)
					if (!((CurveHost)items[j]).CheckAxis(AX))
						break;
			}

			// The index is returned unchanged whatever the checks found.
			return i;
		}
		public void CommitEntries(AxisOrientation AX)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				PlotEntry axis = (PlotEntry)entries[i];
				if (axis.Entry != null)
				{
					if (axis.Entry.Kind == AX)
						((ScalarAxisBase)axis.Entry).CopyRangeToDefault();
				}
			}
		}
		public void ApplyEntryOption(AxisOrientation AX, AxisRange tickType)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				PlotEntry axis = (PlotEntry)entries[i];
				if (axis.Entry != null)
				{
					if (axis.Entry.Kind == AX)
						((ScalarAxisBase)axis.Entry).ApplyRange(tickType);
				}
			}
		}
		/// <summary>
		/// Empty when inactive or before layout has given the plot a positive size; otherwise the
		/// union of every non-empty item bound.
		/// </summary>
		public RectangleF GetDataBounds()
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
					RectangleF curRect = ((CurveHost)items[i]).GetBounds();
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
		public bool RefreshEntry(ScalarAxisBase AW, bool recalcData)
		{
			// Reset NiceNumber info
			AW.ResetRanges();

			// Reset bin counts
			for (int i = 0; i < items.Count; i++)
				if (items[i] is PlotElement2)
					((PlotElement2)items[i]).ResetBins(AW.Kind);

			// True when the autoscale asked for the data to be recalculated.
			bool result = AW.TryAutoScale(recalcData);
			return result;
		}

		public bool RefreshEntriesOfKind(AxisOrientation AZ)
		{
			// Reset NiceNumber info
			for (int i = 0; i < entries.Count; i++)
			{
				PlotEntry axis = (PlotEntry)entries[i];
				if (axis.Entry.Kind == AZ)
					((ScalarAxisBase)axis.Entry).ResetRanges();
			}

			// Reset bin counts
			for (int i = 0; i < items.Count; i++)
				if (items[i] is PlotElement2)
					((PlotElement2)items[i]).ResetBins(AZ);

			// See if any axis needs to recalc ranges
			bool recalcRanges = false;
			// Every matching axis is autoscaled, even after one has already requested a
			// recalculation.
			for (int i = 0; i < entries.Count; i++)
			{
				PlotElement axis = ((PlotEntry)entries[i]).Entry;
				if (axis.Kind == AZ && ((ScalarAxisBase)axis).TryAutoScale(true))
					recalcRanges = true;
			}

			return recalcRanges;
		}

		/// <summary>
		/// Recalculates all ranges for a given AXIS Type.
		/// </summary>
		/// <param name="AZ">AXIS Type which needs to recalc ranges</param>
		public void ResetEntryKind(AxisOrientation AZ)
		{
			// Reset NiceNumber info
			for (int i = 0; i < entries.Count; i++)
			{
				PlotEntry axis = (PlotEntry)entries[i];
				if (axis.Entry.Kind == AZ)
					((ScalarAxisBase)axis.Entry).ResetRanges();
			}

			// Reset bin counts
			for (int i = 0; i < items.Count; i++)
				if (items[i] is PlotElement2)
					((PlotElement2)items[i]).ResetBins(AZ);

			// Runs only after all ranges and bins for the kind are reset, so each axis pans
			// against fresh state.
			for (int i = 0; i < entries.Count; i++)
			{
				PlotEntry axis = (PlotEntry)entries[i];
				if (axis.Entry.Kind == AZ)
					((ScalarAxisBase)axis.Entry).PanToSelection();
			}
		}
		public void TranslateEntries(Point iZ)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				((PlotEntry)entries[i]).Entry.OnPressed(iZ);
			}
		}
		public void ScaleEntries(Point sA)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				((PlotEntry)entries[i]).Entry.OnReleased(sA);
			}
		}
		public void UpdateEntryBounds(RectangleF rect, LayoutArea draggingPart)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				((PlotEntry)entries[i]).Entry.Layout(rect, draggingPart);
			}
		}
		public void UpdateEntryBoundsDefault(RectangleF Z)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				((PlotEntry)entries[i]).Entry.Layout(Z, LayoutArea.None);
			}
		}
		public void AddLabelToList(TextBlock Info, int layer)
		{
			labelLists[layer].CopyFrom(Info);
		}

		/// <summary>
		/// Returns true when the plot area or any axis position changed relative to the window,
		/// telling the caller to lay out again.
		/// </summary>
		public bool LayoutEntries(DrawContext graph, RectangleF WindowSize, RectangleF maximumBounds)
		{
			// A renderer must already be set; when it is not user scaled it is rebuilt from the
			// current graphics each layout.
			if (!renderer.IsUserScaled())
				Renderer = PlotContext.CreateScale(graph.GetGraphics());

			int axisCount = entries.Count;
			if (itemOffsets == null || itemOffsets.Length != axisCount)
			{
				itemOffsets = new ItemOffset[axisCount];
				for (int i = 0; i < axisCount; i++)
					itemOffsets[i] = new ItemOffset();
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
				PlotEntry curAxis = (PlotEntry)entries[i];
				AxisBounds plotSize = curAxis.Entry.CreateMetrics(graph);

				AxisOrientation AX = curAxis.Entry.Kind;
				switch (AX)
				{
					// Bottom and top are handled symmetrically: the outer size, then the inner
					// size, are taken from contentArea. E.g. an axis with Bottom 20 and InHigh 5
					// lowers contentArea.Bottom by 25 while extent moves up only by 20.
					case AxisOrientation.Horizontal:
						// For X1 & X2 only subtract the total of each axis.
						// Overlapping should be handled automatically
						RectangleUtil.MoveBottom(ref ascentOffset, plotSize.InHigh);
						itemOffsets[i].End = ascentOffset.Bottom;
						RectangleUtil.MoveBottom(ref ascentOffset, plotSize.Bottom);
						RectangleUtil.MoveBottom(ref contentArea, -plotSize.Bottom);
						if (plotSize.Bottom != 0)
							RectangleUtil.SetBottom(ref extent, contentArea.Bottom);
						RectangleUtil.MoveBottom(ref contentArea, -plotSize.InHigh);

						RectangleUtil.MoveTop(ref ascentOffset, -plotSize.InLow);
						itemOffsets[i].Start = ascentOffset.Top;
						RectangleUtil.MoveTop(ref ascentOffset, -plotSize.Top);
						RectangleUtil.MoveTop(ref contentArea, plotSize.Top);
						if (plotSize.Top != 0)
							RectangleUtil.SetTop(ref extent, contentArea.Top);
						RectangleUtil.MoveTop(ref contentArea, plotSize.InLow);

						// Range for X axis is independant of Y axis
						RectangleUtil.SetLeft(ref maxOffset, Math.Max(maxOffset.Left, WindowSize.Left + plotSize.Left));
						RectangleUtil.SetRight(ref maxOffset, Math.Min(maxOffset.Right, WindowSize.Right - plotSize.Right));

						curAxis.Width = plotSize.LowAxisLineWidth;
						curAxis.Height = plotSize.HighAxisLineWidth;
						break;
					case AxisOrientation.Vertical:
						// For Y1 & Y2 only subtract the total of each axis.
						// Overlapping should be handled automatically
						RectangleUtil.MoveLeft(ref ascentOffset, -plotSize.InLow);
						itemOffsets[i].Start = ascentOffset.Left;
						RectangleUtil.MoveLeft(ref ascentOffset, -plotSize.Left);
						RectangleUtil.MoveLeft(ref contentArea, plotSize.Left);
						if (plotSize.Left != 0)
							RectangleUtil.SetLeft(ref extent, contentArea.Left);
						RectangleUtil.MoveLeft(ref contentArea, plotSize.InLow);

						RectangleUtil.MoveRight(ref ascentOffset, plotSize.InHigh);
						itemOffsets[i].End = ascentOffset.Right;
						RectangleUtil.MoveRight(ref ascentOffset, plotSize.Right);
						RectangleUtil.MoveRight(ref contentArea, -plotSize.Right);
						if (plotSize.Right != 0)
							RectangleUtil.SetRight(ref extent, contentArea.Right);
						RectangleUtil.MoveRight(ref contentArea, -plotSize.InHigh);

						// Range for Y axis is independant of X axis
						RectangleUtil.SetTop(ref maxOffset, Math.Max(maxOffset.Top, WindowSize.Top + plotSize.Top));
						RectangleUtil.SetBottom(ref maxOffset, Math.Min(maxOffset.Bottom, WindowSize.Bottom - plotSize.Bottom));

						curAxis.Width = plotSize.LowAxisLineWidth;
						curAxis.Height = plotSize.HighAxisLineWidth;
						break;
					// Elements other than axes take no space and are placed at zero.
					default:
						itemOffsets[i].Start = itemOffsets[i].End = 0;
						curAxis.Width = curAxis.Height = 0;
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
				PlotEntry curAxis = (PlotEntry)entries[i];
				switch (curAxis.Entry.Kind)
				{
					case AxisOrientation.Horizontal:
						// Offsets were relative; they become absolute only now that contentArea is
						// final.
						itemOffsets[i].Start += contentArea.Top;
						itemOffsets[i].End += contentArea.Bottom;
						break;
					case AxisOrientation.Vertical:
						itemOffsets[i].Start += contentArea.Left;
						itemOffsets[i].End += contentArea.Right;
						break;
				}
			}

			// The layout is stable only when the window size is unchanged and every axis sits at
			// the same position relative to the window.
			bool bStable = bounds.Size == WindowSize.Size;
			for (int i = 0; i < axisCount; i++)
			{
				PlotEntry curAxis = (PlotEntry)entries[i];
				float WindowPos;
				float curPos;
				if (curAxis.Entry.Kind == AxisOrientation.Horizontal)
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
				if (curAxis.Start - curPos != itemOffsets[i].Start - WindowPos)
					bStable = false;
				curAxis.Start = itemOffsets[i].Start;
				if (curAxis.End - curPos != itemOffsets[i].End - WindowPos)
					bStable = false;
				curAxis.End = itemOffsets[i].End;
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
				PlotEntry curAxis = (PlotEntry)entries[i];
				curAxis.Entry.ArrangeAxis(plotArea, curAxis.Start, curAxis.End);
			}

			return !bStable;
		}
		private SizeF MeasureLabel(DrawContext graph, TextBlock dip, out RectangleF rect, out PointF drawPoint)
		{
			SizeF txtSize;
			// Rich text is used for visible labels or any rotation; only unrotated, non-rich
			// labels use plain string measuring.
			if (dip.isVisible || dip.y != 0)
			{
				richText.clear();
				richText.setDefaultFont(dip.font);
				richText.setOrientation(dip.y);
				richText.setText(dip.text);

				IntPtr hDC = graph.GetDevice().GetHdc();
				Size twipSize = richText.CalculateSize(hDC, (int)(dip.spacing * resolution));
				// Measured at the scaled resolution and divided back, e.g. 2400 at resolution 100
				// gives 24.
				txtSize = new SizeF(twipSize.Width / resolution, twipSize.Height / resolution);
				graph.GetDevice().ReleaseHdc(hDC);
			}
			else
			{
				PlotFont font = dip.font.GetFont(Renderer);
				txtSize = graph.MeasureString(dip.text, font);
			}

			PointF offset = new PointF();

			// Low two bits choose horizontal anchoring: 1 right edge, 2 centre, else left.
			switch (dip.width & 3)
			{
				case 1:
					offset.X = -txtSize.Width;
					break;
				case 2:
					offset.X = -txtSize.Width / 2;
					break;
			}

			// Bits 2 and 3 choose vertical anchoring: 4 bottom, 8 middle, else top.
			switch (dip.width & 12)
			{
				case 4:
					offset.Y = -txtSize.Height;
					break;
				case 8:
					offset.Y = -txtSize.Height / 2;
					break;
			}

			int orientation = dip.y;
			richText.setOrientation(orientation);
			if (orientation == 0)
			{
				drawPoint = new PointF(dip.origin.X + offset.X, dip.origin.Y + offset.Y);
				rect = new RectangleF(drawPoint, txtSize);
			}
			else
			{
				// Orientation is in tenths of a degree, so 900 is 90 degrees.
				double angle = orientation / 10.0;
				RichText.Rotate(ref offset, angle);
				drawPoint = new PointF(dip.origin.X + offset.X, dip.origin.Y + offset.Y);
				rect = RichText.GetRotatedSizeExtent(txtSize, angle);
				rect.Offset(drawPoint.X, drawPoint.Y);
			}

			return txtSize;
		}
		public void DrawLabel(DrawContext graph, TextBlock dip, int orientation)
		{
			PointF drawPoint;
			RectangleF zap;

			MeasureLabel(graph, dip, out zap, out drawPoint);

			if (dip.isVisible)
			{
				richText.TextColor = ((ColorBrush)dip.layoutSettings).GetColor();

				IntPtr hDC = graph.GetDevice().GetScaledHdc(resolution, true);
				richText.draw(hDC, (int)drawPoint.X, (int)drawPoint.Y, (int)dip.spacing, (int)dip.spacing);
				graph.GetDevice().ReleaseHdc(hDC);
			}
			else
			{
				graph.DrawString(dip.text, dip.font.GetFont(Renderer), dip.layoutSettings, drawPoint);
			}
		}

		/// <summary>
		/// Labels with a higher index are placed first, so they win collisions against lower ones;
		/// index 0 is never drawn.
		/// </summary>
		private void DrawLabels(DrawContext graph, RectangleF WindowSize, int layer)
		{
			int count = labelLists[layer].Position;
			if (labelRects == null || labelRects.Length < count)
				labelRects = new RectangleF[count];

			int arrayCount = 0;
			SeriesList unsortedUCDipInfo = seriesLists[layer];
			unsortedUCDipInfo.Rewind();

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
					TextBlock dip = labelLists[layer].GetLabel(index);
					if (dip.index > curLayer && dip.index < maxLayer)
						curLayer = dip.index;
				}

				if (curLayer == 0)
					break;

				// Now sort the layer based on text justification
				// (eliminate collision: collision criteria)
				for (int index = 0; index < count; index++)
				{
					TextBlock dip = labelLists[layer].GetLabel(index);
					if (dip.index == curLayer)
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
									if (disableCollision || dip.height == 0)
										bColl = true;
									else
									{
										// Try another location for the text
										switch (dip.height)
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
								if (dip.isVisible)
								{
									richText.TextColor = ((ColorBrush)dip.layoutSettings).GetColor();

									IntPtr hDC = graph.GetDevice().GetScaledHdc(resolution, true);
									richText.draw(hDC, new Point((int)(drawPoint.X * resolution), (int)(drawPoint.Y * resolution)),
										(int)(dip.spacing * resolution), (int)(dip.spacing * resolution));
									graph.GetDevice().ReleaseHdc(hDC);
								}
								else
									graph.DrawString(dip.text, dip.font.GetFont(Renderer), dip.layoutSettings, drawPoint);
							}
							unsortedUCDipInfo.AddSeries(this, dip.metrics, drawRect, dip.x);
						}
					}
				}
				maxLayer = curLayer;
			} while (curLayer != 0);
		}

		public SeriesEntry[] GetCombinedSeries()
		{
			if (combinedSeries == null)
			{
				combinedSeries = new SeriesEntry[seriesLists[0].Position + seriesLists[1].Position];
				int index = 0;
				for (int array = 0; array < 2; array++)
				{
					for (int i = 0; i < seriesLists[array].Position; i++)
					{
						combinedSeries[index++] = (SeriesEntry)seriesLists[array][i];
					}
				}
			}
			return combinedSeries;
		}

		internal void NotifyEntryBegin(PlotElement sender, AxisRange draggingPart)
		{
			if (null != Host)
				Host.EntryBegin(sender, draggingPart);
		}
		internal void NotifyEntryEnd(PlotElement sender, AxisRange draggingPart)
		{
			if (null != Host)
				Host.EntryEnd(sender, draggingPart);

		}
		public PlotHost GetHost()
		{
			return Host;
		}
		public void SetHost(PlotHost tool)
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
				foreach (CurveHost curValues in items)
				{
					curValues.Dispose();
				}

				foreach (PlotEntry axis in entries)
					axis.Entry.Dispose();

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

		~PlotControl()
		{
			Dispose2(false);
		}

		private sealed class Link
		{
			internal CurveHost First;
			internal CurveHost Second;
			internal Link(CurveHost first, CurveHost second)
			{
				First = first;
				Second = second;
			}
		}
	}
}
