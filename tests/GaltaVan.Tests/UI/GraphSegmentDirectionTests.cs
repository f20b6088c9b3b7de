/*
 * Tests for AnimatedCanvas covering three things: how a segment is classified by its end point
 * relative to its start, how a layout pass gets an animation controller, and how an arrow head
 * takes its type from its style. TestCanvas answers every abstract member with neutral values:
 * identity transforms, empty rectangles and null element factories. Its animation controller is a
 * Controller, which counts ended batches. Container stands in for the host control. Each test
 * builds its own objects, so no state passes between tests.
 */
using System;
using d;
using GaltaVan.UI;
using Xunit;

namespace GaltaVan.Tests.UI
{
	// How the graph view classifies an edge segment (it decides how arrow heads are drawn):
	// coordinates closer than 0.1 count as equal, so nearly aligned segments are straight.
	public class GraphSegmentDirectionTests
	{
		[Fact]
		public void NearlyAlignedSegmentsCountAsStraight()
		{
			var start = new PointD(0, 0);

			// The end differs by 10 in x and by only 0.05 in y, so y counts as unchanged.
			Assert.Equal(LineDirection.s, AnimatedCanvas.GetLineSegmentDirection(start, new PointD(10, 0.05)));
			// The same case mirrored: x moves by 0.05, which is under 0.1, and y moves by 10.
			Assert.Equal(LineDirection.A, AnimatedCanvas.GetLineSegmentDirection(start, new PointD(0.05, 10)));
			// Both coordinates move by 10, so neither counts as equal; this gives a value apart
			// from the two straight cases.
			Assert.Equal(LineDirection.Q, AnimatedCanvas.GetLineSegmentDirection(start, new PointD(10, 10)));
			// Both differences are 0.05, under 0.1 on each axis, which yields a fourth value
			// unlike the three above.
			Assert.Equal(LineDirection.N, AnimatedCanvas.GetLineSegmentDirection(start, new PointD(0.05, -0.05)));
		}

		[Fact]
		public void ALayoutPassOnACanvasWithoutAGivenControllerCreatesOne()
		{
			var canvas = new TestCanvas();

			// No controller is passed in, so the canvas gets one from its
			// CreateAnimationController override.
			canvas.BeginLayout(null);
			canvas.EndLayout();

			// The count of 1 shows that BeginLayout and EndLayout together closed exactly one
			// batch on that controller.
			Assert.Equal(1, ((Controller)canvas.AnimationController).Batches);
		}

		[Fact]
		public void AnArrowHeadHasTheArrowTypeOfItsStyle()
		{
			var arrow = new Arrow(new TestCanvas(), new PathProperties(CanvasArrowType.A));

			Assert.Equal(CanvasArrowType.A, arrow.ArrowType);
		}

		private sealed class Arrow : ArrowElement
		{
			/// <summary>
			/// The style is handed on to ArrowElement, and that is where the test reads ArrowType
			/// from.
			/// </summary>
			public Arrow(AnimatedCanvas canvas, PathProperties style) : base(canvas, ElementAnimation.d, style, 0, 0) { }

			/// <summary>
			/// No test paints or measures this element, so empty bounds and an empty OnPaint are
			/// enough.
			/// </summary>
			protected override RectangleD ComputedBounds => RectangleD.Empty;
			protected override void OnPaint(object drawState) { }
		}

		private sealed class TestCanvas : AnimatedCanvas
		{
			/// <summary>
			/// The host stub is given here, and null for the second base argument.
			/// </summary>
			public TestCanvas() : base(new Container(), null) { }

			public override DHe LayoutSource => DHe.Auto;
			public override PointD Location => PointD.Empty;
			public override double BaseScale => 1;
			public override double Scale { get { return 1; } set { } }
			public override PointD ViewOrigin { get { return PointD.Empty; } set { } }
			public override object CanvasTransform => null;
			public override RectangleD CanvasRegion => RectangleD.Empty;
			public override CanvasMagnifier CreateLayout(DHe source) => null;
			public override ICanvasTimer CreateTimer(TimeSpan interval, EventHandler handler) => null;
			public override CanvasElement HitTest(PointD point) => null;
			public override SizeD MeasureImage(CanvasImage bitmap) => SizeD.Empty;
			/// <summary>
			/// The layout and screen conversions pass points and rectangles through unchanged,
			/// since Scale is fixed at 1.
			/// </summary>
			public override PointD ToLayout(PointD point) => point;
			public override RectangleD ToLayout(RectangleD rect) => rect;
			public override void Refresh(bool immediate) { }
			public override PointD FromLayout(PointD point) => point;
			public override RectangleD FromLayout(RectangleD rect) => rect;
			public override void SetView(double scale, PointD origin, bool animate, TimeSpan duration) { }
			protected override void ConstrainToRect(ref double scale, RectangleD validRect, ref PointD origin) { }
			protected override ArrowElement CreateAreaObject(PathProperties s, FillProperties b, int i, int j, ElementAnimation m) => null;
			protected override ArrowPolylineElement CreateCurveObject(LineAppearance s, int[] ids, ElementAnimation m) => null;
			protected override DvZ CreateTextObject(string t, TextProperties f, int i, PointD a, ElementAnimation m) => null;
			protected override ImageElement CreateImageObject(CanvasImage b, int i, PointD a, ElementAnimation m) => null;
			protected override PolylineElement CreatePolylineObject(PenProperties p, int[] ids, ElementAnimation m) => null;
			protected override ShapeElement CreateShapeObject(CanvasShapeType t, PenProperties p, FillProperties b, SizeD s, int i, ElementAnimation m) => null;
			protected override ShapeElement CreateShapeObject(CanvasShapeType t, PenProperties p, FillProperties b, int i, int j, ElementAnimation m) => null;
			protected override Dvt CreateLabelObject(string t, TextProperties f, int i, PointD a, ElementAnimation m) => null;
			/// <summary>
			/// This is the one factory that returns a real object, and the layout test depends on
			/// it.
			/// </summary>
			protected override AnimationController CreateAnimationController() => new Controller();
		}

		private sealed class Controller : AnimationController
		{
			/// <summary>
			/// Only EndBatch raises this count, so it records how many batches were closed.
			/// </summary>
			public int Batches;

			public override void BeginBatch() { }
			public override void EndBatch(DHH callbackOnEnded) => Batches++;
			public override void FlushPending() { }
			public override IGraphAnimationClock Schedule(TimeSpan duration) => null;
			public override bool HasPendingGroups => false;
		}

		private sealed class Container : ICanvasContainer
		{
			/// <summary>
			/// The accessors drop every handler, so subscribing to D has no effect.
			/// </summary>
			public event EventHandler D { add { } remove { } }
			public AnimatedCanvas Graph => null;
			public RectangleD Y => RectangleD.Empty;
			public RectangleD U => RectangleD.Empty;
			public RectangleD b => RectangleD.Empty;
			public RectangleD l => RectangleD.Empty;
			public void CaptureMouse() { }
			public void ReleaseCapture() { }
			public PointD ScreenToGraph(System.Drawing.Point point) => PointD.Empty;
			public object BeginLayerDrawing(CanvasLayer layer, CanvasRenderContents contents, bool freezable) => null;
			public void EndLayerDrawing(CanvasLayer layer, object drawingContext) { }
		}
	}
}
