using System;
using System.Drawing;
using D = System.Diagnostics;

using GaltaVan.Util;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots {
/// <summary>
///Parameters for constructing an axis.
///</summary>
public abstract class AxisInfo {
	///<summary> The type of axis.</summary>
	public AxisType axisType;
	///<summary> An additional custom object.</summary>
	public object customData;

	public abstract Axis create (Plot plot);

	protected AxisInfo (Axis axis) {
		axisType=axis.AxisType;
		customData=axis.getCustomData();
	}

	public AxisInfo () { }
}
/// <summary>
///Parameters for constructing a scalar axis.
///</summary>
public abstract class ScalarAxisInfo : AxisInfo {
	///<summary> The type of scaling.</summary>
	public ScalingType scalingType;
	///<summary> The type of unit.</summary>
	public AxisUnitType unitType;
	///<summary> The lines shows in the plot area</summary>
	public AxisLine[] axisLines=new AxisLine[3];
	///<summary>Where the middle axis line (if any) is positioned.</summary>
	public int middleAxisLineLocation;
	///<summary>The current position of the middle axis line (if any).</summary>
	public double middleAxisLinePosition;
	///<summary> The major ticks.</summary>
	public Ticks majorTicks;
	///<summary> The minor ticks.</summary>
	public Ticks minorTicks;
	///<summary> The pen for drawing the axis lines.</summary>
	public PenDescr axisLinePen;
	///<summary> The graphics font settings for the tick text.</summary>
	public FontDescr tickFont;
	///<summary> The graphics font settings for the type and unit text.</summary>
	public FontDescr typeNUnitFont;
	///<summary> The graphics font settings for the axis text.</summary>
	public FontDescr axisTextFont;
	/// <summary>
    /// The brush used to draw the tick text (set <see cref="GaltaVan.Drawing.HybridBrush.Brush"/>
    /// to a non-null value to override).</summary>
	public GaltaVan.Drawing.HybridBrush tickTextBrush;
	/// <summary>
    /// The brush used to draw the axis text (set <see cref="GaltaVan.Drawing.HybridBrush.Brush"/>
    /// to a non-null value to override).</summary>
    public HybridBrush axisTextBrush;
	/// <summary>
	/// The auto scaling parameters. If <see cref="standardAutoScale"/> is not <see
	/// cref="StandardAutoscale.None"/> then those values will be used
	/// instead of the specified values.
	/// </summary>
	public AutoScaleData autoScaleData;
	/// <summary>
	/// An optional standard autoscaling.
	/// </summary>
	public StandardAutoscale standardAutoScale;
	/// <summary>
	/// The current zoom factor.
	/// </summary>
	public double zoomFactor;
	///<summary>The text string of the axis.</summary>
	public string axisText;
	///<summary>The type string of the axis (for the type /unit text).</summary>
	public string typeStr;
	///<summary>The unit string of the axis (for the type / unit text).</summary>
	public string unitStr;
	///<summary>The type /unit text flags.</summary>
	public int typeNUnitFlags;
	///<summary>The current axis range.</summary>
	public Range range;

	/// <summary>
	/// Snapshots the settings of an existing axis so an equivalent axis can be built later through
	/// create.
	/// </summary>
	protected ScalarAxisInfo (ScalarAxis axis) : base(axis) {
		scalingType=axis.ScalingType;
		unitType=axis.UnitType;
		// Copies the three axis line entries into this info's own array; the array itself is not
		// shared with the axis.
		for (int i=0 ; i<3 ; ++i) {
			axisLines[i]=axis.axisLines[i];
		}

		middleAxisLineLocation=axis.middleAxisLineLocation;
		middleAxisLinePosition=axis.middleAxisLinePosition;

		// A location of 2 is not kept in the snapshot; it is stored as 0.
		if (middleAxisLineLocation==2) {
			middleAxisLineLocation=0;
		}

		majorTicks=axis.majorTicks;
		minorTicks=axis.minorTicks;
		// The pen is wrapped in a new PenDescr and the range in a new Range, so later changes to
		// the axis do not alter these two fields.
		axisLinePen=new PenDescr(axis.axisLinePen);
		tickFont=axis.tickFont;
		typeNUnitFont=axis.typeNUnitFont;
		axisTextFont=axis.axisTextFont;
		tickTextBrush=axis.TickTextBrush;
		axisTextBrush=axis.AxisTextBrush;

		standardAutoScale=axis.standardAutoScale;

		// Explicit autoscale data is kept only when no standard autoscaling is chosen; otherwise
		// autoScaleData stays unset, since the standard mode supplies the values.
		if (standardAutoScale==StandardAutoscale.None) {
			autoScaleData=axis.autoScaleData;
		}

		zoomFactor=axis.zoomFactor;
		axisText=axis.axisText;
		typeStr=axis.typeStr;
		unitStr=axis.unitStr;
		typeNUnitFlags=axis.typeNUnitFlags;
		range=new Range(axis.range);
	}

	public ScalarAxisInfo () { }
}
///<summary>
///Parameters for creating a linear axis.
///</summary>
public sealed class LinearAxisInfo : ScalarAxisInfo {
	/// <summary>
	/// Creates a LinearAxisInfo from a LinearAxis.
	/// </summary>
	internal LinearAxisInfo (LinearAxis axis) : base(axis) { }

    ///<summary> Creates a LinearAxisInfo with default values.</summary>
    public LinearAxisInfo() { }

	/// <summary>
	/// Creates a LinearAxis for this plot.
	/// </summary>
	public override Axis create (Plot plot) {
		// The new axis is built from this info and is added to the plot before it is returned.
		LinearAxis axis = new LinearAxis(this);
		plot.addAxis(axis);

		return axis;
	}
}}
