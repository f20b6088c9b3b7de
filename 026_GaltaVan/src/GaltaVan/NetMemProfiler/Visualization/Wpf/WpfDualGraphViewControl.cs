/*
 * A WPF templated control that shows a main graph view and a smaller overview view of the same
 * content in one grid, with scroll bars, grid splitters and left and right layer navigation button
 * panels. Once the template is applied, both view controls ask this control for their container
 * bounds. Those bounds come from CalculateOverviewSize, which decides whether the content outgrows
 * the main canvas and how big the overview must be, and from CalculateGraphSize, which takes the
 * overview, splitters and button panels away from the grid. Changes to the main canvas's target
 * bounds, zoom or transform run through UpdateGraphsLayout, which refreshes the scroll bars,
 * pushes new container sizes and sets or animates OverviewSize. OverviewSize affects measure, so
 * MeasureOverride then rebuilds the grid rows and columns through UpdateOverview, while the flags
 * m_updatingBounds and m_updatingScrollBars stop the scroll bar and bounds updates from feeding
 * back into each other.
 */
#pragma warning disable IDE1006 // Naming Styles
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xaml;

using DevExpress.Mvvm;

using DW = System.Drawing;
using F = System.Windows.Forms;
using SW = System.Windows;

using GaltaVan;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    /// <summary>
    /// Implements IEffectiveBoundsProvider so that the two WpfGraphViewControl template parts get
    /// their effective container bounds from this control instead of from their own size.
    /// </summary>
    public class WpfDualGraphViewControl : Control, IEffectiveBoundsProvider
    {
        /// <summary>
        /// Registers the default style key so the template from generic.xaml is used, and adds this
        /// type as an owner of FontFamily and FontSize with change callbacks that reapply the
        /// canvas appearance.
        /// </summary>
        static WpfDualGraphViewControl()
        {

            // This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            // This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(WpfDualGraphViewControl),
                new FrameworkPropertyMetadata(typeof(WpfDualGraphViewControl)));

            // UpdateCanvasAppearance checks each view control for null, so this callback can run
            // before the template has been applied without failing.
            FontFamilyProperty.AddOwner(typeof(WpfDualGraphViewControl), new FrameworkPropertyMetadata(
                delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                    // Appearance should probably only be updated when the control is loaded.                    
                    var ctrl = (WpfDualGraphViewControl)d;
                    ctrl.UpdateCanvasAppearance();
                }));

            // Same handling as FontFamily: any font size change pushes the canvas appearance to
            // both canvases again.
            FontSizeProperty.AddOwner(typeof(WpfDualGraphViewControl), new FrameworkPropertyMetadata(
                delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                    // Appearance should probably only be updated when the control is loaded.
                    var ctrl = (WpfDualGraphViewControl)d;
                    ctrl.UpdateCanvasAppearance();
                }));
        }

        /// <summary>
        /// The graph provider and the animation controller are created here, before any template
        /// exists; OnApplyTemplate later gives this one controller to both canvases. m_canvas and
        /// m_overviewCanvas stay null until then.
        /// </summary>
        public WpfDualGraphViewControl()
        {
            this.m_graphProvider = new YFilesGraphProvider();
            this.m_animationController = new WpfAnimationController();
            this.DataContextChanged += WpfDualGraphViewControl2_DataContextChanged;
            this.Loaded += WpfDualGraphViewControl2_Loaded;
            this.Unloaded += WpfDualGraphViewControl2_Unloaded;
        }

        /// <summary>
        /// Null until OnApplyTemplate has run; the ZoomFactor callback and OnRenderSizeChanged
        /// check for that before using it.
        /// </summary>
        public AnimatedCanvas Canvas
        {
            get { return this.m_canvas; }
        }

        /// <summary>
        /// The value set here is frozen by the property callback, and the canvases receive the
        /// result of AsFrozen on it, or null when it is null.
        /// </summary>
        public CanvasDefaultAppearance CanvasAppearance
        {
            get { return (CanvasDefaultAppearance)this.GetValue(CanvasAppearanceProperty); }
            set { this.SetValue(CanvasAppearanceProperty, value); }
        }

        /// <summary>
        /// Default is 16,16,0,0. CalculateGraphSize uses the top and bottom values as they are, but
        /// for left and right it takes the larger of this margin and the button panel width.
        /// </summary>
        public Thickness CanvasMargin
        {
            get { return (Thickness)this.GetValue(CanvasMarginProperty); }
            set { this.SetValue(CanvasMarginProperty, value); }
        }

        /// <summary>
        /// Frozen when set and then copied into GraphAppearanceProvider.DefaultAppearance; when no
        /// provider is set, the value only stays here until one is set.
        /// </summary>
        public GraphPresenterAppearance GraphAppearance
        {
            get { return (GraphPresenterAppearance)this.GetValue(GraphAppearanceProperty); }
            set { this.SetValue(GraphAppearanceProperty, value); }
        }

        public IVisualGraphAppearanceProvider GraphAppearanceProvider
        {
            get
            {
                return (IVisualGraphAppearanceProvider)this.GetValue(GraphAppearanceProviderProperty);
            }
            set
            {
                this.SetValue(GraphAppearanceProviderProperty, value);
            }
        }

        /// <summary>
        /// Forwards to the main view control, so it can only be read after OnApplyTemplate has set
        /// graphViewControl.
        /// </summary>
        public IGraphElementPanelButtonView GraphElementPanelButtonView
        {
            get { return this.graphViewControl.GraphElementPanelButtonView; }
        }

        /// <summary>
        /// Returns the instance created in the constructor; nothing in this control replaces it.
        /// </summary>
        public IVisualGraphProvider GraphProvider
        {
            get { return this.m_graphProvider; }
        }

        /// <summary>
        /// OnLayerClick runs this command with the clicked button's LayerButtonArgs; while it is
        /// null, clicks on layer buttons do nothing.
        /// </summary>
        public DelegateCommand<LayerButtonArgs> LayerButtonClickCommand
        {
            get
            {
                return (DelegateCommand<LayerButtonArgs>)this.GetValue(LayerButtonClickCommandProperty);
            }
            set
            {
                this.SetValue(LayerButtonClickCommandProperty, value);
            }
        }

        /// <summary>
        /// Each change rebuilds or repositions the buttons in both panels through
        /// SetLayerButtonState; null is handled like an empty array, which removes the buttons and
        /// hides both panels.
        /// </summary>
        public NavigationButtonState[] LayerButtonState
        {
            get
            {
                return (NavigationButtonState[])this.GetValue(LayerButtonStateProperty);
            }
            set
            {
                this.SetValue(LayerButtonStateProperty, value);
            }
        }

        /// <summary>
        /// Upper limit, 0.3 by default, for the overview's share of the grid along its shorter
        /// side. Setting it recomputes OverviewSize right away from the target bounds and
        /// invalidates measure, so UpdateOverview reshapes the grid in the next measure pass.
        /// </summary>
        public double MaxOverviewFraction
        {
            get { return this.m_maxOverviewFraction; }
            set
            {
                // Comparing first avoids recomputing the size and doing a layout pass when the
                // same value is assigned again.
                if (this.m_maxOverviewFraction != value)
                {
                    this.m_maxOverviewFraction = value;
                    this.OverviewSize = this.CalculateOverviewSize(false);
                    this.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// The control's width minus the actual widths of both button panels, clamped at 0, with
        /// the full height; for example a width of 800 with two 24-wide panels gives 752.
        /// CalculateOverviewSize uses it to test whether the zoomed content still fits.
        /// </summary>
        private SW.Size MaxEffectiveArea
        {
            get
            {
                Thickness margin = this.CanvasMargin;
                return new Size(Math.Max(0, this.ActualWidth - this.leftButtonPanel.ActualWidth - this.rightButtonPanel.ActualWidth),
                    this.ActualHeight);
            }
        }

        public string NoSelectionMessage
        {
            get
            {
                return (string)this.GetValue(NoSelectionMessageProperty);
            }
            set
            {
                this.SetValue(NoSelectionMessageProperty, value);
            }
        }

        /// <summary>
        /// Null until OnApplyTemplate; it is the overview view's canvas, which is given to the view
        /// model together with Canvas.
        /// </summary>
        public AnimatedCanvas OverviewCanvas
        {
            get { return m_overviewCanvas; }
        }

        /// <summary>
        /// Picks the grid corner used for the overview, BottomRight by default. A change recomputes
        /// OverviewSize and invalidates measure; UpdateOverview throws for any value other than the
        /// four corners.
        /// </summary>
        public GraphOverviewPlacement OverviewPlacement
        {
            get { return this.m_overviewPlacement; }
            set
            {
                if (this.m_overviewPlacement != value)
                {
                    this.m_overviewPlacement = value;
                    this.OverviewSize = this.CalculateOverviewSize(false);
                    this.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Holds the overview size currently applied to the grid. UpdateGraphsLayout either sets it
        /// directly or animates it, and each change causes a measure pass, so MeasureOverride lays
        /// out the grid again. Size.Empty, zero or NaN means no overview.
        /// </summary>
        public SW.Size OverviewSize
        {
            get
            {
                return (SW.Size)this.GetValue(OverviewSizeProperty);
            }
            set
            {
                this.SetValue(OverviewSizeProperty, value);
            }
        }

        /// <summary>
        /// Kept in step with the canvas in both directions: canvas_TargetZoomFactorChanged copies
        /// the canvas's target zoom in here, and the property callback writes any new value to
        /// Canvas.ZoomFactor.
        /// </summary>
        public double ZoomFactor
        {
            get { return (double)this.GetValue(ZoomFactorProperty); }
            set { this.SetValue(ZoomFactorProperty, value); }
        }

        private void Appearance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateGraphAppearance();
        }

        /// <summary>
        /// Splits the grid between the main graph and the overview. graphSize is the size given to
        /// the main view control and effectiveArea is the part of it not covered by the button
        /// panels, margins, overview or splitters. The three cases follow the same tests as
        /// UpdateOverview: no overview, full-width overview stacked on the graph, full-height
        /// overview in a column beside it, or a corner overview drawn over the graph.
        /// </summary>
        private void CalculateGraphSize(SW.Size overviewSize, out SW.Size graphSize, out SW.Rect effectiveArea)
        {
            // grid is null until the template is applied; NaN marks that case, and the method then
            // returns Size.Empty and Rect.Empty.
            var actualWidth = this.grid?.ActualWidth ?? double.NaN;
            var actualHeight = this.grid?.ActualHeight ?? double.NaN;

            if ( double.IsNaN(actualWidth) || double.IsNaN(actualHeight))
            {
                graphSize = Size.Empty;
                effectiveArea = Rect.Empty;
                return;
            }

            var margin = this.overviewGraphViewControl.Margin;
            var controlMargin = this.CanvasMargin;

            // Left and right take the larger of the panel width and the margin, not their sum; a
            // 24-wide panel with a CanvasMargin.Left of 16 reserves 24.
            var graphMarginLeft = Math.Max(this.leftButtonPanel.ActualWidth, controlMargin.Left);
            var graphMarginTop = controlMargin.Top;
            var graphMarginRight = Math.Max(this.rightButtonPanel.ActualWidth, controlMargin.Right);
            var graphMarginBottom = controlMargin.Bottom;

            var marginArea = new SW.Size(actualWidth - graphMarginLeft - graphMarginRight,
                actualHeight - graphMarginTop - graphMarginBottom);

            // The splitter's thickness is added so the overview and its splitter are taken away
            // together in the branches below.
            double overviewWidth = overviewSize.Width + this.vertGridSplitter.ActualWidth;
            double overviewHeight = overviewSize.Height + this.horzGridSplitter.ActualHeight;

            if (marginArea.Width < 0 || marginArea.Height < 0)
            {
                // We don't support negative margins
                marginArea.Width = marginArea.Height = 0;
            }

            // With no overview the graph gets the whole grid, and the effective area is the grid
            // minus the margins.
            if ( overviewSize.IsEmpty || overviewSize.Width == 0 || overviewSize.Height == 0)
            {

                graphSize = new SW.Size(
                    actualWidth,
                    actualHeight);
                effectiveArea = new SW.Rect(graphMarginLeft, graphMarginTop, marginArea.Width, marginArea.Height);
            }
            else if (overviewSize.Width >= actualWidth)
            {
                // The overview is stacked on top of the graph.
                graphSize = new SW.Size(
                    actualWidth,
                    Math.Max(0, actualHeight - overviewHeight));
                // The overview spans the full width, so only the height is reduced, by the
                // overview height plus the horizontal splitter, and clamped at 0.
                effectiveArea = new SW.Rect(graphMarginLeft, graphMarginTop, marginArea.Width, Math.Max(0, marginArea.Height - overviewHeight));
            }
            else if (overviewSize.Height >= this.grid.ActualHeight)
            {
                // The overview is laid out in a column to the side of the the graph.
                graphSize = new SW.Size(
                    Math.Max(0, actualWidth - overviewSize.Width - this.vertGridSplitter.Width),
                    actualHeight);
                // The overview fills the full height in its own column, so only the width of the
                // effective area is reduced, by the overview width plus the vertical splitter.
                effectiveArea = new SW.Rect(graphMarginLeft, graphMarginTop, Math.Max(0, marginArea.Width - overviewWidth), marginArea.Height);
            }
            else
            {
                // Corner case: the graph keeps the whole grid because UpdateOverview spans it over
                // all nine cells and the overview is drawn over one corner. The effective area is
                // whichever free rectangle is larger. Example: margin area 700x500 and overview
                // 200x150 with 5-wide splitters give 205x155; stacked area 700*345 = 241500,
                // column area 495*500 = 247500, so the column rectangle 495x500 is used.
                graphSize = new SW.Size(
                    actualWidth,
                    actualHeight);

                // Try to calculate best effective area. Either the stacked effective area
                // or the column-based effective area. This will need to be improved, but we need a
                // solution that works for much more complex layouts.
                if (marginArea.Width * (marginArea.Height - overviewHeight) > (marginArea.Width - overviewWidth) * marginArea.Height)
                    effectiveArea = new SW.Rect(graphMarginLeft, graphMarginTop, marginArea.Width, Math.Max(0, marginArea.Height - overviewHeight));
                else
                    effectiveArea = new SW.Rect(graphMarginLeft, graphMarginTop, Math.Max(0, marginArea.Width - overviewWidth), marginArea.Height);
            }
        }

        /// <summary>
        /// Works out how big the overview should be. useCurrent picks the canvas's current,
        /// possibly animating, bounds and zoom instead of its target values. The result is 0x0 when
        /// there is no canvas, the grid has no size yet, or the content fits; otherwise the
        /// overview keeps the content's aspect ratio, is limited by m_maxOverviewFraction and is
        /// snapped to full height or width past m_maxCornerFraction. Example: grid 800x600 and
        /// content 1600x2400 give factors 2 and 4, frac 0.5, size 400x600, scaled by 0.6 to
        /// 240x360.
        /// </summary>
        private SW.Size CalculateOverviewSize(bool useCurrent)
        {
            if (m_canvas != null)
            {
                // grid is used without a null check because m_canvas is only non-null after
                // OnApplyTemplate, which also sets grid.
                double actualWidth = this.grid.ActualWidth;
                double actualHeight = this.grid.ActualHeight;

                // Before the first layout pass the grid has no size; returning here also avoids
                // dividing by zero below.
                if (actualWidth == 0 || actualHeight == 0)
                    return new Size(0, 0);

                var canvasBounds = WpfAnimatedCanvas.ToWpfRect(useCurrent ? m_canvas.Bounds : m_canvas.TargetBounds);
                var canvasMargins = m_canvas.Margins;
                // The canvas margins are added on both sides, the same way UpdateScrollBars widens
                // the bounds.
                double contentWidth = canvasBounds.Width + canvasMargins.Width * 2;
                double contentHeight = canvasBounds.Height + canvasMargins.Height * 2;

                var maxEffectiveArea = this.MaxEffectiveArea;

                var currentZoomFactor = useCurrent ? m_canvas.ZoomFactor : m_canvas.TargetZoomFactor;
                // First test: the content at the chosen zoom fits inside the area left between the
                // button panels, so no overview is needed.
                if (contentWidth * currentZoomFactor < maxEffectiveArea.Width
                    && contentHeight * currentZoomFactor < maxEffectiveArea.Height)
                    return new Size(0, 0);

                // The second test ignores zoom and compares the content with the whole grid; when
                // neither factor is above 1 there is no overview either.
                var horzFactor = (contentWidth / actualWidth);
                var vertFactor = (contentHeight / actualHeight);

                double frac = 0;

                if (horzFactor <= 1 && vertFactor <= 1)
                {
                    // No overview
                    return new Size(0, 0);
                }
                else if (horzFactor < vertFactor)
                {
                    // The content is taller in proportion, so the overview takes the full grid
                    // height and a width scaled by frac. Its width to height ratio then equals the
                    // content's: 800*0.5 / 600 = 1600 / 2400.
                    frac = horzFactor / vertFactor;

                    double height = actualHeight;
                    double width = actualWidth * frac;

                    // Scaling both sides by max/frac keeps the aspect ratio and brings the width
                    // down to m_maxOverviewFraction of the grid width; with frac 0.5 and max 0.3
                    // the factor is 0.6.
                    if (frac > m_maxOverviewFraction)
                    {
                        double corr = m_maxOverviewFraction / frac;
                        height *= corr;
                        width *= corr;
                    }

                    // When the height reaches 70% of the grid or more it is snapped to the full
                    // height, so the layout becomes a side column instead of a corner box; the
                    // width is left as it is.
                    if (height >= actualHeight * m_maxCornerFraction)
                        height = actualHeight;

                    return new Size(width, height);
                }
                else
                {
                    // Mirror of the branch above: the content is wider in proportion, so the
                    // overview starts as a full-width strip with a height scaled by frac.
                    frac = vertFactor / horzFactor;

                    double height = actualHeight * frac;
                    double width = actualWidth;

                    if (frac > m_maxOverviewFraction)
                    {
                        double corr = m_maxOverviewFraction / frac;
                        height *= corr;
                        width *= corr;
                    }

                    // Snapping the width to the full grid width makes the overview a full-width
                    // strip stacked above or below the graph.
                    if (width >= actualWidth * m_maxCornerFraction)
                        width = actualWidth;

                    return new Size(width, height);
                }
            }
            // Reached only before the template is applied, when there is no canvas.
            return new Size(0, 0);
        }

        /// <summary>
        /// Uses the duration of the canvas's pending update animation, so the overview size change
        /// runs in step with the canvas change; with no pending animation the layout changes at
        /// once.
        /// </summary>
        private void Canvas_TargetBoundsChanged(object sender, EventArgs e)
        {
            var duration = this.Canvas.PendingUpdateAnimationDuration ?? TimeSpan.Zero;
            this.UpdateGraphsLayout(duration);
        }

        /// <summary>
        /// A zoom change updates the layout without animation and then mirrors the new target zoom
        /// into ZoomFactor, whose callback writes the same value back to Canvas.ZoomFactor.
        /// </summary>
        private void canvas_TargetZoomFactorChanged(object sender, EventArgs e)
        {
            this.UpdateGraphsLayout(TimeSpan.Zero);
            this.ZoomFactor = this.Canvas.TargetZoomFactor;
        }

        /// <summary>
        /// Handles the canvas TransformChanged event. It is skipped while UpdateGraphsLayout runs,
        /// because that method updates the scroll bars itself first.
        /// </summary>
        private void canvas_VisibleBoundsChanged(object sender, EventArgs e)
        {
            if (this.m_updatingBounds)
                return;

            this.UpdateScrollBars();
        }

        private void CanvasAppearance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateCanvasAppearance();
        }

        private GraphPresenterAppearance CreateDefaultGraphAppearance(ResourceDictionary resourceDictionary)
        {
            return new GraphPresenterAppearance();
        }

        /// <summary>
        /// Bounds from the current state, used while things are moving: the main view gets the
        /// effective area computed from the canvas's current bounds and zoom, and the overview gets
        /// OverviewSize, which may be partway through an animation, or an empty rectangle while
        /// hidden. Any other control throws InvalidOperationException.
        /// </summary>
        RectangleD IEffectiveBoundsProvider.GetEffectivContainerBounds(WpfGraphViewControl control)
        {
            if (control == this.graphViewControl)
            {
                SW.Size overviewSize = this.CalculateOverviewSize(true);
                // Only the effective area is returned; the computed graph size is not used here.
                this.CalculateGraphSize(overviewSize, out Size graphSize, out SW.Rect effectiveArea);

                return WpfAnimatedCanvas.ToRectangleD(effectiveArea);
            }
            else if (control == this.overviewGraphViewControl)
            {
                if (this.overviewGraphViewControl.Visibility == Visibility.Visible)
                {
                    var actualSize = this.OverviewSize;
                    return new RectangleD(0, 0, actualSize.Width, actualSize.Height);
                }
                else
                {
                    return new RectangleD(0, 0, 0, 0);
                }
            }
            else
            {
                throw new InvalidOperationException("Unknown control");
            }
        }

        /// <summary>
        /// Bounds from the target state: the overview size is computed from target bounds and zoom,
        /// and the overview control reports the target container bounds that UpdateContainerSizes
        /// last gave it.
        /// </summary>
        RectangleD IEffectiveBoundsProvider.GetTargetEffectivContainerBounds(WpfGraphViewControl control)
        {
            if (control == this.graphViewControl)
            {
                SW.Size overviewSize = this.CalculateOverviewSize(false);
                this.CalculateGraphSize(overviewSize, out SW.Size graphSize, out SW.Rect effectiveArea);

                return WpfAnimatedCanvas.ToRectangleD(effectiveArea);
            }
            else if (control == this.overviewGraphViewControl)
            {
                return ((ICanvasContainer)this.overviewGraphViewControl).TargetContainerBounds;
            }
            else
            {
                throw new InvalidOperationException("Unknown control");
            }
        }

        /// <summary>
        /// Copies the command into a local before checking it for null and calling it.
        /// </summary>
        private void OnLayerClick(LayerButtonArgs e)
        {
            DelegateCommand<LayerButtonArgs> handler = this.LayerButtonClickCommand;
            handler?.Execute(e);
        }

        /// <summary>
        /// Looks up the named template parts, wires events, makes this control the bounds provider
        /// for both views and gives both canvases the shared animation controller, so canvas
        /// animations and the OverviewSize animation use one timeline. It ends by applying the
        /// canvas appearance and the current overview layout.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.graphViewControl = this.GetTemplateChild("graphViewControl") as WpfGraphViewControl;
            this.overviewGraphViewControl = this.GetTemplateChild("overviewGraphViewControl") as WpfGraphViewControl;

            this.horzScrollBar = this.GetTemplateChild("horzScrollBar") as SW.Controls.Primitives.ScrollBar;
            this.vertScrollBar = this.GetTemplateChild("vertScrollBar") as SW.Controls.Primitives.ScrollBar;

            this.horzGridSplitter = this.GetTemplateChild("horzGridSplitter") as SW.Controls.Control;
            this.vertGridSplitter = this.GetTemplateChild("vertGridSplitter") as SW.Controls.Control;

            this.grid = this.GetTemplateChild("grid") as SW.Controls.Grid;

            this.leftButtonPanel = this.GetTemplateChild("leftButtonPanel") as LayerNavigationPanel;
            this.rightButtonPanel = this.GetTemplateChild("rightButtonPanel") as LayerNavigationPanel;

            // All nine named parts must exist with the expected types; a part of the wrong type
            // turns into null through 'as' and leads to the same exception.
            if (this.graphViewControl == null
                || this.overviewGraphViewControl == null
                || this.horzScrollBar == null
                || this.vertScrollBar == null
                || this.horzGridSplitter == null
                || this.vertGridSplitter == null
                || this.grid == null
                || this.leftButtonPanel == null
                || this.rightButtonPanel == null
                )
            {
                throw new InvalidOperationException("Invalid control template for WpfDualGraphViewModel");
            }

            this.horzScrollBar.ValueChanged += this.scrollBar_ValueChanged;
            this.vertScrollBar.ValueChanged += this.scrollBar_ValueChanged;

            // From here on both view controls get their container bounds from
            // GetEffectivContainerBounds and GetTargetEffectivContainerBounds.
            this.graphViewControl.EffectiveBoundsProvider = this;
            this.overviewGraphViewControl.EffectiveBoundsProvider = this;

            this.m_canvas = this.graphViewControl.Canvas;
            this.m_overviewCanvas = this.overviewGraphViewControl.Canvas;

            this.m_canvas.AnimationController = this.m_animationController;
            this.m_overviewCanvas.AnimationController = this.m_animationController;

            // The main canvas cannot zoom out below 0.5; ZoomFactor then passes on any value set
            // before the template existed.
            this.m_canvas.MinZoomFactor = 0.5;
            this.m_canvas.ZoomFactor = this.ZoomFactor;

            // The overview canvas is not clipped to its visible area and keeps its content
            // centered in its cell.
            this.m_overviewCanvas.ClipVisible = false;
            this.m_overviewCanvas.VerticalAlignment = GaltaVan.UI.VerticalAlignment.Center;
            this.m_overviewCanvas.HorizontalAlignment = GaltaVan.UI.HorizontalAlignment.Center;

            // The handlers are attached after ZoomFactor has been set above, so that first
            // assignment cannot reach this control's zoom handler.
            this.m_canvas.TargetBoundsChanged += this.Canvas_TargetBoundsChanged;
            this.m_canvas.TransformChanged += this.canvas_VisibleBoundsChanged;
            this.m_canvas.TargetZoomFactorChanged += this.canvas_TargetZoomFactorChanged;

            this.UpdateCanvasAppearance();

            // Sets up the grid for the current OverviewSize; with the default Size.Empty this is a
            // single cell with the overview hidden.
            this.UpdateOverview();

        }

        protected override SW.Size ArrangeOverride(SW.Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// The grid is reshaped before the base measure, so the new row and column definitions are
        /// measured in the same pass; every OverviewSize change lands here because that property
        /// affects measure.
        /// </summary>
        protected override Size MeasureOverride(SW.Size constraint)
        {
            this.UpdateOverview();
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Size calculations here rely on actual sizes, so any running animation is stopped and the
        /// layout recomputed at once for the new size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (this.m_canvas != null)
            {
                this.m_canvas.AnimationController.StopAnimation();
                this.UpdateGraphsLayout(TimeSpan.Zero);
            }
        }

        private void PopupMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void PopupMenu_Opening(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Ignored before the template exists and while UpdateScrollBars is setting the bar values
        /// itself, which would otherwise feed those values back into the canvas.
        /// </summary>
        private void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.m_canvas == null)
                return;

            // Prevent interference from scroll bar update
            if (this.m_updatingScrollBars)
                return;

            this.UpdateVisibleBoundsFromScrollBars();
        }

        /// <summary>
        /// Keeps one button per layer state in the given panel. When the counts differ, every
        /// button is created again with its image, enabled state and a Tag of LayerButtonArgs; when
        /// they match, the existing buttons are updated in place by index. In both paths the
        /// layer's Y location in canvas coordinates is converted with ToContainer into the button's
        /// position in the panel.
        /// </summary>
        private void SetLayerButtonLocations(NavigationButtonState[] layerStates, System.Windows.Media.ImageSource buttonImage, LayerNavigationPanel buttonPanel, LayerButtonDirection direction)
        {
            if (layerStates.Length != buttonPanel.Children.Count)
            {
                buttonPanel.Children.Clear();
                for (int i = 0; i < layerStates.Length; i++)
                {
                    var state = layerStates[i];

                    double y = state.Location;
                    Button b = new Button();
                    Image image = new Image()
                    {
                        Stretch = Stretch.None,
                        Source = buttonImage
                    };

                    b.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    b.Content = image;

                    buttonPanel.Children.Add(b);

                    if (direction == LayerButtonDirection.Left)
                        b.IsEnabled = state.LeftEnabled;
                    else
                        b.IsEnabled = state.RightEnabled;

                    b.Tag = new LayerButtonArgs(state.LayerIndex, direction);

                    // The handler reads the arguments from the sender's Tag when clicked instead
                    // of capturing the loop state.
                    b.Click += (s,e) => OnLayerClick((LayerButtonArgs)((Button)s).Tag);

                    // Position changes are being animated by the control, so we shouldn't use animated form
                    // of ToContainer
                    var canvasLoc = this.m_canvas.ToContainer(new PointD(0, y));
                    LayerNavigationPanel.SetPosition(b, canvasLoc.Y);
                }
            }
            else
            {
                // Same count: Children[i] is taken to be the Button with Image content made by the
                // branch above for the state at the same index.
                for (int i = 0; i < layerStates.Length; i++)
                {
                    var state = layerStates[i];

                    double y = state.Location;
                    var canvasLoc = this.m_canvas.ToContainer(new PointD(0, y));
                    Button b = (Button)buttonPanel.Children[i];

                    if (direction == LayerButtonDirection.Left)
                    {
                        b.IsEnabled = state.LeftEnabled;
                        ((Image)b.Content).IsEnabled = state.LeftEnabled;
                    }
                    else
                    {
                        b.IsEnabled = state.RightEnabled;
                        ((Image)b.Content).IsEnabled = state.RightEnabled;
                    }
                    
                    LayerNavigationPanel.SetPosition(b, canvasLoc.Y);
                }

            }
        }

        /// <summary>
        /// Refreshes both panels from the same states, with a left arrow image for the left panel
        /// and a right arrow for the right one. Until the template is applied the panels are null
        /// and nothing happens, and OnApplyTemplate does not replay an earlier value.
        /// </summary>
        private void SetLayerButtonState(NavigationButtonState[] layerStates)
        {
            if (layerStates == null)
                layerStates = new NavigationButtonState[0];

            if (this.leftButtonPanel != null && this.rightButtonPanel != null)
            {
                this.SetLayerButtonLocations(layerStates, GaltaVan.NetMemProfiler.WpfResources.LeftArrow, this.leftButtonPanel, LayerButtonDirection.Left);
                this.SetLayerButtonLocations(layerStates, GaltaVan.NetMemProfiler.WpfResources.RightArrow, this.rightButtonPanel, LayerButtonDirection.Right);

                // The panels are Hidden, not Collapsed, when there are no layers, so they keep
                // their size in layout and their ActualWidth still counts in CalculateGraphSize
                // and MaxEffectiveArea.
                if (layerStates.Length > 0)
                {
                    this.leftButtonPanel.Visibility = Visibility.Visible;
                    this.rightButtonPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.leftButtonPanel.Visibility = Visibility.Hidden;
                    this.rightButtonPanel.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Both canvases get the same instance returned by AsFrozen, or null. Each view control is
        /// checked separately, so this can run before the template is applied.
        /// </summary>
        private void UpdateCanvasAppearance()
        {
            CanvasDefaultAppearance appearance = (CanvasDefaultAppearance)this.CanvasAppearance?.AsFrozen();
            if (this.graphViewControl != null)
                this.graphViewControl.Canvas.DefaultAppearance = appearance;
            if (this.overviewGraphViewControl != null)
                this.overviewGraphViewControl.Canvas.DefaultAppearance = appearance;
        }

        /// <summary>
        /// Computes the target overview size, derives the main graph size and effective area from
        /// it, and hands both to the view controls; the overview's effective area is its whole
        /// size. The overview size is returned so UpdateGraphsLayout can compare it with
        /// OverviewSize.
        /// </summary>
        private SW.Size UpdateContainerSizes()
        {
            var overviewSize = this.CalculateOverviewSize(false);

            this.CalculateGraphSize(overviewSize, out SW.Size graphSize, out SW.Rect effectiveArea);

            this.graphViewControl.SetTargetContainerSize(graphSize, effectiveArea);
            this.overviewGraphViewControl.SetTargetContainerSize(overviewSize, new SW.Rect(0, 0, overviewSize.Width, overviewSize.Height));
            return overviewSize;
        }

        /// <summary>
        /// Also runs when the provider itself changes, so a new provider receives the current
        /// GraphAppearance at once.
        /// </summary>
        private void UpdateGraphAppearance()
        {
            if (this.GraphAppearanceProvider != null)
            {
                this.GraphAppearanceProvider.DefaultAppearance = this.GraphAppearance;
            }
        }

        /// <summary>
        /// The order matters: the scroll bars are updated first, because showing or hiding them can
        /// change actual sizes, then the container sizes are computed and pushed, and only then is
        /// OverviewSize changed. The new size is animated only when the duration is positive and
        /// both the old and new widths are non-zero, so showing or hiding the overview happens at
        /// once.
        /// </summary>
        private void UpdateGraphsLayout(TimeSpan animationDuration)
        {
            // Guards against nested calls, for example from the layout pass started inside
            // UpdateScrollBars; canvas_VisibleBoundsChanged checks the same flag.
            if (this.m_updatingBounds)
                return;

            this.m_updatingBounds = true;

            try
            {

                this.UpdateScrollBars();
                var overviewSize = this.UpdateContainerSizes();

                if (overviewSize != this.OverviewSize)
                {
                    var canvasBounds = this.m_canvas.TargetBounds;

                    if (animationDuration > TimeSpan.Zero && this.OverviewSize.Width != 0 && overviewSize.Width != 0)
                    {
                        this.m_animationController.BeginAnimations();

                        // FillBehavior.Stop drops the animated value when the animation ends, so
                        // the callback passed to EndAnimations sets the final value as a local
                        // value.
                        this.m_animationController.CurrentTimeline.AddAnimation(this,
                            OverviewSizeProperty,
                            new SizeAnimation(this.OverviewSize, overviewSize, animationDuration, FillBehavior.Stop));

                        this.m_animationController.EndAnimations(delegate ()
                        {
                            this.OverviewSize = overviewSize;
                           
                        });
                    }
                    else
                    {
                        // Passing null removes any running OverviewSize animation, so the local
                        // value set next takes effect.
                        this.BeginAnimation(OverviewSizeProperty, null);
                        this.OverviewSize = overviewSize;
                    }
                }
            }
            finally
            {
                // Cleared in finally, so an exception during the update does not leave every later
                // layout call blocked.
                this.m_updatingBounds = false;
            }
        }

        /// <summary>
        /// Shapes the grid to match OverviewSize and OverviewPlacement. An empty, zero or NaN size
        /// gives one cell and hides the overview and both splitters. Otherwise there are three
        /// layouts that follow the tests in CalculateGraphSize: a full-width stack, a full-height
        /// column, or a 3x3 grid where the overview sits over one corner of the graph.
        /// </summary>
        private void UpdateOverview()
        {
            if (this.grid == null)
                return;

            var overviewSize = this.OverviewSize;
            bool isEmpty = overviewSize.IsEmpty || overviewSize.Width == 0 || overviewSize.Height == 0
                || double.IsNaN(overviewSize.Width) || double.IsNaN(overviewSize.Height);

            if (isEmpty)
            {
                this.grid.RowDefinitions.Clear();
                this.grid.ColumnDefinitions.Clear();

                this.grid.RowDefinitions.Add(new RowDefinition());
                this.grid.ColumnDefinitions.Add(new ColumnDefinition());

                this.overviewGraphViewControl.Visibility = Visibility.Collapsed;
                this.vertGridSplitter.Visibility = Visibility.Collapsed;
                this.horzGridSplitter.Visibility = Visibility.Collapsed;
                return;
            }
            
            int overviewRow;
            int graphRow;
            int overviewColumn;
            int graphColumn;

            // Rows and columns 0 and 2 hold the graph and the overview, and index 1 is kept for
            // the splitter track; for example BottomRight puts the overview in row 2 and column 2
            // and the graph in row 0 and column 0.
            switch (m_overviewPlacement)
            {
                case GraphOverviewPlacement.TopLeft:
                    overviewRow = 0;
                    overviewColumn = 0;
                    graphRow = 2;
                    graphColumn = 2;
                    break;
                case GraphOverviewPlacement.TopRight:
                    overviewRow = 0;
                    overviewColumn = 2;
                    graphRow = 2;
                    graphColumn = 0;
                    break;
                case GraphOverviewPlacement.BottomLeft:
                    overviewRow = 2;
                    overviewColumn = 0;
                    graphRow = 0;
                    graphColumn = 2;
                    break;
                case GraphOverviewPlacement.BottomRight:
                    overviewRow = 2;
                    overviewColumn = 2;
                    graphRow = 0;
                    graphColumn = 0;
                    break;
                default:
                    throw new InvalidOperationException("Invalid placement");
            }

            // Stacked layout with one column and three rows: the graph row takes the remaining
            // space, the splitter row sizes to its content, and the overview row is fixed at the
            // overview height.
            if (overviewSize.Width >= this.grid.ActualWidth)
            {
                // The definitions are only created again when the grid's shape is different;
                // otherwise the existing ones just get new sizes below.
                if (this.grid.ColumnDefinitions.Count != 1 || this.grid.RowDefinitions.Count != 3)
                {
                    this.grid.RowDefinitions.Clear();
                    this.grid.ColumnDefinitions.Clear();

                    this.grid.ColumnDefinitions.Add(new ColumnDefinition());
                    this.grid.RowDefinitions.Add(new RowDefinition());
                    this.grid.RowDefinitions.Add(new RowDefinition());
                    this.grid.RowDefinitions.Add(new RowDefinition());
                }

                this.grid.RowDefinitions[graphRow].Height = new SW.GridLength(1, GridUnitType.Star);
                this.grid.RowDefinitions[1].Height = new System.Windows.GridLength(0, GridUnitType.Auto);
                this.grid.RowDefinitions[overviewRow].Height = new SW.GridLength(overviewSize.Height);

                SW.Controls.Grid.SetColumn(this.graphViewControl, 0);
                SW.Controls.Grid.SetColumnSpan(this.graphViewControl, 1);
                SW.Controls.Grid.SetRow(this.graphViewControl, graphRow);
                SW.Controls.Grid.SetRowSpan(this.graphViewControl, 1);

                SW.Controls.Grid.SetColumn(this.overviewGraphViewControl, overviewColumn);
                SW.Controls.Grid.SetRow(this.overviewGraphViewControl, overviewRow);

                // In this layout both button panels sit only in the graph row, so they do not
                // reach into the overview.
                SW.Controls.Grid.SetRow(this.leftButtonPanel, graphRow);
                SW.Controls.Grid.SetRowSpan(this.leftButtonPanel, 1);
                SW.Controls.Grid.SetColumn(this.leftButtonPanel, 0);

                SW.Controls.Grid.SetRow(this.rightButtonPanel, graphRow);
                SW.Controls.Grid.SetRowSpan(this.rightButtonPanel, 1);
                SW.Controls.Grid.SetColumn(this.rightButtonPanel, 0);

                SW.Controls.Grid.SetRow(this.horzGridSplitter, 1);
                SW.Controls.Grid.SetColumn(this.horzGridSplitter, 0);
                SW.Controls.Grid.SetColumnSpan(this.horzGridSplitter, 1);

                this.vertGridSplitter.Visibility = Visibility.Hidden;
                this.horzGridSplitter.Visibility = Visibility.Visible;

            }
            else if (overviewSize.Height >= this.grid.ActualHeight)
            {
                // Side by side layout with one row and three columns, the same as the stacked case
                // with rows and columns swapped.
                if (this.grid.RowDefinitions.Count != 1 || this.grid.ColumnDefinitions.Count != 3)
                {
                    this.grid.RowDefinitions.Clear();
                    this.grid.ColumnDefinitions.Clear();

                    this.grid.RowDefinitions.Add(new RowDefinition());
                    this.grid.ColumnDefinitions.Add(new ColumnDefinition());
                    this.grid.ColumnDefinitions.Add(new ColumnDefinition());
                    this.grid.ColumnDefinitions.Add(new ColumnDefinition());
                }

                this.grid.ColumnDefinitions[graphColumn].Width = new SW.GridLength(1, GridUnitType.Star);
                this.grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0, GridUnitType.Auto);
                this.grid.ColumnDefinitions[overviewColumn].Width = new SW.GridLength(overviewSize.Width);

                SW.Controls.Grid.SetRow(this.graphViewControl, 0);
                SW.Controls.Grid.SetRowSpan(this.graphViewControl, 1);
                SW.Controls.Grid.SetColumn(this.graphViewControl, graphColumn);
                SW.Controls.Grid.SetColumnSpan(this.graphViewControl, 1);

                SW.Controls.Grid.SetRow(this.overviewGraphViewControl, overviewRow);
                SW.Controls.Grid.SetColumn(this.overviewGraphViewControl, overviewColumn);

                SW.Controls.Grid.SetRow(this.leftButtonPanel, 0);
                SW.Controls.Grid.SetRowSpan(this.leftButtonPanel, 1);
                SW.Controls.Grid.SetColumn(this.leftButtonPanel, graphColumn);

                SW.Controls.Grid.SetRow(this.rightButtonPanel, 0);
                SW.Controls.Grid.SetRowSpan(this.rightButtonPanel, 1);
                SW.Controls.Grid.SetColumn(this.rightButtonPanel, graphColumn);

                SW.Controls.Grid.SetColumn(this.vertGridSplitter, 1);

                this.vertGridSplitter.Visibility = Visibility.Visible;
                this.horzGridSplitter.Visibility = Visibility.Hidden;
            }
            else
            {
                // Corner layout with three rows and three columns. The graph spans all nine cells
                // so the overview is drawn over one corner, and the button panels span every row
                // in the outer columns, left in column 0 and right in column 2.
                if (this.grid.RowDefinitions.Count != 3 || this.grid.ColumnDefinitions.Count != 3)
                {
                    this.grid.RowDefinitions.Clear();
                    this.grid.ColumnDefinitions.Clear();

                    this.grid.RowDefinitions.Add(new RowDefinition());
                    this.grid.RowDefinitions.Add(new RowDefinition());
                    this.grid.RowDefinitions.Add(new RowDefinition());

                    this.grid.ColumnDefinitions.Add(new ColumnDefinition());
                    this.grid.ColumnDefinitions.Add(new ColumnDefinition());
                    this.grid.ColumnDefinitions.Add(new ColumnDefinition());
                }

                this.grid.ColumnDefinitions[graphColumn].Width = new SW.GridLength(1, GridUnitType.Star);
                this.grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0, GridUnitType.Auto);
                this.grid.ColumnDefinitions[overviewColumn].Width = new SW.GridLength(overviewSize.Width);

                this.grid.RowDefinitions[graphRow].Height = new SW.GridLength(1, GridUnitType.Star);
                this.grid.RowDefinitions[1].Height = new System.Windows.GridLength(0, GridUnitType.Auto);
                this.grid.RowDefinitions[overviewRow].Height = new SW.GridLength(overviewSize.Height);

                SW.Controls.Grid.SetRow(this.graphViewControl, 0);
                SW.Controls.Grid.SetColumn(this.graphViewControl, 0);
                SW.Controls.Grid.SetRowSpan(this.graphViewControl, 3);
                SW.Controls.Grid.SetColumnSpan(this.graphViewControl, 3);

                SW.Controls.Grid.SetRow(this.overviewGraphViewControl, overviewRow);
                SW.Controls.Grid.SetColumn(this.overviewGraphViewControl, overviewColumn);

                SW.Controls.Grid.SetRow(this.leftButtonPanel, 0);
                SW.Controls.Grid.SetRowSpan(this.leftButtonPanel, 3);
                SW.Controls.Grid.SetColumn(this.leftButtonPanel, 0);

                SW.Controls.Grid.SetRow(this.rightButtonPanel, 0);
                SW.Controls.Grid.SetRowSpan(this.rightButtonPanel, 3);
                SW.Controls.Grid.SetColumn(this.rightButtonPanel, 2);

                // The vertical splitter sits in the overview's row in the middle column.
                SW.Controls.Grid.SetRow(this.vertGridSplitter, overviewRow);
                SW.Controls.Grid.SetColumn(this.vertGridSplitter, 1);

                // The horizontal splitter spans two columns starting next to the overview side:
                // for overview column 2 it covers columns 1 and 2, and for column 0 it covers
                // columns 0 and 1.
                SW.Controls.Grid.SetColumn(this.horzGridSplitter, overviewColumn > 0 ? overviewColumn - 1 : 0);
                SW.Controls.Grid.SetRow(this.horzGridSplitter, 1);
                SW.Controls.Grid.SetColumnSpan(this.horzGridSplitter, 2);

                this.vertGridSplitter.Visibility = Visibility.Visible;
                this.horzGridSplitter.Visibility = Visibility.Visible;
            }

            // Reached in each of the three non-empty layouts.
            this.overviewGraphViewControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets both scroll bars from the canvas's target bounds and target visible bounds. It runs
        /// at most twice, because showing or hiding a bar changes the space left for the canvas, so
        /// after UpdateLayout the visible bounds may need another pass. m_updatingScrollBars makes
        /// scrollBar_ValueChanged ignore the Value changes made here. It uses m_canvas, so it must
        /// only run after the template is applied.
        /// </summary>
        private void UpdateScrollBars()
        {
            this.m_updatingScrollBars = true;

            for (int i = 0; i < 2; i++)
            {
                bool updateLayout = false;
                Visibility horzVisibility = Visibility.Collapsed, vertVisibility = Visibility.Collapsed;

                var bounds = this.m_canvas.TargetBounds;
                var visBounds = this.m_canvas.TargetVisibleBounds;
                // If either rectangle is empty, both bars end up collapsed.
                if (!bounds.IsEmpty && !visBounds.IsEmpty)
                {
                    var margins = this.m_canvas.Margins;
                    // The content bounds are widened by the canvas margins on each side; X 0 with
                    // width 1000 and a margin of 20 becomes X -20 with width 1040.
                    bounds.X -= margins.Width;
                    bounds.Width += margins.Width * 2;
                    bounds.Y -= margins.Height;
                    bounds.Height += margins.Height * 2;

                    // A bar is shown only when the visible part is smaller than the content. Value
                    // is the left edge of the view, and Maximum leaves room for one viewport: with
                    // a range of -20 to 1020 and a 400 wide view, Maximum is 620. LargeChange
                    // moves 90% of a page.
                    if (visBounds.Width < bounds.Width)
                    {
                        this.horzScrollBar.ViewportSize = visBounds.Width;
                        this.horzScrollBar.Minimum = bounds.X;
                        this.horzScrollBar.Maximum = bounds.Right - visBounds.Width;
                        this.horzScrollBar.LargeChange = visBounds.Width * 0.9;
                        this.horzScrollBar.Value = visBounds.X;
                        horzVisibility = Visibility.Visible;
                    }

                    if (visBounds.Height < bounds.Height)
                    {
                        this.vertScrollBar.ViewportSize = visBounds.Height;
                        this.vertScrollBar.Minimum = bounds.Y;
                        this.vertScrollBar.Maximum = bounds.Bottom - visBounds.Height;
                        this.vertScrollBar.LargeChange = visBounds.Height * 0.9;
                        this.vertScrollBar.Value = visBounds.Y;
                        vertVisibility = Visibility.Visible;
                    }
                }

                // A layout pass is only needed when a bar's visibility has actually changed; if
                // neither changed the loop stops.
                if (this.horzScrollBar.Visibility != horzVisibility)
                {
                    this.horzScrollBar.Visibility = horzVisibility;
                    updateLayout = true;
                }

                if (this.vertScrollBar.Visibility != vertVisibility)
                {
                    this.vertScrollBar.Visibility = vertVisibility;
                    updateLayout = true;
                }

                if (updateLayout)
                {
                    // Before the control is loaded no layout pass is forced; the second pass then
                    // finds the same visibilities and leaves the loop.
                    if (this.IsLoaded)
                        this.UpdateLayout();
                }
                else
                {
                    break;
                }
            }

            this.m_updatingScrollBars = false;
        }

        /// <summary>
        /// The reverse of UpdateScrollBars: each visible bar sets its axis of the visible bounds
        /// from Value and ViewportSize, and an axis whose bar is hidden keeps the canvas's target
        /// visible bounds.
        /// </summary>
        private void UpdateVisibleBoundsFromScrollBars()
        {
            var bounds = this.m_canvas.TargetVisibleBounds;

            if (this.horzScrollBar.Visibility == Visibility.Visible)
            {
                bounds.X = this.horzScrollBar.Value;
                bounds.Width = this.horzScrollBar.ViewportSize;
            }

            if (this.vertScrollBar.Visibility == Visibility.Visible)
            {
                bounds.Y = this.vertScrollBar.Value;
                bounds.Height = this.vertScrollBar.ViewportSize;
            }

            this.m_canvas.VisibleBounds = bounds;
        }

        /// <summary>
        /// Moves the two canvases from the old view model to the new one. The old model gets both
        /// set to null; the new one gets null first and then the overview canvas before the main
        /// canvas, so every assignment is a change from null. Before the template is applied both
        /// canvases are still null here, and the Loaded handler fills them in later.
        /// </summary>
        private void WpfDualGraphViewControl2_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not an IDualCanvasModel is treated as null, which only
            // detaches the previous model.
            var newModel = this.DataContext as IDualCanvasModel;
            if (newModel != this.viewModel)
            {
                if (viewModel != null)
                {
                    viewModel.Canvas = null;
                    viewModel.OverviewCanvas = null;
                }

                viewModel = newModel;

                if (viewModel != null)
                {
                    viewModel.OverviewCanvas = null;
                    viewModel.Canvas = null;
                    viewModel.OverviewCanvas = this.m_overviewCanvas;
                    viewModel.Canvas = this.m_canvas;
                }
            }
        }

        /// <summary>
        /// Hands the canvases to the model again if it holds others, for example when the data
        /// context was set before the template existed; the same null-then-set order is used.
        /// </summary>
        private void WpfDualGraphViewControl2_Loaded(object sender, RoutedEventArgs e)
        {
            if (viewModel != null)
            {
                if (viewModel.OverviewCanvas != this.m_overviewCanvas || viewModel.Canvas != this.m_canvas)
                {
                    viewModel.OverviewCanvas = null;
                    viewModel.Canvas = null;
                    viewModel.OverviewCanvas = this.m_overviewCanvas;
                    viewModel.Canvas = this.m_canvas;
                }
            }
        }

        private void WpfDualGraphViewControl2_Unloaded(object sender, RoutedEventArgs e)
        {
        }

/// <summary>
/// The callback freezes the new value itself, so the object passed in becomes frozen, and then
/// pushes it to both canvases.
/// </summary>
public static readonly DependencyProperty CanvasAppearanceProperty = DependencyProperty.Register("CanvasAppearance",
            typeof(CanvasDefaultAppearance), typeof(WpfDualGraphViewControl),
            new PropertyMetadata((object)null,
                delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                    // Appearance should probably only be updated when the control is loaded.                    
                    var ctrl = (WpfDualGraphViewControl)d;

                    CanvasDefaultAppearance appearance = (CanvasDefaultAppearance)e.NewValue;
                    appearance?.Freeze();
                    ctrl.UpdateCanvasAppearance();
                }));

        /// <summary>
        /// Affects measure, so a change leads to MeasureOverride and UpdateOverview.
        /// </summary>
        public static readonly DependencyProperty CanvasMarginProperty =
            DependencyProperty.Register("CanvasMargin", typeof(Thickness),
            typeof(WpfDualGraphViewControl), new FrameworkPropertyMetadata(new Thickness(16, 16, 0, 0),
                FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Freezes the new appearance before passing it to the appearance provider.
        /// </summary>
        public static readonly DependencyProperty GraphAppearanceProperty = DependencyProperty.Register("GraphAppearance",
            typeof(GraphPresenterAppearance), typeof(WpfDualGraphViewControl),
            new PropertyMetadata((object)null,
                delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                    WpfDualGraphViewControl ctrl = (WpfDualGraphViewControl)d;

                    GraphPresenterAppearance appearance = (GraphPresenterAppearance)e.NewValue;
                    appearance?.Freeze();
                    ctrl.UpdateGraphAppearance();
                }));

        /// <summary>
        /// A new provider receives the current GraphAppearance; the old provider keeps whatever it
        /// last received.
        /// </summary>
        public static readonly DependencyProperty GraphAppearanceProviderProperty =
            DependencyProperty.Register("GraphAppearanceProvider", typeof(IVisualGraphAppearanceProvider),
            typeof(WpfDualGraphViewControl), new PropertyMetadata(null,
            delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                WpfDualGraphViewControl ctrl = (WpfDualGraphViewControl)d;
                ctrl.UpdateGraphAppearance();
            }));

        public static readonly DependencyProperty LayerButtonClickCommandProperty =
            DependencyProperty.Register("LayerButtonClickCommand", typeof(DelegateCommand<LayerButtonArgs>),
            typeof(WpfDualGraphViewControl), new PropertyMetadata(null));

        /// <summary>
        /// Every new value, null included, goes straight to SetLayerButtonState.
        /// </summary>
        public static readonly DependencyProperty LayerButtonStateProperty = DependencyProperty.Register("LayerButtonState",
            typeof(NavigationButtonState[]), typeof(WpfDualGraphViewControl),
            new PropertyMetadata(null,
                delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
                {
                    ((WpfDualGraphViewControl)s).SetLayerButtonState((NavigationButtonState[])e.NewValue);
                }));

        public static readonly DependencyProperty NoSelectionMessageProperty =
            DependencyProperty.Register("NoSelectionMessage", typeof(string),
            typeof(WpfDualGraphViewControl), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to Size.Empty, which means no overview; because it affects measure, every
        /// change, animation frames included, triggers MeasureOverride and UpdateOverview.
        /// </summary>
        public static readonly DependencyProperty OverviewSizeProperty =
            DependencyProperty.Register("OverviewSize", typeof(Size),
            typeof(WpfDualGraphViewControl), new FrameworkPropertyMetadata(Size.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure));
        
        /// <summary>
        /// This callback writes directly to the canvas. The canvas exists only after
        /// OnApplyTemplate, so a ZoomFactor set before the template is applied is passed to the
        /// canvas there.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor",
                    typeof(double), typeof(WpfDualGraphViewControl), new PropertyMetadata((object)1.0,
                        delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
                        {
                            var zoomFactor = (double)e.NewValue;
                            var ctrl = (WpfDualGraphViewControl)s;
                            if (ctrl.Canvas != null)
                                ctrl.Canvas.ZoomFactor = zoomFactor;
                        }));
        private WpfGraphViewControl graphViewControl;
        private SW.Controls.Grid grid;
        private SW.Controls.Control horzGridSplitter;
        private SW.Controls.Primitives.ScrollBar horzScrollBar;
        private LayerNavigationPanel leftButtonPanel;
        /// <summary>
        /// Share of the grid height or width at which CalculateOverviewSize snaps the overview to
        /// the full height or width.
        /// </summary>
        private double m_maxCornerFraction = 0.7;
        /// <summary>
        /// Upper limit for the overview's share of the grid along its shorter side; see
        /// MaxOverviewFraction.
        /// </summary>
        private double m_maxOverviewFraction = 0.3;
        /// <summary>
        /// Shared by both canvases and by the OverviewSize animation.
        /// </summary>
        private WpfAnimationController m_animationController;
        private WpfAnimatedCanvas m_canvas;
        private YFilesGraphProvider m_graphProvider;
        private WpfAnimatedCanvas m_overviewCanvas;
        private GraphOverviewPlacement m_overviewPlacement = GraphOverviewPlacement.BottomRight;
        /// <summary>
        /// True while UpdateGraphsLayout runs; it blocks nested layout updates and transform-driven
        /// scroll bar refreshes.
        /// </summary>
        private bool m_updatingBounds;
        /// <summary>
        /// True while UpdateScrollBars sets the bar values, so scrollBar_ValueChanged does not
        /// write them back to the canvas.
        /// </summary>
        private bool m_updatingScrollBars;
        private WpfGraphViewControl overviewGraphViewControl;
        private LayerNavigationPanel rightButtonPanel;
        private SW.Controls.Control vertGridSplitter;
        private SW.Controls.Primitives.ScrollBar vertScrollBar;
        /// <summary>
        /// The model that currently holds this control's canvases, kept so they can be removed from
        /// it when the data context changes.
        /// </summary>
        private IDualCanvasModel viewModel;
    }
}
