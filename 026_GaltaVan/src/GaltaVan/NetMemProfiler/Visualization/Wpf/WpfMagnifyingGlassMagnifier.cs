/*
 * Shows a circular magnifying glass over a WPF canvas. UpdateMagnifier creates or removes the lens
 * elements depending on Visible, then points a VisualBrush at a square around CenterPoint whose
 * side shrinks with the zoom factor. It renders the canvas contents for that square into a
 * DrawingVisual and positions the lens in the container. The lens is a Canvas with two ellipses
 * whose sizes depend on Radius, so a radius change rebuilds it. The ToMagnifiedCanvas overloads
 * scale coordinates away from CenterPoint by the magnifier zoom relative to the canvas zoom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GaltaVan.UI;
using GaltaVan.NetMemProfiler.Visualization.Magnifier;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    class WpfMagnifyingGlassMagnifier : CanvasMagnifier
    {
        private WpfAnimatedCanvas m_canvas;
        private IWpfMagnifierView m_magnifierView;
        private double m_elementRadius;
        private Canvas m_magnifierCanvas;
        private VisualBrush m_magnifyingBrush;
        private DrawingVisual m_magnifierVisual;

        internal WpfMagnifyingGlassMagnifier(WpfAnimatedCanvas canvas)
            : base(canvas)
        {
            this.m_canvas = canvas;
            this.m_magnifierView = canvas.Container.MagnifierView;

            // The constructor throws if the container has no magnifier view; the other methods
            // then use it without checking.
            if (this.m_magnifierView == null)
                throw new InvalidOperationException("Must have a magnifier view");
        }

        public override void UpdateMagnifier()
        {
            if (this.Visible)
            {
                this.CreateMagnifierElement();

                var centerPoint = this.CenterPoint;
                var magnifierCenterWpf = WpfAnimatedCanvas.ToWpfPoint(m_canvas.ToContainer(centerPoint));

                // Update the brush mapping for the visual brush
                double radius = this.Radius;
                double zoomFactor = this.Settings.ZoomFactor;
                // Example: radius 100 and zoom factor 4 give a source radius of 25, so a 50-unit
                // square fills the 200-unit lens at four times its size.
                double sourceRadius = radius / zoomFactor;

                // The Viewbox is taken around CenterPoint in canvas coordinates, not the converted
                // WPF point, and is read in absolute units as set when the brush is created.
                m_magnifyingBrush.Viewbox = new Rect(
                    centerPoint.X - sourceRadius,
                    centerPoint.Y - sourceRadius,
                    sourceRadius * 2, sourceRadius * 2);

                // Draws the contents layer for the same square into the DrawingVisual that the
                // brush displays, so what the brush shows matches the Viewbox.
                this.m_magnifierView.RenderVisual(this.m_magnifierVisual,
                    new RectangleD(centerPoint.X - sourceRadius, centerPoint.Y - sourceRadius, sourceRadius * 2, sourceRadius * 2),
                    CanvasLayer.Contents);

                // The inner ellipse sits at offset 2 and is diameter + 4 wide, so its centre lies
                // radius + 4 from the canvas corner. Subtracting radius + 4 puts the lens centre
                // on the magnifier point.
                this.m_magnifierView.SetMagnifierLocation(m_magnifierCanvas,
                    new Point(magnifierCenterWpf.X - radius - 4, magnifierCenterWpf.Y - radius - 4));
            }
            else
            {
                this.DestroyMagnifierElement();
            }
        }

        public override RectangleD? ToMagnifiedCanvas(RectangleD canvasRect)
        {
            var centerPoint = this.CenterPoint;
            double refXDelta = canvasRect.X - centerPoint.X;
            double refYDelta = canvasRect.Y - centerPoint.Y;
            // Ratio of the magnifier zoom to the canvas zoom: settings zoom 4 and canvas zoom 2
            // give 2, so a rectangle 10 units right of the centre moves to 20 units right and
            // doubles in size.
            double zoomFactor = this.Settings.ZoomFactor / m_canvas.ZoomFactor;

            return new RectangleD(centerPoint.X + refXDelta * zoomFactor, centerPoint.Y + refYDelta * zoomFactor,
                canvasRect.Width * zoomFactor, canvasRect.Height * zoomFactor);
        }

        public override PointD? ToMagnifiedCanvas(PointD canvasPt)
        {
            var centerPoint = this.CenterPoint;
            double refXDelta = canvasPt.X - centerPoint.X;
            double refYDelta = canvasPt.Y - centerPoint.Y;
            double zoomFactor = this.Settings.ZoomFactor / m_canvas.ZoomFactor;

            // CenterPoint maps to itself; only offsets from it are scaled.
            return new PointD(centerPoint.X + refXDelta * zoomFactor, centerPoint.Y + refYDelta * zoomFactor);
        }

        private void CreateMagnifierElement()
        {
            double radius = this.Radius;

            // Ellipse sizes are fixed at creation, so a changed radius tears the lens down and
            // rebuilds it below. The stored radius starts at 0.
            if (this.m_elementRadius != radius)
            {
                this.DestroyMagnifierElement();
            }

            // A null canvas marks that no lens element exists.
            if (this.m_magnifierCanvas == null)
            {
                this.m_magnifierVisual = new DrawingVisual();

                this.m_magnifyingBrush = new VisualBrush(this.m_magnifierVisual);
                // Absolute units make the Viewbox a rectangle in the visual's own coordinates
                // instead of fractions from 0 to 1.
                this.m_magnifyingBrush.ViewboxUnits = BrushMappingMode.Absolute;

                this.m_magnifierCanvas = new Canvas();
                var borderBackground = new Ellipse();
                double diameter = radius * 2;
                // The outer ellipse is 3 units wider than the inner one, giving a 3-unit border
                // stroke around it.
                borderBackground.Width = borderBackground.Height = diameter + 4 + 3;
                borderBackground.StrokeThickness = 3;
                borderBackground.Stroke = new LinearGradientBrush(Color.FromRgb(160, 160, 160),
                    Color.FromRgb(16, 16, 16), 45);
                borderBackground.Fill = new SolidColorBrush(WpfAnimatedCanvas.ToWpfColor(this.m_canvas.DefaultAppearance.BackgroundColor));

                var magnifier = new Ellipse();
                Canvas.SetLeft(magnifier, 2);
                Canvas.SetTop(magnifier, 2);

                magnifier.Width = magnifier.Height = diameter + 4;
                magnifier.StrokeThickness = 4;
                magnifier.Stroke = new LinearGradientBrush(Color.FromRgb(80, 80, 80),
                    Color.FromRgb(224, 224, 224), 45);
                // Filling the ellipse with the brush clips the magnified contents to a circle.
                magnifier.Fill = this.m_magnifyingBrush;

                this.m_magnifierCanvas.Children.Add(borderBackground);
                this.m_magnifierCanvas.Children.Add(magnifier);

                this.m_magnifierView.AddMagnifierVisual(this.m_magnifierCanvas);
                this.m_elementRadius = radius;
            }
        }

        private void DestroyMagnifierElement()
        {
            // Does nothing when no lens exists, so UpdateMagnifier can call it on every update
            // while the lens is hidden.
            if (this.m_magnifierCanvas != null)
            {
                this.m_magnifierView.RemoveMagnifierVisual(this.m_magnifierCanvas);
                this.m_magnifierCanvas = null;
                this.m_magnifyingBrush = null;
            }
        }

    }
}
