/*
 * A box annotation that covers the rectangle spanned by its X and Y axes rather than any data
 * coordinates. SciChart asks it for a placement strategy, and the private strategy ignores the
 * coordinates it is given. Placing calls back into PlaceAnnotation, which sizes and positions the
 * box from each axis's offset and size. Moving and base-point updates do nothing, so the box
 * cannot be dragged or reshaped through its points.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.StrategyManager;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.Charts
{
    public class AxisAnnotation : BoxAnnotation
    {
        public AxisAnnotation()
        { }

        protected override IAnnotationPlacementStrategy GetCurrentPlacementStrategy()
        {
            return new PlacementStrategy(this);
        }

        /// <summary>
        /// Does nothing until both axes are set. For example, an X axis at offset 40 with size 600
        /// and a Y axis at offset 10 with size 300 give a 600 by 300 box at left 40, top 10.
        /// </summary>
        private void PlaceAnnotation()
        {
            var xAxis = this.XAxis;
            var yAxis = this.YAxis;

            if (xAxis != null && yAxis != null)
            {
                var x = xAxis.GetAxisOffset();
                var width = xAxis.GetAxisSize();
                var y = yAxis.GetAxisOffset();
                var height = yAxis.GetAxisSize();

                this.Width = width;
                this.Height = height;
                Canvas.SetLeft(this, x);
                Canvas.SetTop(this, y);
            }
        }

        private class PlacementStrategy : IAnnotationPlacementStrategy
        {
            AxisAnnotation annotation;

            internal PlacementStrategy(AxisAnnotation annotation)
            {
                this.annotation = annotation;
            }

            public Point[] GetBasePoints(AnnotationCoordinates coordinates)
            {
                return new Point[0];
            }

            /// <summary>
            /// Reports the annotation as in bounds whenever both axes exist, whatever the
            /// coordinates are.
            /// </summary>
            public bool IsInBounds(AnnotationCoordinates coordinates, IAnnotationCanvas annotationCanvas)
            {
                return this.annotation.XAxis != null && this.annotation.YAxis != null;
            }

            public void MoveAnnotationTo(AnnotationCoordinates coordinates, double horizontalOffset, double verticalOffset, IAnnotationCanvas annotationCanvas)
            {
                
            }

            public void PlaceAnnotation(AnnotationCoordinates coordinates)
            {
                this.annotation.PlaceAnnotation();
            }

            public void SetBasePoint(Point newPoint, int index)
            {
                
            }
        }
    }
}
