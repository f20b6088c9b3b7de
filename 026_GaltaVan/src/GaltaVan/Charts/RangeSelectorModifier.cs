/*
 * Lets the user drag out or resize a highlighted span along a SciChart X axis and turns it into a
 * committed data range. A mouse press sets a pending drag. Pressing within 2 pixels of an edge of
 * the active range anchors the opposite edge; pressing elsewhere anchors the data value under the
 * pointer. The drag becomes real only after the pointer moves MinDragDistance, and from then on
 * every move rebuilds ActiveRange from the anchor and the pointer. Releasing the ExecuteOn button
 * copies ActiveRange into SelectedRange and runs RangeSelectedCommand, while cancelling restores
 * ActiveRange from SelectedRange. Every ActiveRange change and every surface render repositions a
 * Rectangle on the modifier surface.
 */
namespace GaltaVan.Charts
{
    using SciChart.Charting;
    using SciChart.Charting.ChartModifiers;
    using SciChart.Charting.Utility;
    using SciChart.Charting.Visuals.Axes;
    using SciChart.Core.Framework;
    using SciChart.Core.Utility.Mouse;
    using SciChart.Data.Model;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Keeps two ranges: ActiveRange, which follows the pointer during a drag, and SelectedRange,
    /// the committed value. The dragType and pendingDragType fields together hold the drag state.
    /// </summary>
    public class RangeSelectorModifier : ChartModifierBase
    {
        /// <summary>
        /// The shaded selection shape. It is null until a non-null range is drawn, and it is
        /// dropped again when the range becomes null or when ClearReticule runs.
        /// </summary>
        private Rectangle _rectangle;
        public static readonly System.Windows.DependencyProperty ActiveRangeProperty;
        public static readonly System.Windows.DependencyProperty CancelOnProperty;
        /// <summary>
        /// The fixed end of the range in axis data units, set on mouse down. UpdateActiveRange
        /// pairs it with the data value under the pointer.
        /// </summary>
        private double axisStartPoint;
        /// <summary>
        /// The drag in progress after the movement threshold has been passed; it is None otherwise.
        /// </summary>
        private DragType dragType;
        /// <summary>
        /// The press position in the event's own coordinates, measured against later move points to
        /// apply MinDragDistance.
        /// </summary>
        private Point pendingDragStartPoint;
        /// <summary>
        /// A drag chosen on mouse down but not yet promoted. IsDragging already counts it as
        /// dragging.
        /// </summary>
        private DragType pendingDragType;
        public static readonly System.Windows.DependencyProperty MinDragDistanceProperty;
        public static readonly System.Windows.DependencyProperty RangeSelectedCommandProperty;
        public static readonly System.Windows.DependencyProperty RangeUpdateCommandProperty;
        public static readonly System.Windows.DependencyProperty SelectedRangeProperty;
        public static readonly System.Windows.DependencyProperty SelectorFillProperty;
        public static readonly System.Windows.DependencyProperty SelectorStrokeDashArrayProperty;
        public static readonly System.Windows.DependencyProperty SelectorStrokeProperty;

        static RangeSelectorModifier()
        {
            // Redraws the rectangle with the new value, so every assignment to ActiveRange (a
            // move, a cancel or a SelectedRange sync) moves the shape at once.
            ActiveRangeProperty = System.Windows.DependencyProperty.Register(nameof(ActiveRange), typeof(DoubleRange), typeof(RangeSelectorModifier), new System.Windows.PropertyMetadata(null, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e) {
                if (s is RangeSelectorModifier modifier)
                {
                    modifier.SelectedRangeChanged((DoubleRange) e.NewValue);
                }
            }));
            // By default the right mouse button cancels a drag in progress.
            CancelOnProperty = System.Windows.DependencyProperty.Register(nameof(CancelOn), typeof(ExecuteOn), typeof(RangeSelectorModifier), new System.Windows.PropertyMetadata(ExecuteOn.MouseRightButton));
            // The default threshold is 2.0, compared against the straight-line distance the
            // pointer has moved since the press.
            MinDragDistanceProperty = System.Windows.DependencyProperty.Register(nameof(MinDragDistance), typeof(double), typeof(RangeSelectorModifier), new System.Windows.PropertyMetadata(2.0));
            RangeSelectedCommandProperty = System.Windows.DependencyProperty.Register(nameof(RangeSelectedCommand), typeof(ICommand), typeof(RangeSelectorModifier), new System.Windows.PropertyMetadata(null));
            RangeUpdateCommandProperty = System.Windows.DependencyProperty.Register(nameof(RangeUpdateCommand), typeof(ICommand), typeof(RangeSelectorModifier), new System.Windows.PropertyMetadata(null));
            // Copies an outside change into ActiveRange only when no drag is active or pending, so
            // a bound update cannot overwrite the span the user is dragging.
            SelectedRangeProperty = System.Windows.DependencyProperty.Register(nameof(SelectedRange), typeof(DoubleRange), typeof(RangeSelectorModifier), new System.Windows.PropertyMetadata(null, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e) {
                if (s is RangeSelectorModifier modifier && !modifier.IsDragging)
                {
                    modifier.ActiveRange = (DoubleRange) e.NewValue;
                }
            }));
            SelectorFillProperty = System.Windows.DependencyProperty.Register(nameof(SelectorFill), typeof(System.Windows.Media.Brush), typeof(RangeSelectorModifier), new System.Windows.PropertyMetadata(null));
            SelectorStrokeDashArrayProperty = System.Windows.DependencyProperty.Register(nameof(SelectorStrokeDashArray), typeof(System.Windows.Media.DoubleCollection), typeof(RangeSelectorModifier), new System.Windows.PropertyMetadata(null));
            SelectorStrokeProperty = System.Windows.DependencyProperty.Register(nameof(SelectorStroke), typeof(System.Windows.Media.Brush), typeof(RangeSelectorModifier), new System.Windows.PropertyMetadata(null));
        }

        public RangeSelectorModifier()
        {
            // Makes a style keyed on this type apply to the modifier.
            base.DefaultStyleKey = typeof(RangeSelectorModifier);
        }

        public override void OnAttached()
        {
            base.OnAttached();
            // Removes any rectangle this instance still holds from the current surface and resets
            // dragType. It does nothing when no rectangle exists.
            ClearReticule();
        }

        public override void OnDetached()
        {
            base.OnDetached();
        }

        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            base.OnModifierDoubleClick(e);
            // A double click abandons a drag and puts back the committed range.
            if (this.IsDragging)
            {
                this.CancelDrag();
            }
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);
            // The cancel check comes first, so a press matching CancelOn during a drag cancels it.
            // A new drag starts only when nothing is active or pending.
            if (this.IsDragging && base.MatchesExecuteOn(e.MouseButtons, this.CancelOn))
            {
                this.CancelDrag();
            }
            else if (!this.IsDragging && base.MatchesExecuteOn(e.MouseButtons, base.ExecuteOn))
            {
                // Ignores presses whose source is not a chart modifier or that fall outside that
                // source's surface.
                if (!(((ModifierEventArgsBase) e).Source is IChartModifier source) || !((SciChart.Core.Framework.IHitTestable) source.ModifierSurface).IsPointWithinBounds(e.MousePoint))
                {
                    return;
                }
                ((ModifierEventArgsBase) e).Handled = true;
                // Only the master event captures the mouse, so move and up events keep arriving
                // while the pointer is outside the surface.
                if (((ModifierEventArgsBase) e).IsMaster)
                {
                    base.ModifierSurface.CaptureMouse();
                }
                // Edge hits take priority over an area drag, and the min edge is tested first.
                // When both edges lie within 2 pixels of the pointer on a narrow range, the min
                // edge wins.
                Point pt = base.GetPointRelativeTo(e.MousePoint, (SciChart.Core.Framework.IHitTestable) base.ModifierSurface);
                if (this.IsOverMin(pt.X))
                {
                    this.pendingDragType = DragType.Min;
                    // Grabbing the min edge anchors the max edge. If the pointer passes the
                    // anchor, the swap in UpdateActiveRange keeps the range ordered.
                    this.axisStartPoint = this.ActiveRange.Max;
                }
                else if (this.IsOverMax(pt.X))
                {
                    this.pendingDragType = DragType.Max;
                    this.axisStartPoint = this.ActiveRange.Min;
                }
                else
                {
                    // An area drag anchors at the data value under the press. If the axis returns
                    // a non-double value, pendingDragType stays None and capture is released
                    // below.
                    object dataValue = this.XAxis.GetDataValue(pt.X);
                    if (dataValue is double)
                    {
                        this.axisStartPoint = (double) dataValue;
                        this.pendingDragType = DragType.Area;
                    }
                }
                // Stores the raw event point, the same coordinate space that OnModifierMouseMove
                // compares against.
                if (this.pendingDragType != DragType.None)
                {
                    this.pendingDragStartPoint = e.MousePoint;
                }
                else if (((ModifierEventArgsBase) e).IsMaster)
                {
                    base.ModifierSurface.ReleaseMouseCapture();
                }
            }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            Point pt = base.GetPointRelativeTo(e.MousePoint, (SciChart.Core.Framework.IHitTestable) base.ModifierSurface);
            // Promotes the pending drag once the pointer has moved far enough. With the default of
            // 2, a move from (100,50) to (101,51) (about 1.41) stays pending, while a move to
            // (102,50) promotes it. Until promotion ActiveRange is left unchanged, so a click
            // without movement keeps the current selection.
            if ((this.pendingDragType != DragType.None) && ((e.MousePoint - this.pendingDragStartPoint).Length >= this.MinDragDistance))
            {
                this.dragType = this.pendingDragType;
                this.pendingDragType = DragType.None;
                this.UpdateActiveRange(pt.X);
            }
            // Shows resize arrows when hovering over an edge with no drag, or during an edge drag.
            // The cursor stays null during an area drag and everywhere else.
            Cursor newCursor = null;
            switch (this.dragType)
            {
                case DragType.None:
                    if (!this.IsOverMax(pt.X) && !this.IsOverMin(pt.X))
                    {
                        break;
                    }
                    newCursor = Cursors.SizeWE;
                    break;

                case DragType.Area:
                    break;

                default:
                    newCursor = Cursors.SizeWE;
                    break;
            }
            // During a promoted drag the event is marked handled and ActiveRange is rebuilt from
            // the pointer. A drag that is still pending passes through without changing the range.
            if (this.dragType == DragType.Area)
            {
                ((ModifierEventArgsBase) e).Handled = true;
                this.UpdateActiveRange(pt.X);
            }
            else if ((this.dragType == DragType.Min) || (this.dragType == DragType.Max))
            {
                ((ModifierEventArgsBase) e).Handled = true;
                this.UpdateActiveRange(pt.X);
            }
            this.SetCursor(newCursor);
            base.OnModifierMouseMove(e);
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            // Releasing before the threshold clears the pending drag and releases capture. The
            // range is not changed and no command runs.
            if (this.pendingDragType != DragType.None)
            {
                this.pendingDragType = DragType.None;
                if (((ModifierEventArgsBase) e).IsMaster)
                {
                    base.ModifierSurface.ReleaseMouseCapture();
                }
            }
            else if (this.IsDragging)
            {
                // Reached only for a promoted drag.
                base.OnModifierMouseUp(e);
                ((ModifierEventArgsBase) e).Handled = true;
                // Releasing the ExecuteOn button commits the range; releasing any other button
                // cancels the drag.
                if (base.MatchesExecuteOn(e.MouseButtons, base.ExecuteOn))
                {
                    Point pt = base.GetPointRelativeTo(e.MousePoint, (SciChart.Core.Framework.IHitTestable) base.ModifierSurface);
                    // Recomputes the range from the release point so the last movement is
                    // included.
                    this.UpdateActiveRange(pt.X);
                    // SelectedRange is set while dragType is still non-None, so its change
                    // callback skips copying the value back into ActiveRange.
                    this.SelectedRange = this.ActiveRange;
                    // The command runs with a null parameter after SelectedRange is updated, so a
                    // handler can read the committed value from the bound property.
                    if ((this.RangeSelectedCommand != null) && this.RangeSelectedCommand.CanExecute(null))
                    {
                        this.RangeSelectedCommand.Execute(null);
                    }
                    this.dragType = this.pendingDragType = DragType.None;
                    if (((ModifierEventArgsBase) e).IsMaster)
                    {
                        base.ModifierSurface.ReleaseMouseCapture();
                    }
                }
                else
                {
                    this.CancelDrag();
                }
            }
        }

        public override void OnParentSurfaceRendered(SciChartRenderedMessage e)
        {
            // IsDragging includes pending drags, so RangeUpdateCommand runs after a render only
            // when no drag is active or pending. It is passed a null parameter.
            if (!this.IsDragging)
            {
                ICommand rangeUpdateCommand = this.RangeUpdateCommand;
                if (rangeUpdateCommand != null)
                {
                    rangeUpdateCommand.Execute(null);
                }
            }
            // Recomputes pixel positions from data values on every render, keeping the rectangle
            // aligned with the current X axis mapping.
            this.UpdateReticule(this.ActiveRange);
            base.OnParentSurfaceRendered(e);
        }

        /// <summary>
        /// Clamps each coordinate independently into the rectangle. For example, with a rect of
        /// 0..400 by 0..300, the point (450,-10) becomes (400,0).
        /// </summary>
        internal static Point ClipToBounds(Rect rect, Point point)
        {
            double right = rect.Right;
            double left = rect.Left;
            double top = rect.Top;
            double bottom = rect.Bottom;
            point.X = point.X > right ? right : point.X;
            point.X = point.X < left ? left : point.X;
            point.Y = point.Y > bottom ? bottom : point.Y;
            point.Y = point.Y < top ? top : point.Y;
            return point;
        }

        /// <summary>
        /// Does nothing unless a drag is active or pending. Restoring ActiveRange triggers its
        /// callback, which redraws the rectangle at the committed range.
        /// </summary>
        private void CancelDrag()
        {
            if (this.IsDragging)
            {
                this.dragType = this.pendingDragType = DragType.None;
                base.ModifierSurface.ReleaseMouseCapture();
                this.ActiveRange = this.SelectedRange;
            }
        }

        /// <summary>
        /// Acts only when both the surface and the rectangle exist, so dragType is reset only in
        /// that case.
        /// </summary>
        private void ClearReticule()
        {
            if ((base.ModifierSurface != null) && (this._rectangle != null))
            {
                base.ModifierSurface.Children.Remove(this._rectangle);
                this._rectangle = null;
                this.dragType = DragType.None;
            }
        }

        /// <summary>
        /// Uses a fixed 2-pixel tolerance that does not depend on MinDragDistance, and returns
        /// false when there is no ActiveRange. If the max edge maps to x=300, any pointer X from
        /// 298 to 302 counts as over it.
        /// </summary>
        private bool IsOverMax(double pixelX)
        {
            DoubleRange range = this.ActiveRange;
            return ((range != null) && (Math.Abs(pixelX - this.XAxis.GetCoordinate(range.Max)) <= 2.0));
        }

        private bool IsOverMin(double pixelX)
        {
            DoubleRange range = this.ActiveRange;
            return ((range != null) && (Math.Abs(pixelX - this.XAxis.GetCoordinate(range.Min)) <= 2.0));
        }

        /// <summary>
        /// Called from the ActiveRange callback, so it receives the new active value.
        /// </summary>
        private void SelectedRangeChanged(DoubleRange range)
        {
            this.UpdateReticule(range);
        }

        /// <summary>
        /// startX and endX are pixel positions along the X axis. On a horizontal axis the shape
        /// spans the full surface height; on a vertical axis the values become Y positions and the
        /// shape spans the full width. Only the end point is clamped to the surface. For a
        /// horizontal axis on a 400x300 surface, startX 120 and endX 500 give Left 120, Width 280
        /// and Height 300.
        /// </summary>
        private void SetReticulePosition(Rectangle rectangle, double startX, double endX)
        {
            Point startPoint;
            Point endPoint;
            if (this.XAxis.IsHorizontalAxis)
            {
                startPoint = new Point(startX, 0.0);
                endPoint = new Point(endX, base.ModifierSurface.ActualHeight);
            }
            else
            {
                startPoint = new Point(0.0, startX);
                endPoint = new Point(base.ModifierSurface.ActualWidth, endX);
            }
            endPoint = ClipToBounds(new Rect(0.0, 0.0, base.ModifierSurface.ActualWidth, base.ModifierSurface.ActualHeight), endPoint);
            // Rect built from two points orders its corners, so an end coordinate smaller than the
            // start (a reversed axis) still yields a positive width.
            Rect rect = new Rect(startPoint, endPoint);
            Canvas.SetLeft(rectangle, rect.X);
            Canvas.SetTop(rectangle, rect.Y);
            rectangle.Width = rect.Width;
            rectangle.Height = rect.Height;
        }

        /// <summary>
        /// Swaps the two ends so that Min is never above Max. For example, an area drag anchored at
        /// 40 with the pointer at 25 gives the range (25,40). A non-double pointer value sets
        /// ActiveRange to null, which removes the rectangle through the callback.
        /// </summary>
        private void UpdateActiveRange(double pixelEnd)
        {
            object dataValue = this.XAxis.GetDataValue(pixelEnd);
            if (dataValue is double)
            {
                double a = axisStartPoint;
                double b = (double) dataValue;
                if (a > b)
                {
                    double swap = a;
                    a = b;
                    b = swap;
                }
                this.ActiveRange = new DoubleRange(a, b);
            }
            else
            {
                this.ActiveRange = null;
            }
        }

        /// <summary>
        /// Creates the rectangle lazily, reading the selector brushes and dash array only at
        /// creation. Later changes to those properties do not reach an existing rectangle until it
        /// is recreated. A null range removes the rectangle.
        /// </summary>
        private void UpdateReticule(DoubleRange range)
        {
            if (base.ModifierSurface != null)
            {
                if (range != null)
                {
                    if ((this._rectangle == null) && (base.ModifierSurface != null))
                    {
                        this._rectangle = new Rectangle {
                            Fill = this.SelectorFill,
                            Stroke = this.SelectorStroke,
                            StrokeDashArray = this.SelectorStrokeDashArray
                        };
                        base.ModifierSurface.Children.Add(this._rectangle);
                    }
                    double startX = this.XAxis.GetCoordinate(range.Min);
                    double endX = this.XAxis.GetCoordinate(range.Max);
                    this.SetReticulePosition(this._rectangle, startX, endX);
                }
                else if (this._rectangle != null)
                {
                    if (base.ModifierSurface != null)
                    {
                        base.ModifierSurface.Children.Remove(this._rectangle);
                    }
                    this._rectangle = null;
                }
            }
        }

        /// <summary>
        /// The range currently drawn. It is rewritten on every drag move and on every non-dragging
        /// SelectedRange change.
        /// </summary>
        public SciChart.Data.Model.DoubleRange ActiveRange
        {
            get
            {
                return (DoubleRange) base.GetValue(ActiveRangeProperty);
            }
            set
            {
                base.SetValue(ActiveRangeProperty, value);
            }
        }

        public SciChart.Charting.ChartModifiers.ExecuteOn CancelOn
        {
            get
            {
                return (ExecuteOn) base.GetValue(CancelOnProperty);
            }
            set
            {
                base.SetValue(CancelOnProperty, value);
            }
        }

        /// <summary>
        /// Becomes true as soon as a press picks a drag, before the movement threshold is reached.
        /// </summary>
        public bool IsDragging
        {
            get
            {
                return ((this.dragType != DragType.None) || (this.pendingDragType != DragType.None));
            }
        }

        /// <summary>
        /// Measured in the units of the event's MousePoint.
        /// </summary>
        public double MinDragDistance
        {
            get
            {
                return (double) base.GetValue(MinDragDistanceProperty);
            }
            set
            {
                base.SetValue(MinDragDistanceProperty, value);
            }
        }

        public ICommand RangeSelectedCommand
        {
            get
            {
                return (ICommand) base.GetValue(RangeSelectedCommandProperty);
            }
            set
            {
                base.SetValue(RangeSelectedCommandProperty, value);
            }
        }

        public ICommand RangeUpdateCommand
        {
            get
            {
                return (ICommand) base.GetValue(RangeUpdateCommandProperty);
            }
            set
            {
                base.SetValue(RangeUpdateCommandProperty, value);
            }
        }

        /// <summary>
        /// The committed range. Outside changes flow into ActiveRange only when no drag is active
        /// or pending.
        /// </summary>
        public SciChart.Data.Model.DoubleRange SelectedRange
        {
            get
            {
                return (DoubleRange) base.GetValue(SelectedRangeProperty);
            }
            set
            {
                base.SetValue(SelectedRangeProperty, value);
            }
        }
        /// <summary>
        /// SelectorFill, SelectorStroke and SelectorStrokeDashArray are read only when the
        /// rectangle is created.
        /// </summary>
        public System.Windows.Media.Brush SelectorFill
        {
            get
            {
                return (System.Windows.Media.Brush) base.GetValue(SelectorFillProperty);
            }
            set
            {
                base.SetValue(SelectorFillProperty, value);
            }
        }

        public System.Windows.Media.Brush SelectorStroke
        {
            get
            {
                return (System.Windows.Media.Brush) base.GetValue(SelectorStrokeProperty);
            }
            set
            {
                base.SetValue(SelectorStrokeProperty, value);
            }
        }

        public System.Windows.Media.DoubleCollection SelectorStrokeDashArray
        {
            get
            {
                return (System.Windows.Media.DoubleCollection) base.GetValue(SelectorStrokeDashArrayProperty);
            }
            set
            {
                base.SetValue(SelectorStrokeDashArrayProperty, value);
            }
        }

        /// <summary>
        /// Area drags from the press point. Min and Max move that edge while the other edge stays
        /// fixed as the anchor.
        /// </summary>
        private enum DragType
        {
            None,
            Area,
            Min,
            Max
        }
    }
}
