using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using GaltaVan.Drawing;
using GaltaVan.UI.Plots;
using GaltaVan.Util;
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
				plot.axisRangeChanged(x, new Range(0, 1));
				Assert.True(plot.LayoutGraph(g, bounds, bounds));
			}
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

		sealed class Values : PlotDataArray
		{
			readonly double[] ys;
			public Values(params double[] ys) { this.ys = ys; }
			public override int getNumData() { return ys.Length; }
			public override bool getDataAt(int pos, PlotData plotData)
			{
				plotData.entries[0].val = pos;
				plotData.entries[1].val = ys[pos];
				return true;
			}
			public override PlotDataType[] getDataTypes() { return new[] { PlotDataType.X, PlotDataType.Y }; }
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
