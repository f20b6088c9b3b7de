/*
 * Holds the graph-presentation state that subclasses share: a full graph world and a reduced "min"
 * world, their styles and layout, and a batch counter that holds back per-node updates while
 * layouts run. Layout requests arrange the full world with every node shown, fit the min graph's
 * view to the visible bounds, and choose how much of the min world to arrange from the resulting
 * zoom. Incremental layouts open a batch that stays open until the layout's completion callback
 * runs EndZoom and closes it. Colours, intensities and settings are plain stored values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using D;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Visualization;
using DRect = GaltaVan.UI.RectangleD;
using DSize = GaltaVan.UI.SizeD;
using DPoint = GaltaVan.UI.PointD;

namespace App.Views
{
    public abstract partial class GraphPresenter2 : ComparisonPresenter
    {
        /// <summary>
        /// Empty hook; preference property changes are forwarded here so subclasses can react to
        /// them.
        /// </summary>
        protected virtual void OnPropertyChanged( PropertyChangedEventArgs args )
        {
        }

        /// <summary>
        /// Runs the base handling first, then the presenter-specific handling.
        /// </summary>
        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();
            HandlePreferencesChanged();
        }

        void preferences_PropertyChanged( object sender, PropertyChangedEventArgs args )
        {
            OnPropertyChanged( args );
        }

        /// <summary>
        /// Detaches OnViewResized from the main graph's view after base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            graph.GetView().RemoveResizeHandler( new EventHandler( this.OnViewResized ) );
        }

        public GraphStyle Style
        {
            get {
                return style;
            }
        }

        public GraphWorld World
        {
            get {
                return world;
            }
        }

        public GraphWorld MinWorld
        {
            get {
                return minWorld;
            }
        }

        public Graph Graph
        {
            get {
                return graph;
            }
        }

        public Graph MinGraph
        {
            get {
                return minGraph;
            }
        }

        public GraphLayout Layout
        {
            get {
                return layout;
            }
        }

        public GraphView View
        {
            get {
                return screenView;
            }
        }

        public PresenterContext Context
        {
            get {
                return context;
            }
        }

        /// <summary>
        /// True while at least one BeginBatch call has not yet been matched by EndBatch.
        /// </summary>
        public bool HasSnapshots
        {
            get { return snapshotLockCount > 0; }
        }

        public GraphElement Snapshot
        {
            get {
                return snapshot;
            }
            set {
                snapshot = value;
            }
        }

        public StyleContext StyleContext
        {
            get {
                return styleContext;
            }
            set {
                // Assigns only when the new context differs from the current one.
                if( styleContext != value )
                {
                    styleContext = value;    
                }
            }
        }

        public InstanceGraphSettings InstanceGraphSettings
        {
            get {
                return settings;
            }
        }

        /// <summary>
        /// Fixed duration for the full layout; it does not read any preference.
        /// </summary>
        public TimeSpan LayoutDuration
        {
            get
            {
                return TimeSpan.FromSeconds(0.8);
            }
        }

        public TimeSpan MinLayoutDuration
        {
            get
            {
                return TimeSpan.FromSeconds(0.6);
            }
        }

        /// <summary>
        /// The setter is private, so only this class can change the flag.
        /// </summary>
        public bool LayoutValid
        {
            get
            {
                return layoutValid;
            }
            private set {
                layoutValid = value;
            }
        }

        public Color InstanceColor
        {
            get
            {
                return instanceColor;
            }
            set
            {
                instanceColor = value;
            }
        }

        public double InstanceSelectedIntensity
        {
            get
            {
                return instanceSelectedIntensity;
            }
            set
            {
                instanceSelectedIntensity = value;
            }
        }

        public Color EdgeColor
        {
            get
            {
                return edgeColor;
            }
            set
            {
                edgeColor = value;
            }
        }

        public double EdgeSelectedIntensity
        {
            get
            {
                return edgeSelectedIntensity;
            }
            set
            {
                edgeSelectedIntensity = value;
            }
        }

        /// <summary>
        /// Defaults to true. When a subclass returns false, EndZoom does nothing after a layout
        /// completes.
        /// </summary>
        public virtual bool SupportsSnapshots
        {
            get { return true; }
        }


        /// <summary>
        /// Clears the flag that BeginBatch sets when it is asked to suppress rendering; subclasses
        /// read it through IsDirty.
        /// </summary>
        protected void ResetDirty()
        {
            dirty = false;
        }

        protected bool IsDirty
        {
            get { return dirty; }
        }

        /// <summary>
        /// Calls nest, and every call needs a matching EndBatch. Only the outermost call, the one
        /// that raises the count from 0 to 1, suspends updates on the InstanceGraphElement nodes.
        /// Other node types are skipped. Passing true also marks the presenter dirty, and that flag
        /// stays set until ResetDirty is called.
        /// </summary>
        public void BeginBatch( bool suppressRender )
        {
            snapshotLockCount++;
            if( suppressRender )
                dirty = true;

            if( snapshotLockCount == 1 )
            {
                InstanceGraphElement instanceRenderer;
                foreach( GraphNode element in graph.GetNodes() )
                {
                    instanceRenderer = element as InstanceGraphElement;
                    if( instanceRenderer != null )
                        instanceRenderer.SuspendUpdates();
                }
            }
        }
        
        public void BeginBatchSilently()
        {
            BeginBatch( false );
        }

        /// <summary>
        /// Resumes node updates only when the count returns to zero. An unmatched call pushes the
        /// count below zero, and later batches would then never reach the suspend or resume
        /// branches.
        /// </summary>
        public void EndBatch()
        {
            snapshotLockCount--;
            if( snapshotLockCount == 0 )
            {
                InstanceGraphElement instanceRenderer;
                foreach( GraphNode element in graph.GetNodes() )
                {
                    instanceRenderer = element as InstanceGraphElement;
                    if( instanceRenderer != null )
                        instanceRenderer.ResumeUpdates();
                }
            }
        }

        /// <summary>
        /// Non-animated layout whose batch opens and closes within this method. The full world is
        /// arranged first because GetZoom reads the graph's visible bounds from it. That zoom then
        /// picks the stop condition for the min world.
        /// </summary>
        private void SetLayoutToShowAll()
        {
            BeginBatchSilently();

            // First set the layout to display all objects
            world.Arrange(style, GraphLayoutStopCondition.ShowAll);

            double zoom = GetZoom(TimeSpan.Zero);
            minStopCondition = GetStopCondition(zoom);
            minWorld.Arrange(style, minStopCondition);

            MarkVisibleNodes( TimeSpan.Zero );

            EndBatch();
        }

        /// <summary>
        /// The batch opened here stays open after the method returns. It is closed by
        /// OnZoomCompleted once the layout reports completion.
        /// </summary>
        private void SetLayout( RefreshKind kind, ElementSet elements, TimeSpan duration )
        {
            BeginBatchSilently();

            // Ends any running animation before new incremental arrangements are queued.
            layout.ClearAnimation(); // Finish any active animations

            // First set the layout to display all objects
            world.ArrangeIncremental(style, targetView, elements, GraphLayoutStopCondition.ShowAll, duration, null);

            double zoom = GetZoom(duration);
            minStopCondition = GetStopCondition(zoom);
            minWorld.ArrangeIncremental(style, targetView, elements, minStopCondition, duration, null);

            // Nodes are revealed over the full duration only when the Animated flag is set in
            // kind; otherwise they appear at once.
            MarkVisibleNodes( (kind & RefreshKind.Animated) != 0 ? duration : TimeSpan.Zero );
            
            // Completion runs EndZoom and then EndBatch, which balances the BeginBatchSilently
            // call above.
            layout.AddCompletedCallback( new LayoutCompletedCallback( OnZoomCompleted ) );
        }

        /// <summary>
        /// Maps a fit zoom to how much the min world shows. For example, 0.7 gives ShowAll, 0.4
        /// gives Auto and 0.1 gives Min. Zero, which GetZoom returns when the bounds or the view
        /// are empty, gives None.
        /// </summary>
        private static GraphLayoutStopCondition GetStopCondition( double zoom )
        {
            if( zoom >= 0.5 )
                return GraphLayoutStopCondition.ShowAll;
            else if( zoom >= 0.3 )
                return GraphLayoutStopCondition.Auto;
            else if( zoom > 0 )
                return GraphLayoutStopCondition.Min;
            else
                return GraphLayoutStopCondition.None;
        }
    
        /// <summary>
        /// Computes a zoom, capped at 1, and a top-left origin so that bounds plus the min graph's
        /// margins fit inside viewSize, centring along whichever axis has room left over. Example:
        /// bounds at (0,0) sized 100x50 with 10x10 margins, and a 240x70 view. The padded size is
        /// 120x70, so w = 2 and h = 1, giving zoom 1. The client width of 240 exceeds 120, so
        /// origin.X moves from -10 to -70. The client height of 70 equals the padded height, so
        /// origin.Y stays at -10.
        /// </summary>
        private void Fit( DRect bounds, DSize viewSize, out double zoom, out DPoint origin )
        {
            double viewWidth = bounds.Width + minGraph.GetMargins().Width * 2;
            double viewHeight = bounds.Height + minGraph.GetMargins().Height * 2;

            double w = viewSize.Width / viewWidth;
            double h = viewSize.Height / viewHeight;
                
            origin = new DPoint( bounds.X - minGraph.GetMargins().Width, bounds.Y - minGraph.GetMargins().Height );
            
            zoom = System.Math.Min( w, h );
            zoom = System.Math.Min( 1.0, zoom );

            // Determine if there is extra width or height
            double clientWidth = viewSize.Width / zoom;
            if( clientWidth > viewWidth )
                origin.X -= (clientWidth - viewWidth) / 2;

            double clientHeight = viewSize.Height / zoom;
            if( clientHeight > viewHeight )
                origin.Y -= (clientHeight -viewHeight) / 2;
        }

        /// <summary>
        /// Fits the min graph's view to the main graph's visible bounds and returns that zoom. It
        /// returns 0, without changing the view, when either rectangle has a non-positive side. The
        /// fit is animated over worldDuration only when the duration is positive and both the graph
        /// bounds and the min view's visible bounds have area; otherwise it is applied at once.
        /// </summary>
        private double GetZoom( TimeSpan worldDuration )
        {
            DRect worldBounds = graph.GetVisibleBounds();
            DSize viewSize = minGraph.GetView().GetLocation().Size;
            if( worldBounds.Width <= 0 || worldBounds.Height <= 0 || viewSize.Width <= 0 || viewSize.Height <= 0 )
                return 0;

            double zoom;
            DPoint origin;
            Fit( worldBounds, viewSize, out zoom, out origin );

            // Only perform the fit animation if the speed is non-zero.
            if( worldDuration.Ticks > 0 )
            {
                DRect viewBounds = graph.GetBounds();
                DRect screenViewBounds = minGraph.GetView().GetVisibleBounds();
                if( viewBounds.Width > 0 && viewBounds.Height > 0 && screenViewBounds.Width > 0 && screenViewBounds.Height > 0 )
                {
                    double viewZoom = screenViewBounds.Width / viewBounds.Width;
                    DPoint viewOrigin;
                    Fit( viewBounds, screenViewBounds.Size, out viewZoom, out viewOrigin );

                    minGraph.FitView( zoom, origin, false, worldDuration );
                    return zoom;
                }
            }

            minGraph.FitView( zoom, origin, false, TimeSpan.Zero );
            return zoom;
        }

        protected virtual void OnGraphChanged()
        {
        }

        /// <summary>
        /// Uses the pending target view while an incremental layout is running; otherwise it falls
        /// back to the element's current rectangle.
        /// </summary>
        public DRect? GetTargetBounds( GraphElement element )
        {
            if( targetView != null )
                return targetView.GetBounds(element);
            else
                return new DRect?(element.GetRectangle());
        }

        public DRect? GetPositionBounds( GraphElement element )
        {
            return world.Locate(element);
        }

        /// <summary>
        /// Returns an empty rectangle by default; subclasses override it to supply real bounds.
        /// </summary>
        public virtual DRect GetNodeBounds(ViewCanvas canvas)
        {
            return DRect.Empty;
        }

        /// <summary>
        /// Settles the state after a layout. Visibility is updated, the pending target view is told
        /// about the finished layout and then cleared, and both worlds are rearranged without
        /// animation. The min world reuses the stop condition chosen during the layout.
        /// </summary>
        private void EndZoom()
        {
            if (!SupportsSnapshots)
                return;

            graph.GetVisibleBounds();
            
            style.UpdateVisibility();

            if( targetView != null )
            {
                targetView.OnWorldLayout( style );
                this.targetView = null;
            }

            world.Arrange(style, GraphLayoutStopCondition.ShowAll);
            minWorld.Arrange(style, minStopCondition);
        }

        private void OnBeforeViewIncrementalLayout( DRect before, DRect after)
        {
        }

        /// <summary>
        /// By default there are no decorations; the shared empty array avoids allocating a new one.
        /// </summary>
        protected virtual ElementList[] GetDecorations()
        {
            return ArrayUtilities<ElementList>.Empty;
        }


        /// <summary>
        /// Builds a new style from the style source; it must run before any layout, because every
        /// Arrange call reads style.
        /// </summary>
        protected void InitializeState()
        {
            style = styleSource.CreateStyle();
        }

        private void OnZoomCompleted()
        {
            EndZoom();
            EndBatch();
        }

        private void OnLayoutCompleted()
        {
            EndZoom();
            EndBatch();
        }

        /// <summary>
        /// Sets up the shared logger and layout timer, and starts with empty factory registries
        /// that all presenters share.
        /// </summary>
        static GraphPresenter2()
        {
            log = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Visualization.GraphPresenter" );
            incrementalTimer = new StopwatchEx( "PerformIncrementalLayout" );
            layoutFactoryTypes = new NodeList<Type>();
            decoratorFactoryTypes = new NodeList<Type>();
        }
    }
}
