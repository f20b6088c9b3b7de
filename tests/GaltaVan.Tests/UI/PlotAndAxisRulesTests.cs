using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using GaltaVan.Drawing;
using GaltaVan.UI.Plots;
using GaltaVan.Util;
using GaltaVan.Util.StdMath.Function;
using Xunit;

namespace GaltaVan.Tests.UI
{
	// The rules the plots rest on: tick steps, time tick labels, where the plot puts its axes and
	// plot part area, and which data points a curve may join.
	public class PlotAndAxisRulesTests
	{
		[Fact]
		public void TickStepIsTheSmallestOneTwoFiveStepNotBelowTheWantedOne()
		{
			var index = new TickDistanceIndex();
			Assert.Equal(0.5, ScalarAxis.CalcTickDistanceIndex(0.3, index), 9);
			Assert.Equal(10, ScalarAxis.CalcTickDistanceIndex(7, index), 9);
			Assert.Equal(200, ScalarAxis.CalcTickDistanceIndex(150, index), 9);
			Assert.Equal(2, ScalarAxis.CalcTickDistanceIndex(2, index), 9);
		}

		// Scaling definitions that are equal must find each other as keys, or axes that should
		// share a scaler do not.
		[Fact]
		public void EqualScalingDefinitionsFindEachOtherAsKeys()
		{
			var definitions = new HashSet<ScalingDefinition> { new LinearScalingDefinition(), new LogScalingDefinition(10) };
			Assert.Contains(new LinearScalingDefinition(), definitions);
			Assert.Contains(new LogScalingDefinition(10), definitions);
			Assert.DoesNotContain(new LogScalingDefinition(2), definitions);
		}

		[Fact]
		public void TimeTickLabelsWriteOnlyWhatDiffersFromThePreviousTick()
		{
			var previous = new DateTime(2021, 5, 17, 10, 0, 0);
			Assert.Equal("14:30", TickLabel(previous, new DateTime(2021, 5, 17, 14, 30, 0), TimeBase.HOURS));
			Assert.Equal("05-18 14:30", TickLabel(previous, new DateTime(2021, 5, 18, 14, 30, 0), TimeBase.DAYS));
			Assert.Equal("2022-01-03 00:00", TickLabel(previous, new DateTime(2022, 1, 3), TimeBase.YEARS));
		}

		static string TickLabel(DateTime previous, DateTime tick, TimeBase expectedDrawn)
		{
			var sb = new StringBuilder();
			TimeBase drawn = TimeConvert.GenerateDateDiffStr(previous, tick, DateTimeFormat.AbsoluteTime, TimeBase.MINUTES, sb, CultureInfo.InvariantCulture);
			Assert.Equal(expectedDrawn, drawn);
			return sb.ToString();
		}

		[Fact]
		public void AxesTakeTheirRoomAroundThePlotPartAreaAndSitOnItsEdges()
		{
			var x = new FixedAxis(AxisType.X, new ExtraAxisSize { bottom = 20, inHigh = 5, left = 4, right = 6 });
			var y = new FixedAxis(AxisType.Y, new ExtraAxisSize { left = 30, inLow = 3, top = 2, bottom = 2 });
			var plot = new Plot(CultureInfo.InvariantCulture);
			plot.addAxis(x);
			plot.addAxis(y);

			using (var bitmap = new Bitmap(10, 10))
			using (var g = new HybridGraphics(Graphics.FromImage(bitmap), GraphicsType.GdiPlus, true))
			{
				var bounds = new RectangleF(0, 0, 200, 100);
				Assert.True(plot.LayoutGraph(g, bounds, bounds));
				// Half tick texts reaching past the ends keep the area inside the maximum bounds.
				Assert.Equal(RectangleF.FromLTRB(30, 2, 194, 80), plot.PlotPartArea);
				Assert.Equal(RectangleF.FromLTRB(33, 2, 194, 75), plot.InnerRect);
				Assert.Equal(new[] { 2f, 80f }, new[] { x.Low, x.High });
				Assert.Equal(new[] { 30f, 194f }, new[] { y.Low, y.High });
				Assert.Equal(plot.PlotPartArea, y.Area);

				Assert.False(plot.LayoutGraph(g, bounds, bounds));
				// A pure move of the bounds is no change to lay out again for; a new size is.
				var moved = new RectangleF(10, 10, 200, 100);
				Assert.False(plot.LayoutGraph(g, moved, moved));
				var wider = new RectangleF(10, 10, 300, 100);
				Assert.True(plot.LayoutGraph(g, wider, wider));
			}
		}

		// Removing a part: listeners hear of it while it is still live, and it leaves the top-most
		// parts and the associations that the data reader highlights with it.
		[Fact]
		public void RemovedPartsLeaveAssociationsAndTopMostPartsAndAreDisposedAfterTheEvent()
		{
			var plot = new Plot(CultureInfo.InvariantCulture);
			var a = new Part(1);
			var b = new Part(5);
			plot.addPlotPart(a);
			plot.addPlotPart(b);
			plot.AddLink(a, b);
			plot.AddLink(b, a);
			plot.SetTopMostPlotParts(new PlotPart[] { a, b });
			Assert.Equal(new PlotPart[] { a }, plot.GetPlotPartAssociations(b));

			bool disposedWhenTold = true;
			plot.PlotPartRemoved += (sender, e) => disposedWhenTold = ((Part)e.PlotPart).Disposed;
			Assert.True(plot.removePlotPart(a));
			Assert.False(disposedWhenTold);
			Assert.True(a.Disposed);
			Assert.Empty(plot.GetPlotPartAssociations(b));
			Assert.False(plot.removePlotPart(a));
			Assert.Equal(new PlotPart[] { b }, plot.getPlotParts());
		}

		// The part under the mouse is the nearest one within two pixels; an inactive plot brings
		// no part up to date.
		[Fact]
		public void ThePartUnderTheMouseIsTheNearestWithinTwoPixels_AndAnInactivePlotUpdatesNothing()
		{
			var plot = new Plot(CultureInfo.InvariantCulture);
			var far = new Part(3);
			var near = new Part(1.5f);
			plot.addPlotPart(far);
			plot.addPlotPart(near);
			Assert.Same(near, plot.getPlotPartAt(new Point(0, 0)));
			plot.removePlotPart(near);
			Assert.Null(plot.getPlotPartAt(new Point(0, 0)));

			Assert.Equal(RectangleF.Empty, plot.Update());
			Assert.Equal(0, far.Updates);
		}

		sealed class Part : PlotPart
		{
			readonly float distance;
			public bool Disposed;
			public int Updates;
			public Part(float distance) { this.distance = distance; }
			public override float distanceFromPoint(Point pt) { return distance; }
			public override RectangleF Update() { Updates++; return new RectangleF(0, 0, 1, 1); }
			public override void Draw(HybridGraphics g, RectangleF paintRect) { }
			public override void DrawSelected(HybridGraphics outlineGraphics, HybridGraphics filledGraphics, RectangleF paintRect) { }
			public override PlotPartInfo getPlotPartInfo() { return null; }
			protected override void Dispose(bool disposing) { Disposed = true; }
		}

		[Fact]
		public void PointsWithNaNAreSkippedAndBreakTheLineAfterThem()
		{
			var data = new Values(1, double.NaN, 3, 4);
			data.AddReference();
			data.Lock();
			var row = new PlotData(2);
			Assert.Equal(3, data.getNumValidData());
			Assert.True(data.getValidDataAt(0, row));
			Assert.False(data.getValidDataAt(1, row));
			Assert.Equal(3, row.entries[1].val);
			Assert.True(data.getValidDataAt(2, row));
			data.Unlock();
		}

		// An area part whose two curves end on different scalers: there is no common scale to fill
		// between them, so it builds no fill and draws none, and neither step throws.
		[Fact]
		public void CurvesOnDifferentScalersBuildAndDrawNoFill()
		{
			var byDefault = new Scale();
			var own = new Scale();
			var plot = new Plot(CultureInfo.InvariantCulture);
			var part = new AreaPlotPart(byDefault, byDefault);
			part.SetCurve(own, own, new Values(1, 2), CurveType.Positive);
			part.SetCurve(new Values(0, 0), CurveType.Negative);
			plot.addPlotPart(part);

			using (var bitmap = new Bitmap(10, 10))
			using (var g = new HybridGraphics(Graphics.FromImage(bitmap), GraphicsType.GdiPlus, true))
			{
				plot.GraphicsScale = GraphicsScale.FromSource(g);
				Assert.Equal(RectangleF.Empty, part.Update());
				part.Draw(g, new RectangleF(0, 0, 10, 10));
			}
		}

		sealed class Scale : ScalarAxisScaler
		{
			public Scale() : base(null) { }
			public override int ScaleChangesCount { get { return 0; } }
			public override double ScreenToPlot(double value) { return value; }
			public override double PlotToScreenDouble(double value) { return value; }
			public override Range GetRange() { return new Range(0, 10); }
			public override bool Equals(ScalarAxisScaler other) { return ReferenceEquals(this, other); }
		}

		// The last part to let go of an array drops its list of valid points; a later lock, after an
		// append or none, builds it again.
		[Fact]
		public void AnArrayLockedAgainAfterItsLastReferenceWentRebuildsItsValidPoints()
		{
			var data = new Values(1, 2);
			data.AddReference();
			data.Lock();
			data.Unlock();
			data.RemoveReference();
			data.Append(3);
			data.Lock();
			Assert.Equal(3, data.getNumValidData());
			Assert.Equal(2, data.getRealIndex(2));
			data.Unlock();
		}

		sealed class Values : PlotDataArray
		{
			double[] ys;
			public Values(params double[] ys) { this.ys = ys; }
			public void Append(double y)
			{
				Array.Resize(ref ys, ys.Length + 1);
				ys[ys.Length - 1] = y;
				DataAppended();
			}
			public override int getNumData() { return ys.Length; }
			public override bool getDataAt(int pos, PlotData plotData)
			{
				plotData.entries[0].val = pos;
				plotData.entries[1].val = ys[pos];
				return true;
			}
			public override PlotDataType[] getDataTypes() { return new[] { PlotDataType.X, PlotDataType.Y }; }
		}

		// A function curve drawn as polylines (here at a print scale) on an X axis that runs from
		// right to left is still sampled from its low end to its high end, so Update ends.
		[Fact]
		public void AFunctionCurveOnAnInvertedXAxisIsBuiltAndUpdateEnds()
		{
			var plot = new Plot(CultureInfo.InvariantCulture);
			plot.DeviceUnitSize = 2f;
			var curve = new XYCurve(new Mirrored(), new Mirrored(), new Identity());
			plot.addPlotPart(curve);

			Task update = Task.Run(() => curve.Update());
			Assert.True(update.Wait(TimeSpan.FromSeconds(20)), "Update did not end");
		}

		// Tick data added again after ClearEntries reuses the pooled entry and takes the axis line
		// of the new data.
		[Fact]
		public void TickDataAddedAfterClearEntriesKeepsItsAxisLine()
		{
			var ticks = new FastMajorTickDataVector();
			ticks.addMajorTickData(new MajorTickData("1", 1, null, ScalarAxis.SCALAR_AXISLINE_LOW));
			ticks.ClearEntries();
			ticks.addMajorTickData(new MajorTickData("2", 2, null, ScalarAxis.SCALAR_AXISLINE_HIGH));
			Assert.Equal(ScalarAxis.SCALAR_AXISLINE_HIGH, ticks.majorTickDataAt(0).tickAxisPosition);
		}

		sealed class Identity : CompleteFunction
		{
			public Identity() : base(0, true, 100, true) { }
			protected override double evaluateCompleteFunction(double x) { return x; }
		}

		// Screen 0..100 shows the values 100..0, as a scaler with a negative factor does. Its axis
		// is made without running the constructor, which needs the native rich-text library; the
		// curve only reads the axis's scroll offset.
		sealed class Mirrored : ScalarAxisScaler
		{
			public Mirrored() : base((LinearAxis)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(LinearAxis))) { }
			public override int ScaleChangesCount { get { return 0; } }
			public override double ScreenToPlot(double value) { return 100 - value; }
			public override double PlotToScreenDouble(double value) { return 100 - value; }
			public override Range GetRange() { return new Range(100, 0); }
			public override bool Equals(ScalarAxisScaler other) { return ReferenceEquals(this, other); }
		}

		sealed class FixedAxis : Axis
		{
			readonly ExtraAxisSize size;
			public float Low, High;
			public RectangleF Area;
			public FixedAxis(AxisType axisType, ExtraAxisSize size) : base(axisType) { this.size = size; }
			protected internal override ExtraAxisSize GetExtraAxisSize(HybridGraphics g) { return size; }
			protected internal override void SetAxisPosition(RectangleF plotPartArea, float lowPos, float highPos)
			{
				Area = plotPartArea;
				Low = lowPos;
				High = highPos;
			}
			protected internal override void Draw(HybridGraphics g, int drawPriority) { }
			public override AxisInfo getAxisInfo() { return null; }
			public override bool sameInfo(AxisInfo info) { return false; }
			public override void zoomRect(RectangleF rect, ZoomDirection zoomDirection) { }
			public override void zoomIn(PointF screenPoint) { }
			public override void zoomOut(PointF screenPoint) { }
		}
	}
}
