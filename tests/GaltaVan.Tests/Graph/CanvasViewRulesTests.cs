using System;
using System.Collections.Generic;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.UI;
using Xunit;

namespace GaltaVan.Tests.Graph
{
    // The view rules of the instance graph canvas: a canvas point p is shown at
    // (p - Origin) * ZoomFactor in a 200x100 container.
    public class CanvasViewRulesTests
    {
        [Fact]
        public void ZoomKeepsThePointUnderTheMouseAndStopsAtTheMinimum()
        {
            // Only the point under the mouse and the zoom limit are checked here, with ClipVisible
            // turned off.
            var canvas = new TestCanvas { ClipVisible = false, MinZoomFactor = 0.5 };

            // Canvas point (40,30) stays where it was on screen: (40 - 20) x 2 = 40 and (30 - 15)
            // x 2 = 30.
            canvas.Zoom(2, new PointD(40, 30));
            Assert.Equal(2, canvas.TargetZoomFactor);
            Assert.Equal(new PointD(20, 15), canvas.Origin);

            // Zooming out by 0.1 would go below MinZoomFactor 0.5, so the target stops at 0.5.
            canvas.Zoom(0.1, new PointD(40, 30));
            Assert.Equal(0.5, canvas.TargetZoomFactor);
        }

        [Fact]
        public void TheViewStaysOnTheContentsAndCentresContentsSmallerThanIt()
        {
            var canvas = new TestCanvas { Margins = new SizeD(10, 10), VerticalAlignment = VerticalAlignment.Center, MinZoomFactor = 0.5 };
            // AddPoint returns the ids of the box corners at (0,0) and (400,50).
            canvas.AddElement(CanvasLayer.Contents, new Box(canvas, canvas.AddPoint(new PointD(0, 0), new PointD(0, 0)), canvas.AddPoint(new PointD(400, 50), new PointD(400, 50))));
            // Contents bounds are read only after this call.
            canvas.AnimatePoints(null);

            // Contents with margins: x -10..410, y -10..60; the view is 200x100 at zoom 1.
            PointD origin = new PointD(500, 0);
            canvas.AdjustVisibleBounds(RectangleD.Empty, ref origin);
            // The right limit is x 410 - 200 = 210. The contents are 70 high, less than the view's
            // 100, so they are centred: mid y 25 - 50 = -25.
            Assert.Equal(new PointD(210, -25), origin);

            origin = new PointD(-100, 0);
            double zoom = 0.1;
            // A zoom of 0.1 is raised to MinZoomFactor.
            canvas.AdjustVisibleBounds(ref zoom, new RectangleD(100, 0, 10, 10), ref origin);
            Assert.Equal(canvas.MinZoomFactor, zoom);
        }

        [Fact]
        public void TheWantedBoundsAreScrolledIntoView()
        {
            var canvas = new TestCanvas { ClipVisible = false };
            PointD origin = new PointD(0, 0);
            canvas.AdjustVisibleBounds(new RectangleD(250, 120, 20, 10), ref origin);
            // The wanted rectangle ends at x 270 and y 130, so the 200x100 view scrolls just far
            // enough: 270 - 200 = 70 and 130 - 100 = 30.
            Assert.Equal(new PointD(70, 30), origin);
        }

        private sealed class Box : ShapeElement
        {
            public Box(AnimatedCanvas canvas, int topLeft, int bottomRight) : base(canvas, ElementAnimation.None, CanvasShapeType.Rectangle, topLeft, bottomRight) { }

            protected override void RenderCore(object renderContext) { }
        }

        private sealed class TestCanvas : AnimatedCanvas
        {
            private double zoom = 1;
            private PointD origin;

            public TestCanvas() : base(new Container(), null) { }

            public override double ZoomFactor { get { return zoom; } set { zoom = value; } }
            public override double TargetZoomFactor => zoom;
            public override PointD Origin => origin;
            public override PointD CanvasMousePosition => PointD.Empty;
            public override bool IsMouseOver => false;
            public override MagnifierStyle PreferredMagnifier => MagnifierStyle.Balloon;
            public override CanvasElement HitTest(PointD point) => null;
            /// <summary>
            /// This is the mapping from the class comment, and ToCanvas below is its inverse.
            /// </summary>
            public override PointD ToContainer(PointD p) => new PointD((p.X - origin.X) * zoom, (p.Y - origin.Y) * zoom);
            public override RectangleD ToContainer(RectangleD r) => r;
            public override PointD ToCanvas(PointD p) => new PointD(p.X / zoom + origin.X, p.Y / zoom + origin.Y);
            public override RectangleD ToCanvas(RectangleD r) => r;
            public override SizeD MeasureText(string text, TextAppearance style) => SizeD.Empty;
            public override SizeD MeasureImage(CanvasImage image) => SizeD.Empty;
            protected internal override TextElement CreateTextElement(string t, TextAppearance s, int i, PointD o, ElementAnimation m) => null;
            protected internal override BoxTextElement CreateLabelElement(string t, TextAppearance s, int i, PointD o, ElementAnimation m) => null;
            protected internal override ImageElement CreateImageElement(CanvasImage image, int i, PointD o, ElementAnimation m) => null;
            protected internal override ArrowPolylineElement CreatePolylineElement(LineAppearance l, int[] ids, ElementAnimation m) => null;
            protected internal override PolylineElement CreatePolylineOutline(PenAppearance p, int[] ids, ElementAnimation m) => null;
            protected internal override ArrowElement CreatePolygonElement(ArrowAppearance a, FillAppearance f, int h, int d, ElementAnimation m) => null;
            protected internal override ShapeElement CreateShapeElement(CanvasShapeType t, PenAppearance p, FillAppearance f, SizeD s, int c, ElementAnimation m) => null;
            protected internal override ShapeElement CreateShapeElementAt(CanvasShapeType t, PenAppearance p, FillAppearance f, int a, int b, ElementAnimation m) => null;
            public override ICanvasTimer CreateTimer(TimeSpan interval, EventHandler handler) => null;
            public override CanvasMagnifier CreateMagnifier(MagnifierStyle style) => null;
            public override void ToClipBoard(bool allContents) { }
            public override void NotifyContainerSizeChanged() { }
            protected override AnimationController CreateAnimationController() => new Controller();
            /// <summary>
            /// The transform takes effect at once and ignores the duration, so Origin and zoom can
            /// be checked straight after Zoom.
            /// </summary>
            protected override void SetTransformCore(double zoomFactor, PointD newOrigin, bool adjust, TimeSpan duration)
            {
                // An adjusting transform goes through AdjustVisibleBounds with no wanted bounds,
                // so zoom and origin are clamped there.
                if (adjust)
                    AdjustVisibleBounds(ref zoomFactor, RectangleD.Empty, ref newOrigin);
                zoom = zoomFactor;
                origin = newOrigin;
            }
        }

        private sealed class Controller : AnimationController
        {
            public override void BeginAnimations() { }
            public override IGraphAnimationClock CreateAnimationClock(TimeSpan duration) => null;
            /// <summary>
            /// The callback runs straight away because nothing is ever animated.
            /// </summary>
            public override void EndAnimations(AnimationFinishedCallback finishedCallback) => finishedCallback?.Invoke();
            public override bool IsAnimating => false;
            public override void StopAnimation() { }
        }

        private sealed class Container : ICanvasContainer
        {
            public event EventHandler Render { add { } remove { } }
            public event EventHandler ContainerBoundsChanged { add { } remove { } }
            public AnimatedCanvas Canvas => null;
            /// <summary>
            /// Every container bound is the same fixed 200x100 view.
            /// </summary>
            public RectangleD TargetContainerBounds => new RectangleD(0, 0, 200, 100);
            public RectangleD ContainerBounds => TargetContainerBounds;
            public RectangleD TargetEffectiveContainerBounds => TargetContainerBounds;
            public RectangleD EffectiveContainerBounds => TargetContainerBounds;
            public void CaptureMouse() { }
            public void ReleaseCapture() { }
            public System.Drawing.Point ToScreen(PointD containerPoint) => System.Drawing.Point.Empty;
            public PointD ScreenToContainer(System.Drawing.Point point) => PointD.Empty;
            public void InvalidateRender() { }
            public void ShowContextMenu(PointD position, IList<NewCommandData> commands) { }
            public object BeginLayerDrawing(CanvasLayer layer, CanvasRenderContents contents, bool freezable) => null;
            public void EndLayerDrawing(CanvasLayer layer, object drawingContext) { }
        }
    }
}
