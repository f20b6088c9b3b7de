/*
 * Declares the per-instance state the curve's partial files share: labels, cached drawing segments
 * and their mode, autoscale and window extents, axes and maps, the data source, and the clippers'
 * last-endpoint caches.
 */
using System.Collections;
using System.Drawing;

namespace App.Layout
{
	public partial class XyCurve : BaseCurve
	{
		private string m_Title = string.Empty;
		private string m_Caption = string.Empty;
		private string m_Footer = string.Empty;
		private string m_Legend = string.Empty;

		/// <summary>
		/// Holds CurveSegment objects when m_SegmentMode is 0 and SegmentBuffer objects when it is
		/// 1; -1 marks the cache as discarded.
		/// </summary>
		private ArrayList m_Segments = new ArrayList();
		private int m_SegmentMode = -1;
		private int m_ValidCount = -1;
		private MathUtil.Interval m_CachedInterval = default(MathUtil.Interval);
		private MathUtil.Bounds m_Bounds = new MathUtil.Bounds();
		private bool m_BoundsValid;
		private bool m_Visible = true;
		private StyleSet m_DefaultPen = new StyleSet(new LineStyle(Color.Red, 0.75f, GraphicsUnit.Point), 1, (MarkerStyle)null);
		private bool m_ClipIfOutside = true;
		/// <summary>
		/// Stays 3 until ScanExtents sees X change; then it is 0 while X only rises, 1 while it
		/// only falls, and 2 once both occur.
		/// </summary>
		private int m_Direction = 3;

		private MathUtil.Extent m_XAutoscope = new MathUtil.Extent();
		private MathUtil.Extent m_YAutoscope = new MathUtil.Extent();
		private MathUtil.Extent m_XWindowMinMax = new MathUtil.Extent();
		private MathUtil.Extent m_YWindowMinMax = new MathUtil.Extent();
		private MathUtil.Extent m_PieceExtent = new MathUtil.Extent();
		private MathUtil.Bounds m_SecondaryBounds = new MathUtil.Bounds();

		private double m_Offset;
		/// <summary>
		/// LayoutAxes passes this as the maximum span to FitExtent, so by default no X span is
		/// trimmed; m_Offset is passed as the minimum span.
		/// </summary>
		private double m_XMinimum = double.MaxValue;
		private AxisAlignment m_XAlignment = AxisAlignment.Center;
		private MathUtil.Interval m_XRange;
		private double m_YMaximum;
		private double m_YMinimum = double.MaxValue;
		private AxisAlignment m_YAlignment = AxisAlignment.Center;
		private MathUtil.Interval m_YRange;
		private bool m_RangeChanged;

		private PolyLineBatch m_LineBatch = new PolyLineBatch();

		private AxisBase m_XAxis;
		private AxisBase m_YAxis;
		private CoordinateMap m_XCanvas;
		private CoordinateMap m_YCanvas;
		private SampleSource m_DataSetAxis;
		private MathUtil.PiecewiseData m_XYDataSet;
		private bool m_DataDirty;

		private int m_XColumn = -1;
		private int m_YColumn = -1;
		private int m_ZColumn = -1;
		private int m_ColumnCount;
		private SampleRecord m_Record;

		private double m_XOffset;
		private double m_YOffset;
		private int m_MapVersion;
		private int m_AxisVersion;
		private int m_ProcessedCount;
		private int m_XMargin;
		private int m_YMargin;

		private double m_XWindowMin;
		private double m_XWindowMax;
		private double m_YWindowMin;
		private double m_YWindowMax;

		/// <summary>
		/// Data and screen form of the last ClipLine destination, reused when the next segment
		/// starts there.
		/// </summary>
		private bool m_LastLineValid;
		private double m_LastLineSX;
		private double m_LastLineSY;
		private float m_LastLineSMX;
		private float m_LastLineSMY;

		/// <summary>
		/// The same cache, kept for ClipLineDouble.
		/// </summary>
		private bool m_LastDLineValid;
		private double m_LastDLineSX;
		private double m_LastDLineSY;
		private double m_LastDLineSMX;
		private double m_LastDLineSMY;
	}
}
