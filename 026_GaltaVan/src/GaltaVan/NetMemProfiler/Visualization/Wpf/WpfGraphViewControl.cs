/*
 * Hosts the WPF graph canvas: a Canvas panel that wraps a WpfAnimatedCanvas, draws its layers
 * through an inner WpfCanvasElement, and serves it as container, layer provider, panel-button view
 * and magnifier view. Mouse input reaches the control, which forwards it to the animated canvas;
 * the canvas draws back through the layer methods into separate background, contents and overlay
 * visuals. Container bounds come from the actual size unless SetTargetContainerSize has set a
 * target size, and size changes raise ContainerBoundsChanged. A hover button floats over graph
 * elements, and a DevExpress context menu combines the canvas's commands at the mouse position
 * with Copy and Copy all.
 */
using DevExpress.Xpf.Bars;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using GaltaVan.Mvvm;
using System.Windows.Threading;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{

    /// <summary>
    /// Container for the WPF graph visualization.
    /// </summary>
    class WpfGraphViewControl : System.Windows.Controls.Canvas, IWpfCanvasContainer, ICanvasContainer, ICanvasLayerProvider, IGraphElementPanelButtonView, IWpfMagnifierView
    {
        /// <summary>
        /// The animated canvas holds the graph state and input logic; the inner element and the
        /// magnifier methods read it through the owner.
        /// </summary>
        private WpfAnimatedCanvas m_canvas;
        /// <summary>
        /// When set, supplies both effective container bounds; when null, those bounds fall back to
        /// TargetContainerBounds.
        /// </summary>
        private IEffectiveBoundsProvider m_effectiveBoundsProvider;
        /// <summary>
        /// Child element that holds the drawing visuals; mouse capture and render invalidation are
        /// sent to it, not to this panel.
        /// </summary>
        private WpfCanvasElement m_canvasControl;
        internal System.Windows.Controls.Button m_panelButton;
        /// <summary>
        /// Raises PanelButtonHover once the mouse has stayed over the panel button for one full
        /// interval.
        /// </summary>
        private DispatcherTimer m_panelButtonTimer;
        private PopupMenuHelper popupMenu;
      
        public WpfGraphViewControl()
        {
            Focusable = true;
            ClipToBounds = true;

            // The canvas must exist before WpfCanvasElement is built, because that constructor
            // reads m_canvas through its owner.
            m_canvas = new WpfAnimatedCanvas(this, new GraphWpfImageResolver());
            m_canvasControl = new WpfCanvasElement(this);
            if (m_transform != null)
            {
                m_canvasControl.CanvasTransform = m_transform;
            }

            m_panelButtonTimer = new DispatcherTimer();
            // Twice the canvas hover time; for example, a 400 ms hover time gives 800 ms before
            // PanelButtonHover fires.
            m_panelButtonTimer.Interval = TimeSpan.FromTicks(m_canvas.HoverTime.Ticks * 2);
            
            m_panelButtonTimer.Tick += new EventHandler(panelButtonTimer_Tick);

            m_panelButton = new Button();
            m_panelButton.Padding = new Thickness(2);
            // Hidden, not Collapsed, keeps the button in layout, so ShowPanelButton can read its
            // ActualWidth and ActualHeight before showing it.
            m_panelButton.Visibility = Visibility.Hidden;
            m_panelButton.MouseEnter += panelButton_MouseEnter;
            m_panelButton.MouseLeave += panelButton_MouseLeave;
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = GaltaVan.NetMemProfiler.WpfResources.OpenGraphElementPopup.Clone();
            image.Stretch = Stretch.None;
            m_panelButton.Content = image;
            m_panelButton.Cursor = Cursors.Arrow;

            popupMenu = new PopupMenuHelper(null);
            // The command list is rebuilt on each opening, so the items always match the current
            // mouse position.
            popupMenu.Opening += popupMenu_Opening;
            popupMenu.Menu.ItemTemplateSelector = new BarItemTemplateSelector(this);
            // Attaches the menu as this control's DevExpress right-click menu.
            BarManager.SetDXContextMenu(this, popupMenu.Menu);
            
            // Order sets z-order: the canvas element is drawn first and the panel button on top;
            // magnifier visuals are later inserted between them.
            Children.Add(m_canvasControl);
            Children.Add(m_panelButton);

            SetLeft(m_canvasControl, 0);
            SetTop(m_canvasControl, 0);

            m_panelButton.Click += new RoutedEventHandler(panelButton_Click);
            
            IsVisibleChanged += WpfGraphViewControl_IsVisibleChanged;
            DataContextChanged += WpfGraphViewControl_DataContextChanged;
            Loaded += WpfGraphViewControl_Loaded;
        }

        /// <summary>
        /// The menu opens in a popup, so the parent's font style, size and family are copied onto
        /// it explicitly. Nothing is copied when the control has no parent.
        /// </summary>
        private void WpfGraphViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Parent != null)
            {
                TextBlock.SetFontStyle(popupMenu.Menu, TextBlock.GetFontStyle(Parent));
                TextBlock.SetFontSize(popupMenu.Menu, TextBlock.GetFontSize(Parent));
                TextBlock.SetFontFamily(popupMenu.Menu, TextBlock.GetFontFamily(Parent));
            }
        }

        private void popupMenu_Opening(object sender, CancelEventArgs e)
        {
            // Asks the canvas for commands at the last canvas mouse position; a null or empty
            // result leaves only the two copy commands.
            var cmdItems = m_canvas.GetContextMenuCommands(m_canvas.CanvasMousePosition);
            List<NewCommandData> commands = new List<NewCommandData>();
            if (cmdItems != null && cmdItems.Count > 0)
            {
                commands.AddRange(cmdItems);                
            }

            commands.Add(new NewCommandData(ApplicationCommands.Copy) { Text = "Copy" });
            commands.Add(new NewCommandData(ProfilerCommands.CopyAll) { Text = "Copy all" });
            popupMenu.ActiveCommands = commands;
            // Passes false for the keyboard flag, so the menu here is always placed at the mouse
            // point.
            PrepareContextMenu(this, popupMenu.Menu, false);
        }

        private void WpfGraphViewControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void WpfGraphViewControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// A control that is not Visible asks for zero size, so it takes no room in its parent's
        /// layout.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if(Visibility == Visibility.Visible)
                return base.MeasureOverride(constraint);
            else
                return new Size(0, 0);
        }

        /// <summary>
        /// Sizes the inner element to the arranged size and raises ContainerBoundsChanged when that
        /// size changes. The event is raised here only while no target size is set; once
        /// SetTargetContainerSize has set one, that method raises the event instead.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            bool newSizeAssigned = false;
            // Zero when the control is not Visible, so a hidden control is compared against an
            // empty size.
            Size arrangeSize = Visibility == Visibility.Visible ? finalSize : new Size(0, 0);
            if (m_canvasControl.Width != arrangeSize.Width || m_canvasControl.Height != arrangeSize.Height)
            {
                m_canvasControl.Width = finalSize.Width;
                m_canvasControl.Height = finalSize.Height;
                newSizeAssigned = m_targetContainerSize.IsEmpty;               
            }
            m_canvasControl.Arrange(new Rect(0,0,finalSize.Width, finalSize.Height));
            if (newSizeAssigned && ContainerBoundsChanged != null)
                ContainerBoundsChanged(this, EventArgs.Empty);
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// The container interface sees the same canvas as the public Canvas property, typed as its
        /// AnimatedCanvas base.
        /// </summary>
        AnimatedCanvas ICanvasContainer.Canvas
        {
            get { return m_canvas; }
        }

        public WpfAnimatedCanvas Canvas
        {
            get { return m_canvas; }
        }

        public IGraphElementPanelButtonView GraphElementPanelButtonView
        {
            get { return this; }
        }

        internal IEffectiveBoundsProvider EffectiveBoundsProvider
        {
            get { return m_effectiveBoundsProvider; }
            set { m_effectiveBoundsProvider = value; }
        }

        /// <summary>
        /// Occurs when the canvas has been rendered.
        /// </summary>
        public event EventHandler Render;

        #region ICanvasContainer Members
        private Transform m_transform;

        /// <summary>
        /// The getter reads from the inner element, while the setter also keeps a copy in
        /// m_transform and pushes it only when it differs.
        /// </summary>
        Transform IWpfCanvasContainer.Transform
        {
            get { return m_canvasControl.CanvasTransform; }
            set {
                if (m_transform != value)
                {
                    m_transform = value;
                    if(m_canvasControl != null)
                        m_canvasControl.CanvasTransform = value;
                }
            }
        }

        System.Windows.IInputElement IWpfCanvasContainer.InputElement => this;

        System.Windows.Input.Cursor IWpfCanvasContainer.Cursor
        {
            get { return Cursor; }
            set { Cursor = value; }
        }

        /// <summary>
        /// Captures the inner element, so mouse events keep going to it while a drag leaves the
        /// control.
        /// </summary>
        void ICanvasContainer.CaptureMouse()
        {
            Mouse.Capture(m_canvasControl);
        }

        void ICanvasContainer.ReleaseCapture()
        {
            Mouse.Capture(null);
        }

        void ICanvasContainer.InvalidateRender()
        {
            m_canvasControl.InvalidateVisual();
        }

        IWpfMagnifierView IWpfCanvasContainer.MagnifierView => this;

        void ICanvasContainer.ShowContextMenu(PointD position, IList<NewCommandData> commands)
        {
        }

        /// <summary>
        /// Places the menu below the element only when it is opened from the keyboard and the
        /// element's DevExpress placement is Bottom; otherwise it opens at the mouse point. Popup
        /// animation is turned off.
        /// </summary>
        private static void PrepareContextMenu(UIElement contextElement, BarPopupBase contextMenu, bool openingFromKeyboard)
        {
            System.Windows.Controls.Primitives.Popup popup = contextMenu;
            if (openingFromKeyboard && BarManager.GetDXContextMenuPlacement(contextElement) == System.Windows.Controls.Primitives.PlacementMode.Bottom)
                popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            else
                popup.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            popup.PlacementTarget = contextElement;
            popup.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.None;
        }

        #endregion

        #region ICanvasContainer Members

        public event EventHandler ContainerBoundsChanged;

        /// <summary>
        /// Returns the target size set by SetTargetContainerSize when there is one, otherwise the
        /// current actual size, always with its origin at (0,0).
        /// </summary>
        RectangleD ICanvasContainer.TargetContainerBounds
        {
            get
            {
                if (!m_targetContainerSize.IsEmpty)
                    return new RectangleD(0, 0, m_targetContainerSize.Width, m_targetContainerSize.Height);
                return new RectangleD(0, 0, ActualWidth, ActualHeight);
            }
        }

        /// <summary>
        /// Empty while the control is not Visible, so callers can tell that nothing is on screen.
        /// </summary>
        RectangleD ICanvasContainer.ContainerBounds
        {
            get
            {
                if(Visibility != Visibility.Visible)
                    return RectangleD.Empty;
                return new RectangleD(0, 0, ActualWidth, ActualHeight);
            }
        }

        RectangleD ICanvasContainer.TargetEffectiveContainerBounds
        {
            get
            {
                if (this.m_effectiveBoundsProvider != null)
                    return this.m_effectiveBoundsProvider.GetTargetEffectivContainerBounds(this);

                return ((ICanvasContainer)this).TargetContainerBounds;
            }
        }

        /// <summary>
        /// Without a provider, this falls back to TargetContainerBounds, not ContainerBounds, so it
        /// is not empty while the control is hidden.
        /// </summary>
        RectangleD ICanvasContainer.EffectiveContainerBounds
        {
            get
            {
                if (this.m_effectiveBoundsProvider != null)
                    return this.m_effectiveBoundsProvider.GetEffectivContainerBounds(this);

                return ((ICanvasContainer)this).TargetContainerBounds;
            }
        }

        /// <summary>
        /// Size.Empty means no target size is set; ArrangeOverride and TargetContainerBounds both
        /// test for this.
        /// </summary>
        private Size m_targetContainerSize = Size.Empty;
        private Rect m_targetEffectiveArea = Rect.Empty;
        /// <summary>
        /// Stores a target container size and effective area and, only if either differs from the
        /// stored values, tells the canvas before raising ContainerBoundsChanged. Passing the same
        /// values again does nothing.
        /// </summary>
        internal void SetTargetContainerSize(Size size, Rect effectiveArea)
        {
            if (m_targetContainerSize != size || m_targetEffectiveArea != effectiveArea)
            {
                m_targetContainerSize = size;
                m_targetEffectiveArea = effectiveArea;
                m_canvas.NotifyContainerSizeChanged();
                if (ContainerBoundsChanged != null)
                    ContainerBoundsChanged(this, EventArgs.Empty);
            }
        }

        System.Drawing.Point ICanvasContainer.ToScreen(PointD containerPoint)
        {
            Point p = PointToScreen(new Point(containerPoint.X, containerPoint.Y));
            // Rounds each coordinate to the nearest integer pixel; for example, 10.6 becomes 11.
            // Math.Round rounds halves to even, so 2.5 becomes 2.
            return new System.Drawing.Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        }


        /// <summary>
        /// Converts a screen point to control coordinates. PointFromScreen throws
        /// InvalidOperationException when the control is not connected to a presentation source;
        /// that case returns (double.MinValue, double.MinValue) instead.
        /// </summary>
        PointD ICanvasContainer.ScreenToContainer(System.Drawing.Point screenPoint)
        {
            try
            {
                Point p = PointFromScreen(new Point(screenPoint.X, screenPoint.Y));
                return new PointD(p.X, p.Y);
            }catch(InvalidOperationException)
            { }

            return new PointD(double.MinValue, double.MinValue);
        }

        
        #endregion

        #region ICanvasLayerProvider Members
        /// <summary>
        /// Returns a WPF DrawingContext as object; the caller must pass that same object to
        /// EndLayerDrawing, which casts it back.
        /// </summary>
        object ICanvasLayerProvider.BeginLayerDrawing(CanvasLayer layer, CanvasRenderContents contents, bool allowAnimation)
        {
            return m_canvasControl.BeginLayerDrawing(layer, contents, allowAnimation);
        }

        void ICanvasLayerProvider.EndLayerDrawing(CanvasLayer layer, object drawingContext)
        {
            m_canvasControl.EndLayerDrawing(layer, (DrawingContext) drawingContext);
        }

        #endregion

        #region Mouse Events

        /// <summary>
        /// Each mouse override calls the base first, then forwards the event to the canvas, whose
        /// return value decides Handled. Exceptions are reported to ExceptionManager and not
        /// allowed out of the input handler.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            try
            {
                e.Handled = m_canvas.NotifyMouseMove(e);
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            try
            {
                e.Handled = m_canvas.NotifyMouseEnter(e);
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            try
            {
                e.Handled = m_canvas.NotifyMouseLeave(e);
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {

            base.OnMouseDown(e);

            // Focus when clicked, because focus is needed for documented commands such as Alt-left and Alt-Right
            Focus();

            try
            {
                e.Handled = m_canvas.NotifyMouseDown(e);
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            try
            {
                e.Handled = m_canvas.NotifyMouseUp(e);
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            try
            {
                e.Handled = m_canvas.NotifyMouseWheel(e);
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }
        #endregion

        #region IGraphElementPanelButtonView Members

        /// <summary>
        /// Places the panel button and returns its bounds. With element bounds, the button's right
        /// edge lines up with the element's right edge at the element's top: an element at X=100
        /// with width 200 and a 20-wide button gives left 280. Without them, the button sits 10
        /// units to the right of the given point, centered on it vertically.
        /// </summary>
        RectangleD IGraphElementPanelButtonView.ShowPanelButton(RectangleD elementContainerBounds, PointD screenContainerLocation)
        {
            double left, top;
            double width = m_panelButton.ActualWidth;
            double height = m_panelButton.ActualHeight;

            if (!elementContainerBounds.IsEmpty)
            {                
                left = elementContainerBounds.Right - width;
                top = elementContainerBounds.Y;
            }
            else
            {
                left = screenContainerLocation.X + 10;
                top = screenContainerLocation.Y - height / 2;
            }

            SetLeft(m_panelButton, left);
            SetTop(m_panelButton, top);
            m_panelButton.Visibility = Visibility.Visible;
            return new RectangleD(left, top, width, height);
        }

        /// <summary>
        /// Also stops the hover timer, so a hidden button cannot raise PanelButtonHover.
        /// </summary>
        void IGraphElementPanelButtonView.HidePanelButton()
        {
            m_panelButton.Visibility = Visibility.Hidden;
            m_panelButtonTimer.Stop();
        }

        bool IGraphElementPanelButtonView.IsMouseOverPanelButton
        {
            get { return m_panelButton.IsMouseOver; }
        }

        public event EventHandler PanelButtonClick;

        public event EventHandler PanelButtonHover;

        /// <summary>
        /// Stops the timer first, so the hover event fires once per entry and not on every
        /// interval.
        /// </summary>
        private void panelButtonTimer_Tick(object sender, EventArgs e)
        {
            m_panelButtonTimer.Stop();
            if (PanelButtonHover != null)
                PanelButtonHover(this, EventArgs.Empty);
        }

        private void panelButton_MouseLeave(object sender, MouseEventArgs e)
        {
            m_panelButtonTimer.Stop();
        }

        private void panelButton_MouseEnter(object sender, MouseEventArgs e)
        {
            m_panelButtonTimer.Start();
        }

        private void panelButton_Click(object sender, RoutedEventArgs e)
        {
            if (PanelButtonClick != null)
                PanelButtonClick(this, EventArgs.Empty);
        }
        #endregion



        #region Helper classes
        /// <summary>
        /// Selects which canvas value a TransformAnimation reports.
        /// </summary>
        enum TransformProperty
        {
            OriginX,
            OriginY,
            Scale
        }

        /// <summary>
        /// A one-second timeline that repeats forever and, whatever the clock time, returns the
        /// current canvas value for its property.
        /// </summary>
        class TransformAnimation : AnimationTimeline
        {
            WpfGraphViewControl m_owner;
            TransformProperty m_transformProperty;
            internal TransformAnimation(WpfGraphViewControl owner, TransformProperty property)
            {
                m_owner = owner;
                m_transformProperty = property;
                Duration = new Duration(TimeSpan.FromSeconds(1));
                RepeatBehavior = RepeatBehavior.Forever;
            }

            public override Type TargetPropertyType
            {
                get { return typeof(Transform); }
            }

            /// <summary>
            /// Freezable cloning requires this; the copy keeps the same owner and property.
            /// </summary>
            protected override Freezable CreateInstanceCore()
            {
                return new TransformAnimation(m_owner, m_transformProperty);
            }

            public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
            {
                switch (m_transformProperty)
                {
                    case TransformProperty.OriginX:
                        // The origin values are negated; Scale returns the zoom factor unchanged.
                        return -m_owner.m_canvas.Origin.X;
                    case TransformProperty.OriginY:
                        return -m_owner.m_canvas.Origin.Y;
                    case TransformProperty.Scale:
                        return m_owner.m_canvas.ZoomFactor;
                    default:
                        throw new InvalidOperationException();
                }
            }

            public override bool IsDestinationDefault
            {
                get { return false; }
            }
        }
        /// <summary>
        /// Holds the drawing visuals: a background fill, then a container visual holding the
        /// background contents, contents and overlay layers. Only the container visual carries the
        /// canvas transform, so the background fill stays untransformed while the graph layers pan
        /// and zoom.
        /// </summary>
        class WpfCanvasElement : FrameworkElement
        {
            private WpfGraphViewControl m_owner;
            private WpfAnimatedCanvas m_canvas;
            private VisualCollection m_visuals;
            private DrawingVisual m_backgroundVisual;
            private ContainerVisual m_canvasVisuals;
            private DrawingVisual m_backgroundContentsVisual;
            private DrawingVisual m_contentsVisual;
            private DrawingVisual m_overlayVisual;

            private DrawingGroup m_contentsDrawingGroup;
            private DrawingGroup m_overlayDrawingGroup;

            internal WpfCanvasElement(WpfGraphViewControl owner)
            {
                m_owner = owner;
                m_canvas = owner.m_canvas;
                m_visuals = new VisualCollection(this);

                m_backgroundVisual = new DrawingVisual();

                m_backgroundContentsVisual = new DrawingVisual();
                m_contentsVisual = new DrawingVisual();
                m_overlayDrawingGroup = new DrawingGroup();
                m_overlayVisual = new DrawingVisual();

                // The overlay starts by drawing an empty DrawingGroup, so the visual has content
                // before any overlay drawing is done.
                using (DrawingContext dc = m_overlayVisual.RenderOpen())
                {
                    dc.DrawDrawing(m_overlayDrawingGroup);
                }

                m_canvasVisuals = new ContainerVisual();
                m_canvasVisuals.Children.Add(m_backgroundContentsVisual);
                m_canvasVisuals.Children.Add(m_contentsVisual);
                m_canvasVisuals.Children.Add(m_overlayVisual);

                m_visuals.Add(m_backgroundVisual);
                m_visuals.Add(m_canvasVisuals);

                Focusable = true;
                ClipToBounds = true;
            }

            /// <summary>
            /// Fills the background visual with the canvas background, or transparent when none is
            /// set, sized to the new render size, then asks for a redraw.
            /// </summary>
            protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
            {
                base.OnRenderSizeChanged(sizeInfo);

                VisualTreeHelper.GetOffset(this);

                Size size = sizeInfo.NewSize;

                DrawingContext dc = m_backgroundVisual.RenderOpen();

                dc.DrawRectangle(m_canvas.Background != null ? m_canvas.Background : Brushes.Transparent, null, new Rect(0, 0, size.Width, size.Height));

                dc.Close();

                InvalidateVisual();
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                // Render is raised with this inner element as sender, not the owning control.
                if (m_owner.Render != null)
                    m_owner.Render(this, EventArgs.Empty);
            }

            protected override void OnMouseDown(MouseButtonEventArgs e)
            {
                base.OnMouseDown(e);
                if (e.ChangedButton == MouseButton.Right)
                    InvalidateVisual();
            }
            /// <summary>
            /// Takes exactly the space offered; the visuals are not children that need arranging.
            /// </summary>
            protected override Size ArrangeOverride(Size arrangeBounds)
            {
                return arrangeBounds;
            }

            /// <summary>
            /// Opens a drawing context for a layer; RenderOpen replaces what the visual held
            /// before. For Contents without animation, drawing goes into a new DrawingGroup, which
            /// EndLayerDrawing freezes and puts into the contents visual in one step. While that
            /// group exists, any new BeginLayerDrawing call throws, so that contents drawing must
            /// be ended first.
            /// </summary>
            internal DrawingContext BeginLayerDrawing(CanvasLayer layer, CanvasRenderContents contents, bool allowAnimation)
            {
                if (m_contentsDrawingGroup != null)
                {
                    throw new InvalidOperationException("Already drawing on layer");
                }

                switch (layer)
                {
                    case CanvasLayer.Contents:
                        // Example: with allowAnimation true, drawing goes straight into
                        // m_contentsVisual; with false, it goes into a fresh group until
                        // EndLayerDrawing.
                        return allowAnimation ? m_contentsVisual.RenderOpen() : (m_contentsDrawingGroup = new DrawingGroup()).Open();
                    case CanvasLayer.Background:
                        return m_backgroundContentsVisual.RenderOpen();
                    case CanvasLayer.Control:
                        throw new InvalidOperationException("Cannot draw on the Control layer");
                    case CanvasLayer.Overlay:
                        return m_overlayVisual.RenderOpen();
                    default:
                        throw new ArgumentOutOfRangeException("layer");
                }
            }

            /// <summary>
            /// Every layer closes the given context first; only a pending Contents group gets the
            /// extra freeze-and-draw step, and clearing the field allows the next
            /// BeginLayerDrawing.
            /// </summary>
            internal void EndLayerDrawing(CanvasLayer layer, DrawingContext drawingContext)
            {
                switch (layer)
                {
                    case CanvasLayer.Contents:
                        drawingContext.Close();
                        if (m_contentsDrawingGroup != null)
                        {
                            m_contentsDrawingGroup.Freeze();
                            using (DrawingContext dc = m_contentsVisual.RenderOpen())
                            {
                                dc.DrawDrawing(m_contentsDrawingGroup);
                            }

                            m_contentsDrawingGroup = null;
                        }
                        break;
                    case CanvasLayer.Background:
                        drawingContext.Close();
                        break;
                    case CanvasLayer.Control:
                        throw new NotImplementedException();
                    case CanvasLayer.Overlay:
                        drawingContext.Close();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("layer");                        
                }
            }

            /// <summary>
            /// Maps a layer to the visual that shows it; the Control layer has no visual and
            /// returns null.
            /// </summary>
            internal DrawingVisual GetVisibleLayerVisual(CanvasLayer layer)
            {
                switch (layer)
                {
                    case CanvasLayer.Contents:
                        return m_contentsVisual;
                    case CanvasLayer.Background:
                        return m_backgroundContentsVisual;
                    case CanvasLayer.Control:
                        return null;
                    case CanvasLayer.Overlay:
                        return m_overlayVisual;
                    default:
                        throw new ArgumentOutOfRangeException("layer");
                }
            }

            /// <summary>
            /// WPF renders only visual children reported here, so the collection built in the
            /// constructor has to be exposed through these two members.
            /// </summary>
            protected override int VisualChildrenCount
            {
                get { return m_visuals.Count; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return m_visuals[index];
            }

            internal Transform CanvasTransform
            {
                get => m_canvasVisuals.Transform;
                set => m_canvasVisuals.Transform = value;
            }

            /// <summary>
            /// Replaces the given visual's content with the Background layer and then the Contents
            /// layer, both limited to visibleRect; the overlay is not included.
            /// </summary>
            internal void RenderVisual(DrawingVisual visual, RectangleD visibleRect, CanvasLayer layer)
            {
                using (DrawingContext dc = visual.RenderOpen())
                {
                    m_canvas.RenderVisible(CanvasLayer.Background, dc, visibleRect);
                    m_canvas.RenderVisible(CanvasLayer.Contents, dc, visibleRect);
                }
            }
        }


        #endregion

        #region IWpfMagnifierView Members

        /// <summary>
        /// Uses Canvas.Left and Canvas.Top, so the magnifier must be a direct child of this panel,
        /// which AddMagnifierVisual ensures.
        /// </summary>
        void IWpfMagnifierView.SetMagnifierLocation(System.Windows.UIElement magnifierVisual, Point position)
        {
            SetLeft(magnifierVisual, position.X);
            SetTop(magnifierVisual, position.Y);
        }

        /// <summary>
        /// Inserts the magnifier just before the panel button, so it covers the graph but stays
        /// under the button.
        /// </summary>
        void IWpfMagnifierView.AddMagnifierVisual(System.Windows.UIElement visual)
        {
            int panelButtonIndex = Children.IndexOf(m_panelButton);
            Children.Insert(panelButtonIndex, visual);
        }

        void IWpfMagnifierView.RemoveMagnifierVisual(UIElement visual)
        {
            Children.Remove(visual);
        }

        void IWpfMagnifierView.RenderVisual(DrawingVisual visual, RectangleD visibleRect, CanvasLayer layer)
        {
            m_canvasControl.RenderVisual(visual, visibleRect, layer);
        }
        #endregion

       
    }

    /// <summary>
    /// Maps the image names the canvas asks for to profiler image resources; names not listed
    /// return null.
    /// </summary>
    class GraphWpfImageResolver : IWpfImageResolver
    {
        public GraphWpfImageResolver()
        {
        }

        public ImageSource ResolveWpfImage(string imageName)
        {
            switch (imageName)
            {
                case "IndirectWarningImageSmall":
                    return WpfResources.IndirectWarning;
                case "SeriousWarningImageSmall":
                    return WpfResources.SeriousWarning;
                case "WarningImageSmall":
                    return WpfResources.Warning;
                case "MinorWarningImageSmall":
                    return WpfResources.MinorWarning;
                case "SuggestionImageSmall":
                    return WpfResources.Suggestion;
                case "InformationImageSmall":
                    return WpfResources.Information;
                case "IndirectInformationImageSmall":
                    return WpfResources.IndirectInformation;
                case "PendingImageSmall":
                    return WpfResources.Pending;
                case "Field":
                    return WpfResources.Field;
                case "Method":
                    return WpfResources.Method;
                case "Property":
                    return WpfResources.Property;
                default:
                    return null;
            }
        }
    }

}
