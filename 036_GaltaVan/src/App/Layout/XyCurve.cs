/*
 * Builds a curve on an X and a Y axis, fed either by a sample source read one record at a time
 * through m_Record or by piecewise data. Constructors resolve the axes and their coordinate maps;
 * the map overloads add a reference to each map, and ReleaseResources calls Release on both maps
 * when disposing. From the samples the curve gathers autoscale extents and the X direction
 * (ScanExtents), finds the first visible sample by binary search (FindPointIndex), and grows
 * m_Bounds. LayoutAxes fits the extents into configured spans before setting them on the maps.
 * Switching statistics, data source, or clipping resets sample indices, discards cached segments,
 * or marks the data dirty.
 */
using System;
using System.Drawing;

using GaltaVan.Diagnostics;
using GaltaVan.Util;

namespace App.Layout
{
	public partial class XyCurve : BaseCurve
	{
		#region Constuctors
		public XyCurve(AxisBase aXAxis, AxisBase aYAxis, SampleSource aDataSetAxis)
		{
			m_XAxis = aXAxis;
			m_YAxis = aYAxis;
			m_XCanvas = aXAxis.GetMap();
			m_YCanvas = aYAxis.GetMap();
			m_DataSetAxis = aDataSetAxis;
		}

		public XyCurve(CoordinateMap aXAxis, CoordinateMap aYAxis, SampleSource aDataSetAxis)
		{
			m_XAxis = aXAxis.Axis;
			m_YAxis = aYAxis.Axis;
			m_XCanvas = aXAxis;
			m_YCanvas = aYAxis;
			aXAxis.AddReference();
			aYAxis.AddReference();
			m_DataSetAxis = aDataSetAxis;
		}

		public XyCurve(AxisBase aXAxis, AxisBase aYAxis, MathUtil.PiecewiseData aDataSet)
		{
			m_XAxis = aXAxis;
			m_YAxis = aYAxis;
			m_XCanvas = aXAxis.GetMap();
			m_YCanvas = aYAxis.GetMap();
			m_XYDataSet = aDataSet;
		}

		public XyCurve(CoordinateMap aXAxis, CoordinateMap aYAxis, MathUtil.PiecewiseData aDataSet)
		{
			m_XAxis = aXAxis.Axis;
			m_YAxis = aYAxis.Axis;
			m_XCanvas = aXAxis;
			m_YCanvas = aYAxis;
			aXAxis.AddReference();
			aYAxis.AddReference();
			m_XYDataSet = aDataSet;
		}

		/// <summary>
		/// Resolves each axis from the scope, copying the template's axis into the scope when it is
		/// not found. It then takes the template's visibility, style, and source and registers the
		/// curve with the scope. If either axis is still missing, it throws PlotException before
		/// registering.
		/// </summary>
		public XyCurve(ScopeSource aScope, LayoutScope aTemplate)
		{
			object axObj;

			axObj = aScope.Find(aTemplate.XAxis);
			if (axObj is AxisBase)
			{
				m_XAxis = axObj as AxisBase;
			}
			else
			{
				m_XAxis = aTemplate.XAxis.CopyTo(aScope) as AxisBase;
			}

			axObj = aScope.Find(aTemplate.YAxis);
			if (axObj is AxisBase)
			{
				m_YAxis = axObj as AxisBase;
			}
			else
			{
				m_YAxis = aTemplate.YAxis.CopyTo(aScope) as AxisBase;
			}

			if (m_XAxis != null && m_YAxis != null)
			{
				m_XCanvas = m_XAxis.GetMap();
				m_YCanvas = m_YAxis.GetMap();
				m_Visible = aTemplate.Visible;
				m_DefaultPen = aTemplate.Style;
				m_DataSetAxis = aTemplate.Source;

				aScope.AddCurve(this);
			}
			else
			{
				throw new PlotException("Failed to add XY-curve");
			}
		}

		/// <summary>
		/// Turning statistics on prepares the sample source for statistics and rereads its column
		/// indices, or marks piecewise data dirty. Turning it off discards the cached segments and
		/// returns the source to data preparation.
		/// </summary>
		protected override void OnStatisticsChanged(EventArgs e)
		{
			base.OnStatisticsChanged(e);

			if (this.Statistics)
			{
				if (m_DataSetAxis != null)
				{
					m_DataSetAxis.PrepareForStatistics();
					ResetSampleIndices();
				}

				if (m_XYDataSet != null)
				{
					m_DataDirty = true;
				}
			}
			else
			{
				m_Segments.Clear();
				m_SegmentMode = -1;

				if (m_DataSetAxis != null)
				{
					m_DataSetAxis.PrepareForData();
				}
			}
		}
		#endregion

		#region Properties
		public void SetLineWidth(float aWidth, GraphicsUnit aUnit)
		{
			m_DefaultPen.Line.Width = aWidth;
			m_DefaultPen.Line.Unit = aUnit;
		}

		public float GetLineWidth()
		{
			return m_DefaultPen.Line.Width;
		}

		/// <summary>
		/// Changing the flag discards the cached segments, since they were clipped with the old
		/// setting.
		/// </summary>
		public bool ClipIfOutside
		{
			get { return m_ClipIfOutside; }
			set
			{
				if (m_ClipIfOutside != value)
				{
					m_ClipIfOutside = value;
					m_Segments.Clear();
					m_SegmentMode = -1;
				}
			}
		}

		public double Offset
		{
			get { return m_Offset; }
			set { m_Offset = value; }
		}

		public double XMinimum
		{
			get { return m_XMinimum; }
			set { m_XMinimum = value; }
		}

		public override AbsTime GetAbsTime(ChartContext aContext)
		{
			switch (aContext)
			{
				case ChartContext.Horizontal:
					if (m_DataSetAxis != null)
						return m_DataSetAxis.GetTime(ColumnKind.Time);
					break;
				case ChartContext.Vertical:
					if (m_DataSetAxis != null)
						return m_DataSetAxis.GetTime(ColumnKind.Y);
					break;
			}
			return AbsTime.Undefined;
		}

		public AxisAlignment XAlignment
		{
			get { return m_XAlignment; }
			set { m_XAlignment = value; }
		}

		public MathUtil.Interval XRange
		{
			get { return m_XRange; }
			set
			{
				m_XRange = value;
				m_RangeChanged = true;
			}
		}

		public double YMaximum
		{
			get { return m_YMaximum; }
			set { m_YMaximum = value; }
		}

		public double YMinimum
		{
			get { return m_YMinimum; }
			set { m_YMinimum = value; }
		}

		public AxisAlignment YAlignment
		{
			get { return m_YAlignment; }
			set { m_YAlignment = value; }
		}

		public MathUtil.Interval YRange
		{
			get { return m_YRange; }
			set
			{
				m_YRange = value;
				m_RangeChanged = true;
			}
		}

		public string Title
		{
			get { return m_Title; }
			set { m_Title = value != null ? value : string.Empty; }
		}

		public string Caption
		{
			get { return m_Caption; }
			set { m_Caption = value != null ? value : string.Empty; }
		}

		public string Footer
		{
			get { return m_Footer; }
			set { m_Footer = value != null ? value : string.Empty; }
		}

		public string Legend
		{
			get { return m_Legend; }
			set { m_Legend = value != null ? value : string.Empty; }
		}
		#endregion

		#region Helper functions

		/// <summary>
		/// Y on the line through p1 and p2 at x; for example, (0,0), (10,20) and x 2.5 give 5. The
		/// two X values must differ, since their difference is the divisor.
		/// </summary>
		protected static double Interp(MathUtil.DoublePoint p1, MathUtil.DoublePoint p2, double x)
		{
			double factor = (p2.Y - p1.Y)/(p2.X - p1.X);
			return p1.Y + factor*(x - p1.X);
		}

		protected static double Interp(double xmin, double ymin, double xmax, double ymax, double x)
		{
			double factor = (ymax - ymin)/(xmax - xmin);
			return ymin + factor*(x - xmin);
		}

		/// <summary>
		/// The inverse of Interp: X on the line where it reaches y; for example, (0,-5), (10,5) and
		/// y 0 give 5. The two Y values must differ.
		/// </summary>
		protected static double clippingInterp(double xmin, double ymin,
												double xmax, double ymax, double y)
		{
			double factor = (xmax - xmin)/(ymax - ymin);
			return xmin + factor*(y - ymin);
		}

		protected static double clippingInterp(MathUtil.DoublePoint p1, MathUtil.DoublePoint p2, double y)
		{
			double factor = (p2.X - p1.X)/(p2.Y - p1.Y);
			return p1.X + factor*(y - p1.Y);
		}
		#endregion

		public AxisBase GetXSource()
		{
			return m_XAxis;
		}

		public AxisBase GetYSource()
		{
			return m_YAxis;
		}

		public CoordinateMap XAxis
		{
			get { return m_XCanvas; }
		}

		public CoordinateMap YAxis
		{
			get { return m_YCanvas; }
		}

		public double GetXOffset()
		{
			return m_XOffset;
		}

		/// <summary>
		/// The offset is added to every X that DrawPointInternal reads.
		/// </summary>
		public void SetXOffset(double aOffset)
		{
			m_XOffset = aOffset;
			m_ValidCount--;
		}

		public double GetYOffset()
		{
			return m_YOffset;
		}

		public void SetYOffset(double aOffset)
		{
			m_YOffset = aOffset;
			m_ValidCount--;
		}

		/// <summary>
		/// Reports whether the cached drawing still matches the X map. A data source must exist,
		/// the cached interval must be valid and taken at the map's current version, and its start
		/// must equal the map's current start.
		/// </summary>
		protected bool IsDataCurrent()
		{
			if (m_DataSetAxis == null && m_XYDataSet == null)
				return false;

			if (m_CachedInterval.IsValid() && m_MapVersion == m_XCanvas.Version)
				return m_CachedInterval.Start() == m_XCanvas.GetInterval().Start();

			return false;
		}

		public override bool IsAvailable(ChartContext aContext)
		{
			return true;
		}

		/// <summary>
		/// Reads sample aI into the shared m_Record and adds the X and Y offsets;
		/// ResetSampleIndices must have set m_Record and the column indices first. The offsets are
		/// applied even when ReadRecord returns false.
		/// </summary>
		private bool DrawPointInternal(int aI)
		{
			bool result = m_DataSetAxis.ReadRecord(aI, m_Record);

			m_Record.Values[m_XColumn].Value += m_XOffset;
			m_Record.Values[m_YColumn].Value += m_YOffset;
			return result;
		}

		/// <summary>
		/// Binary search over sample X, which must not decrease. With aBelow false it returns an
		/// index whose X is at least aValue, or -1 if every X is smaller. With aBelow true it
		/// returns an index at aValue, else the last one below it, or -1 if every X is larger.
		/// Example, X 0,2,4,6 and aValue 3: low and high close in on 1 and 2, giving 2 for false
		/// and 1 for true. An empty source gives -1.
		/// </summary>
		private int FindPointIndex(double aValue, bool aBelow)
		{
			int count = m_DataSetAxis.GetCount();
			if (count == 0)
				return -1;

			int low = 0;
			int high = count - 1;

			DrawPointInternal(low);
			double x = m_Record.Values[m_XColumn].Value;
			if (x >= aValue)
			{
				if (aBelow && x != aValue)
					return -1;
				return low;
			}

			DrawPointInternal(high);
			x = m_Record.Values[m_XColumn].Value;
			if (x <= aValue)
			{
				if (!aBelow && x != aValue)
					return -1;
				return high;
			}

			do
			{
				// Loop invariant: X at low is below aValue and X at high is at least aValue.
				int mid = (low + high) / 2;
				DrawPointInternal(mid);
				x = m_Record.Values[m_XColumn].Value;
				if (x >= aValue)
					high = mid;
				else
					low = mid;
			}
			while (high - low > 1);

			DrawPointInternal(high);
			if (!aBelow || m_Record.Values[m_XColumn].Value == aValue)
				return high;
			return low;
		}

		/// <summary>
		/// Grows m_Bounds to include the point; while m_BoundsValid is false, the first call sets
		/// the bounds to the point itself.
		/// </summary>
		private void ExtendBounds(double aX, double aY)
		{
			if (m_BoundsValid)
			{
				m_Bounds.MinX = Math.Min(aX, m_Bounds.MinX);
				m_Bounds.MinY = Math.Min(aY, m_Bounds.MinY);
				m_Bounds.MaxX = Math.Max(aX, m_Bounds.MaxX);
				m_Bounds.MaxY = Math.Max(aY, m_Bounds.MaxY);
				return;
			}

			m_Bounds.MinX = m_Bounds.MaxX = aX;
			m_Bounds.MinY = m_Bounds.MaxY = aY;
			m_BoundsValid = true;
		}

		/// <summary>
		/// Reads samples from aStart (negatives count as 0) to the end, adding finite X and Y
		/// values to the autoscale extents. It updates m_Direction from each step in X and returns
		/// whether the direction changed. Equal consecutive X values leave the direction as it is.
		/// </summary>
		private bool ScanExtents(int aStart)
		{
			int previous = m_Direction;
			int count = m_DataSetAxis.GetCount();

			if (aStart < 0) aStart = 0;

			if (count > aStart)
			{
				DrawPointInternal(aStart);
				double lastX = m_Record.Values[m_XColumn].Value;
				double firstY = m_Record.Values[m_YColumn].Value;
				if (!double.IsInfinity(lastX))
					m_XAutoscope.Include(lastX);
				if (!double.IsInfinity(firstY))
					m_YAutoscope.Include(firstY);

				for (int i = aStart + 1; i < count; i++)
				{
					DrawPointInternal(i);
					double x = m_Record.Values[m_XColumn].Value;
					double y = m_Record.Values[m_YColumn].Value;
					if (!double.IsInfinity(x))
						m_XAutoscope.Include(x);
					if (!double.IsInfinity(y))
						m_YAutoscope.Include(y);

					switch (m_Direction)
					{
						case 3:
							if (x > lastX) m_Direction = 0;
							else if (x < lastX) m_Direction = 1;
							break;

						case 0:
							if (x < lastX) m_Direction = 2;
							break;

						case 1:
							if (x > lastX) m_Direction = 2;
							break;
					}

					lastX = x;
				}
			}

			return m_Direction != previous;
		}

		/// <summary>
		/// Starts the autoscale extents from the fixed X and Y range ends, resets the direction,
		/// and rescans every sample.
		/// </summary>
		private void RebuildExtents()
		{
			m_Direction = 3;

			m_XAutoscope.Reset();
			if (m_XRange.HasStart())
				m_XAutoscope.Include(m_XRange.Start());
			if (m_XRange.HasEnd())
				m_XAutoscope.Include(m_XRange.End());

			m_YAutoscope.Reset();
			if (m_YRange.HasStart())
				m_YAutoscope.Include(m_YRange.Start());
			if (m_YRange.HasEnd())
				m_YAutoscope.Include(m_YRange.End());

			ScanExtents(0);
		}

		/// <summary>
		/// Works like the two-argument ExtendBounds for a vertical span, after ordering aY1 and
		/// aY2.
		/// </summary>
		private void ExtendBounds(double aX, double aY1, double aY2)
		{
			if (aY1 > aY2)
			{
				double temp = aY1;
				aY1 = aY2;
				aY2 = temp;
			}

			if (m_BoundsValid)
			{
				m_Bounds.MinX = Math.Min(aX, m_Bounds.MinX);
				m_Bounds.MinY = Math.Min(aY1, m_Bounds.MinY);
				m_Bounds.MaxX = Math.Max(aX, m_Bounds.MaxX);
				m_Bounds.MaxY = Math.Max(aY2, m_Bounds.MaxY);
				return;
			}

			m_Bounds.MinX = m_Bounds.MaxX = aX;
			m_Bounds.MinY = aY1;
			m_Bounds.MaxY = aY2;
			m_BoundsValid = true;
		}

		/// <summary>
		/// Widens an extent narrower than aMinSpan about its center, or trims one wider than
		/// aMaxSpan keeping its min (Near), center (Center) or max (Far). A changed extent is a new
		/// copy; an unchanged one is returned as is. Example, 0..10 with max span 4 gives 0..4,
		/// 3..7 or 6..10; with min span 20 it gives -5..15.
		/// </summary>
		private MathUtil.Extent FitExtent(MathUtil.Extent aExtent, double aMinSpan, double aMaxSpan, AxisAlignment aAlignment)
		{
			double span = aExtent.Max - aExtent.Min;
			double center = aExtent.Min + span / 2d;

			if (span < aMinSpan)
			{
				aExtent = new MathUtil.Extent(aExtent);
				aExtent.Min = center - aMinSpan / 2d;
				aExtent.Max = aExtent.Min + aMinSpan;
			}
			else if (span > aMaxSpan)
			{
				aExtent = new MathUtil.Extent(aExtent);
				switch (aAlignment)
				{
					case AxisAlignment.Near:
						aExtent.Max = aExtent.Min + aMaxSpan;
						break;
					case AxisAlignment.Center:
						aExtent.Min = center - aMaxSpan / 2d;
						aExtent.Max = aExtent.Min + aMaxSpan;
						break;
					case AxisAlignment.Far:
						aExtent.Min = aExtent.Max - aMaxSpan;
						break;
				}
			}

			return aExtent;
		}

		/// <summary>
		/// Horizontal layout sets the fitted X autoscale extent on the X map. Vertical layout sets
		/// both the fitted Y window extent and the fitted Y autoscale extent on the Y map. Both
		/// then apply the margin.
		/// </summary>
		protected internal override void LayoutAxes(ChartContext aContext)
		{
			switch (aContext)
			{
				case ChartContext.Horizontal:
					MathUtil.Extent xExtent = FitExtent(m_XAutoscope, m_Offset, m_XMinimum, m_XAlignment);
					m_XCanvas.SetExtents(null, xExtent);
					m_XCanvas.SetMargin(m_XMargin);
					return;

				case ChartContext.Vertical:
					MathUtil.Extent yExtent = FitExtent(m_YAutoscope, m_YMaximum, m_YMinimum, m_YAlignment);
					MathUtil.Extent windowExtent = FitExtent(m_YWindowMinMax, m_YMaximum, m_YMinimum, m_YAlignment);
					m_YCanvas.SetExtents(windowExtent, yExtent);
					m_YCanvas.SetMargin(m_YMargin);
					return;
			}
		}

		/// <summary>
		/// Returns the foot of the perpendicular from P only if it falls strictly inside the
		/// segment. Otherwise, including for a zero-length segment, it returns null.
		/// </summary>
		private MathUtil.DoublePoint ProjectOnSegment(double aX1, double aY1, double aX2, double aY2, double aPX, double aPY)
		{
			double dx = aPX - aX1;
			double dy = aPY - aY1;
			double pointDist = dx * dx + dy * dy;
			double sx = aX2 - aX1;
			double sy = aY2 - aY1;
			double segmentLength = sx * sx + sy * sy;

			if (segmentLength != 0d)
			{
				double dot = dx * sx + dy * sy;
				double projected = dot * dot / segmentLength;
				if (projected < segmentLength && dot > 0d)
				{
					// Since dot is positive, this equals dot / segmentLength, the fraction along
					// the segment; P (1,1) on (0,0)-(2,0) gives 0.5 and the point (1,0).
					double factor = Math.Sqrt(projected / segmentLength);
					double x = aX1 + factor * (aX2 - aX1);
					double y = aY1 + factor * (aY2 - aY1);
					return new MathUtil.DoublePoint(x, y);
				}
			}
			return null;
		}

		public HitResult GetPointAt(Point aPoint)
		{
			return HitTest(aPoint, true);
		}

		public override ScopeBase CreateDescriptor()
		{
			return new LayoutScope(this);
		}

		/// <summary>
		/// Takes the first X, Y and Z column among the source's columns; a kind that is absent
		/// keeps -1. The record is sized to the column count.
		/// </summary>
		protected void ResetSampleIndices()
		{
			m_XColumn = -1;
			m_YColumn = -1;
			m_ZColumn = -1;
			m_Record = null;

			if (m_DataSetAxis != null)
			{
				ColumnKind[] columns = m_DataSetAxis.GetColumns();
				m_ColumnCount = columns.Length;
				for (int i = 0; i < m_ColumnCount; i++)
				{
					if (columns[i] == ColumnKind.X && m_XColumn == -1)
						m_XColumn = i;
					else if (columns[i] == ColumnKind.Y && m_YColumn == -1)
						m_YColumn = i;
					else if (columns[i] == ColumnKind.Z && m_ZColumn == -1)
						m_ZColumn = i;
				}

				m_Record = new SampleRecord(m_ColumnCount);
			}
		}

		/// <summary>
		/// Drops any piecewise data and moves statistics preparation from the old source to the new
		/// one. For a non-null source it also clears the cached interval, so IsDataCurrent is false
		/// until it is set again, and rereads the column indices.
		/// </summary>
		public void AssignAxis(SampleSource aSource)
		{
			if (m_XYDataSet != null)
				m_XYDataSet = null;

			if (m_DataSetAxis != null && this.Statistics)
				m_DataSetAxis.PrepareForData();

			m_DataSetAxis = aSource;

			if (aSource != null)
			{
				if (this.Statistics)
					aSource.PrepareForStatistics();

				m_CachedInterval = default(MathUtil.Interval);
				m_ValidCount = -1;
				m_ProcessedCount = 0;
				ResetSampleIndices();
			}
		}

		public SampleSource GetAxisData()
		{
			return m_DataSetAxis;
		}

		/// <summary>
		/// The sample source is only detached when statistics are on, but it is dropped in either
		/// case, so the new data is drawn.
		/// </summary>
		public void SetData(MathUtil.PiecewiseData aData)
		{
			if (m_DataSetAxis != null && this.Statistics)
			{
				m_DataSetAxis.PrepareForData();
			}
			m_DataSetAxis = null;

			m_XYDataSet = aData;
			m_DataDirty = true;
		}

		/// <summary>
		/// The maps are released only when disposing, but the fields are cleared in either case.
		/// </summary>
		protected override void ReleaseResources(bool aDisposing)
		{
			if (m_DataSetAxis != null && this.Statistics)
				m_DataSetAxis.PrepareForData();

			if (aDisposing)
			{
				if (m_XCanvas != null)
					m_XCanvas.Release();
				if (m_YCanvas != null)
					m_YCanvas.Release();
			}

			m_XCanvas = null;
			m_YCanvas = null;
			m_DataSetAxis = null;

			base.ReleaseResources(aDisposing);
		}
	}
}
