/*
 * Draws an animated, zoomable canvas with WPF: it turns canvas elements into WPF drawings, maps
 * mouse input between container and canvas coordinates, hit tests elements and copies snapshots to
 * the clipboard. Elements get their pens and brushes from a BrushCache chosen by their
 * ElementAnimation mode. The FadeIn and FadeOut caches exist only after ApplyAnimationDuration has
 * supplied a duration, and they add their alpha or opacity animations to the animator's current
 * CombinedTimeline. One TransformGroup of pan, scale and container offset is handed to the host
 * and used by ToContainer, ToCanvas, hit testing and input. SetTransformCore, AnimatePen and
 * AnimateBrush either change values at once or add animations to a timeline and set the plain end
 * values when it completes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GaltaVan.UI;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    internal sealed partial class WpfAnimatedCanvas : AnimatedCanvas
    {
        /// <summary>
        /// Passes a null animator on to the three-argument constructor.
        /// </summary>
        internal WpfAnimatedCanvas( IWpfCanvasContainer target, IWpfImageResolver imageProvider )
            : this( target, imageProvider, null )
        {
        }

        internal WpfAnimatedCanvas( IWpfCanvasContainer target, IWpfImageResolver imageProvider, WpfAnimationController animator )
            : base( target, animator )
        {
            // InitializeTransforms reads GetHost().EffectiveContainerBounds, and GetHost reads
            // base.Container, so this call has to come after the base constructor has taken the
            // container.
            this.InitializeTransforms();

            this.imageProvider = imageProvider;

            // There are three slots, indexed by casting an ElementAnimation to int. Slot 0 gets
            // the cache built for ElementAnimation.None here. The other two slots stay null until
            // ApplyAnimationDuration fills them.
            this.caches = new BrushCache[3];

            // This cache has no timeline and no duration, so it never creates animations. With
            // cache set to true, it freezes and shares what it makes.
            this.caches[0] = new BrushCache( ElementAnimation.None, TimeSpan.Zero, null );

            // Keeps selectionGeometry and the overlay in step with ActiveArea whenever the base
            // raises the event.
            this.ActiveAreaChanged += this.OnSelectionChanged;
        }

        private void OnSelectionChanged( object sender, EventArgs e )
        {
            this.UpdateSelection();
        }

        protected override AnimationController CreateAnimationController()
        {
            return new WpfAnimationController();
        }

        internal WpfAnimationController GetAnimator()
        {
            // A plain cast, so it throws InvalidCastException if the base holds a controller of
            // another type.
            return (WpfAnimationController)this.AnimationController;
        }

        internal void SetAnimator( WpfAnimationController animator )
        {
            this.AnimationController = animator;
        }

        /// <summary>
        /// Hides the base Container with the WPF-typed host returned by GetHost.
        /// </summary>
        public new IWpfCanvasContainer Container
        {
            get { return this.GetHost(); }
        }

        /// <summary>
        /// The background is drawn in the DefaultAppearance background color.
        /// </summary>
        public Brush Background
        {
            // A new brush is built on every read, so each caller gets its own unfrozen brush in
            // the current background color.
            get { return new SolidColorBrush( WpfAnimatedCanvas.ToWpfColor( this.DefaultAppearance.BackgroundColor ) ); }
        }

        internal IWpfCanvasContainer GetHost()
        {
            return (IWpfCanvasContainer)base.Container;
        }

        /// <summary>
        /// Works without a mouse event. It reads the screen cursor with GetCursorPos and asks the
        /// host to map it into container coordinates. It then applies the inverse view transform to
        /// get canvas units, and finally lets MouseFilter adjust the point. The last two steps are
        /// the same ones GetModelPosition uses.
        /// </summary>
        public override PointD CanvasMousePosition
        {
            get
            {
                GaltaVan.WinInterop.Gdi.POINT pt;
                GaltaVan.WinInterop.User.UnsafeNativeMethods.GetCursorPos( out pt );

                PointD o = this.GetHost().ScreenToContainer( new System.Drawing.Point( pt.x, pt.y ) );
                PointD p = this.ToCanvas( o );
                if( this.MouseFilter != null )
                {
                    p = this.MouseFilter.FilterMousePosition( p );
                }
                return p;
            }
        }

        /// <summary>
        /// Makes two passes over the Contents layer, walking from the last element to the first.
        /// Candidates are elements whose Bounds meet a square reaching SIZE container units to each
        /// side of the point. Each candidate that implements IHitTestable is first tested against a
        /// circle with a radius of one container unit, and the first exact hit wins. If none hits,
        /// the candidates are tested again in the same order with a circle of radius SIZE. Elements
        /// that are not IHitTestable are never returned.
        /// </summary>
        public override CanvasElement HitTest( PointD point )
        {
            const int SIZE = 4;
            // Converts SIZE from container units to canvas units. At CurrentScale 2, s is 2, so
            // the candidate box is 4 by 4 canvas units centered on the point.
            double s = SIZE / this.CurrentScale;
            RectangleD bounds = new RectangleD( point.X - s, point.Y - s, s * 2, s * 2 );

            Geometry geom = null;
            List<CanvasElement> foundGeomList = null;
            IList<CanvasElement> elements = this.GetElements( CanvasLayer.Contents );
            for( int i = elements.Count - 1; i >= 0; i-- )
            {
                CanvasElement element = elements[i];
                if( element.Bounds.IntersectsWith( bounds ) )
                {
                    // The small circle and the list are created lazily, so a point over empty
                    // space allocates nothing and skips the second pass.
                    if( geom == null )
                    {
                        geom = new EllipseGeometry( WpfAnimatedCanvas.ToWpfPoint( point ), 1 / this.CurrentScale, 1 / this.CurrentScale );
                        foundGeomList = new List<CanvasElement>();
                    }

                    foundGeomList.Add( element );

                    IHitTestable geomObj = element as IHitTestable;
                    if( geomObj != null )
                    {
                        if( geomObj.HitTest( geom ) )
                            return element;
                    }
                }
            }
            if( foundGeomList != null )
            {
                // The second, looser pass uses radius SIZE / CurrentScale, which can catch thin
                // strokes that the one-unit circle missed.
                geom = new EllipseGeometry( WpfAnimatedCanvas.ToWpfPoint( point ), SIZE / this.CurrentScale, SIZE / this.CurrentScale );

                foreach( CanvasElement element in foundGeomList )
                {
                    IHitTestable geomObj = element as IHitTestable;
                    if( geomObj != null )
                    {
                        if( geomObj.HitTest( geom ) )
                            return element;
                    }
                }
            }

            return null;
        }

        public override bool IsMouseOver
        {
            get
            {
                return this.GetHost().InputElement.IsMouseOver;
            }
        }

        /// <summary>
        /// The host forwards WPF mouse events to the Notify methods. Each one converts the event to
        /// canvas coordinates, dispatches it through the matching base handler and returns Handled,
        /// so the host can mark the WPF event as handled.
        /// </summary>
        public bool NotifyMouseMove( MouseEventArgs args )
        {
            CanvasMouseEventArgs pointerEvent = this.CreatePointerEvent( args );
            this.OnMouseMove( pointerEvent );
            return pointerEvent.Handled;
        }

        public bool NotifyMouseEnter( MouseEventArgs args )
        {
            CanvasMouseEventArgs pointerEvent = this.CreatePointerEvent( args );
            this.OnMouseEnter( pointerEvent );
            return pointerEvent.Handled;
        }

        public bool NotifyMouseLeave( MouseEventArgs args )
        {
            CanvasMouseEventArgs pointerEvent = this.CreatePointerEvent( args );
            this.OnMouseLeave( pointerEvent );
            return pointerEvent.Handled;
        }

        public bool NotifyMouseDown( MouseButtonEventArgs args )
        {
            CanvasMouseButtonEventArgs buttonEvent = this.CreateButtonEvent( args );
            this.OnMouseDown( buttonEvent );
            return buttonEvent.Handled;
        }

        public bool NotifyMouseUp( MouseButtonEventArgs args )
        {
            CanvasMouseButtonEventArgs buttonEvent = this.CreateButtonEvent( args );
            this.OnMouseUp( buttonEvent );
            return buttonEvent.Handled;
        }

        public bool NotifyMouseWheel( MouseWheelEventArgs args )
        {
            CanvasMouseWheelEventArgs wheelEvent = this.CreateWheelEvent( args );
            this.OnMouseWheel( wheelEvent );
            return wheelEvent.Handled;
        }

        private CanvasMouseEventArgs CreatePointerEvent( MouseEventArgs args )
        {
            PointD p = this.GetModelPosition( args );

            return new CanvasMouseEventArgs( p.X, p.Y );
        }

        private CanvasMouseButtonEventArgs CreateButtonEvent( MouseButtonEventArgs args )
        {
            PointD p = this.GetModelPosition( args );

            // ClickCount passes through unchanged, so a double click arrives as a button event
            // with count 2.
            return new CanvasMouseButtonEventArgs( p.X, p.Y, ToButtonKind( args.ChangedButton ), args.ClickCount );
        }

        private CanvasMouseWheelEventArgs CreateWheelEvent( MouseWheelEventArgs args )
        {
            PointD p = this.GetModelPosition( args );

            // Delta is the raw WPF wheel delta; it is not converted to lines or zoom steps.
            return new CanvasMouseWheelEventArgs( p.X, p.Y, args.Delta );
        }

        /// <summary>
        /// Takes the position relative to the host's input element, which is the container space
        /// that the transform group maps from. It then applies the same inverse transform and
        /// MouseFilter steps as CanvasMousePosition.
        /// </summary>
        private PointD GetModelPosition( MouseEventArgs args )
        {
            Point p = args.GetPosition( this.GetHost().InputElement );

            PointD q = this.ToCanvas( WpfAnimatedCanvas.ToPointD( p ) );
            if( this.MouseFilter != null )
            {
                q = this.MouseFilter.FilterMousePosition( q );
            }
            return q;
        }

        /// <summary>
        /// Only Left, Middle and Right are mapped; XButton1 and XButton2 become None.
        /// </summary>
        static CanvasMouseButton ToButtonKind( MouseButton button )
        {
            switch( button )
            {
                case MouseButton.Left:
                    return CanvasMouseButton.Left;
                case MouseButton.Middle:
                    return CanvasMouseButton.Middle;
                case MouseButton.Right:
                    return CanvasMouseButton.Right;
                default:
                    return CanvasMouseButton.None;
            }
        }

        /// <summary>
        /// A hit counts when the hit geometry meets the filled area, checked only if the drawing
        /// has a brush, or the stroke outline, checked only if it has a pen. A null drawing never
        /// hits. Any IntersectionDetail other than Empty counts, so a partial overlap is enough.
        /// </summary>
        bool HitTestDrawing( GeometryDrawing drawing, Geometry hitGeometry )
        {
            if( drawing != null )
            {
                Geometry geometry = drawing.Geometry;

                if( ( drawing.Brush != null ) && ( geometry.FillContainsWithDetail( hitGeometry ) != IntersectionDetail.Empty ) )
                {
                    return true;
                }

                if( drawing.Pen != null )
                {
                    IntersectionDetail detail = geometry.StrokeContainsWithDetail( drawing.Pen, hitGeometry );
                    if( detail != IntersectionDetail.Empty )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Any style other than Balloon or MagnifyingGlass throws ArgumentException.
        /// </summary>
        public override CanvasMagnifier CreateMagnifier( MagnifierStyle mode )
        {
            switch( mode )
            {
                case MagnifierStyle.Balloon:
                    return new WpfCanvasMagnifier( this );
                case MagnifierStyle.MagnifyingGlass:
                    return new WpfMagnifyingGlassMagnifier( this );
                default:
                    throw new ArgumentException( "style" );
            }
        }

        /// <summary>
        /// GetTypeface returns this whenever the style is null.
        /// </summary>
        public static readonly Typeface DefaultTypeface = new Typeface( new FontFamily( AnimatedCanvas.DefaultFontName ), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal );

        /// <summary>
        /// After the base refresh, the host is asked to re-render so that changed elements become
        /// visible.
        /// </summary>
        protected override void Refresh()
        {
            base.Refresh();

            this.GetHost().InvalidateRender();
        }

        /// <summary>
        /// Rebuilds the selection rectangle from ActiveArea, or clears it when there is no active
        /// area. It then redraws the overlay, which draws nothing while the selection is null.
        /// </summary>
        private void UpdateSelection()
        {
            RectangleD? selection = this.ActiveArea;

            if( selection.HasValue )
            {
                this.selectionGeometry = new RectangleGeometry( WpfAnimatedCanvas.ToWpfRect( selection.Value ) );
            }
            else
            {
                this.selectionGeometry = null;
            }

            this.RedrawOverlay();
        }


        /// <summary>
        /// An offscreen target used by ToClipBoard. It implements ICanvasLayerProvider so that
        /// RenderAll can draw the Background and Contents layers into two child visuals. These sit
        /// under a root that paints the background color first.
        /// </summary>
        private sealed class SnapshotVisual : ICanvasLayerProvider
        {
            internal SnapshotVisual( Rect bounds )
                : base()
            {
                this.root = new DrawingVisual();
                // Shifts the snapshot so the top-left corner of bounds lands at the bitmap origin.
                // For example, bounds starting at (-40, 10) draw their corner at (0, 0).
                this.root.Transform = new TranslateTransform( -bounds.X, -bounds.Y );

                this.backVisual = new DrawingVisual();
                this.symbolVisual = new DrawingVisual();

                using( DrawingContext z = this.root.RenderOpen() )
                {
                    // The recorded rectangle refers to the unfrozen background brush, so a later
                    // SetBackground recolors it without redrawing the root.
                    z.DrawRectangle( this.background, null, bounds );
                }

                // The order of the children sets the draw order: background color, then the
                // Background layer, then Contents.
                this.root.Children.Add( this.backVisual );
                this.root.Children.Add( this.symbolVisual );
            }

            internal void SetBackground( Color color )
            {
                this.background.Color = color;
            }

            internal ContainerVisual GetRootVisual()
            {
                return this.root;
            }

            /// <summary>
            /// Each call opens a fresh DrawingContext, which replaces whatever that child visual
            /// held before. Only Background and Contents are accepted; any other layer throws. The
            /// returned context must be passed back to EndLayerDrawing, which closes it.
            /// </summary>
            object ICanvasLayerProvider.BeginLayerDrawing( CanvasLayer layer, CanvasRenderContents options, bool flag )
            {
                switch( layer )
                {
                    case CanvasLayer.Background:
                        return this.backVisual.RenderOpen();
                    case CanvasLayer.Contents:
                        return this.symbolVisual.RenderOpen();
                    default:
                        throw new ArgumentException();
                }
            }

            void ICanvasLayerProvider.EndLayerDrawing( CanvasLayer layer, object context )
            {
                ( (DrawingContext)context ).Close();
            }

            private DrawingVisual root;
            private DrawingVisual backVisual;
            private DrawingVisual symbolVisual;

            private SolidColorBrush background = new SolidColorBrush( Colors.Transparent );
        }

        /// <summary>
        /// Only the offset part of the transform follows the container; pan and scale are left as
        /// they are. A canvas point therefore keeps its place relative to the container's effective
        /// top-left corner.
        /// </summary>
        public override void NotifyContainerSizeChanged()
        {
            RectangleD rect = this.GetHost().EffectiveContainerBounds;

            this.offsetTransform.X = rect.X;
            this.offsetTransform.Y = rect.Y;

            this.OnTransformChanged( EventArgs.Empty );
        }

        /// <summary>
        /// The host owns the overlay layer. BeginLayerDrawing and EndLayerDrawing bracket the
        /// drawing, and the context they pass around is a WPF DrawingContext.
        /// </summary>
        protected void RedrawOverlay()
        {
            DrawingContext ctx = (DrawingContext)this.GetHost().BeginLayerDrawing( CanvasLayer.Overlay, CanvasRenderContents.OnlyVisible, false );

            this.DrawOverlay( ctx );

            this.GetHost().EndLayerDrawing( CanvasLayer.Overlay, ctx );
        }

        /// <summary>
        /// With a selection, this dims the visible area outside it and then draws the selection
        /// with a translucent fill and a Navy outline whose alpha is set to 96. With no selection,
        /// nothing is drawn.
        /// </summary>
        private void DrawOverlay( DrawingContext dc )
        {
            if( this.selectionGeometry != null )
            {
                Rect rect = WpfAnimatedCanvas.ToWpfRect( this.VisibleBounds );
                // Exclude subtracts the selection from the visible rectangle, which leaves a
                // frame-shaped region around the selection.
                CombinedGeometry geom = new CombinedGeometry( GeometryCombineMode.Exclude, new RectangleGeometry( rect ), this.selectionGeometry );
                dc.DrawGeometry( new SolidColorBrush( (Color)ColorConverter.ConvertFromString( "#30d0d0d0" ) ),
                                null, geom );

                // Brushes.Navy is frozen, so it is cloned before its alpha is changed.
                SolidColorBrush b = Brushes.Navy.Clone();
                Color c = b.Color;
                c.A = 96;
                b.Color = c;

                // The pen thickness of 1 / CurrentScale scales back to one container unit. At zoom
                // 4, the pen is 0.25 canvas units wide.
                dc.DrawGeometry( new SolidColorBrush( (Color)ColorConverter.ConvertFromString( "#60b0b0f8" ) ),
                                new Pen( b, 1 / this.CurrentScale ), this.selectionGeometry );
            }
        }

        /// <summary>
        /// Returns without touching the clipboard when Bounds is empty, has a NaN field or has a
        /// non-positive size. One snapshot is rendered twice. The first render has a transparent
        /// background and is PNG-encoded into a memory stream. The second, after SetBackground, has
        /// a white background and is stored as the Bitmap format. Both go into one DataObject.
        /// </summary>
        public override void ToClipBoard( bool value )
        {
            if( this.Bounds.IsEmpty || double.IsNaN( this.Bounds.X ) || double.IsNaN( this.Bounds.Y ) ||
                double.IsNaN( this.Bounds.Width ) || double.IsNaN( this.Bounds.Height ) ||
                this.Bounds.Width <= 0 || this.Bounds.Height <= 0 )
                return;

            SnapshotVisual dvVisual = new SnapshotVisual( WpfAnimatedCanvas.ToWpfRect( this.Bounds ) );
            this.RenderAll( dvVisual );

            // The size is rounded up so fractional bounds are not clipped; a width of 100.2 gives
            // 101 pixels. At 96 DPI, one pixel covers one canvas unit.
            RenderTargetBitmap bmpSource = new RenderTargetBitmap(
                    (int)Math.Ceiling( this.Bounds.Width ),
                    (int)Math.Ceiling( this.Bounds.Height ),
                    96, 96, PixelFormats.Default );
            bmpSource.Render( dvVisual.GetRootVisual() );

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add( BitmapFrame.Create( bmpSource ) );

            MemoryStream strm = new MemoryStream();
            encoder.Save( strm );
            strm.Flush();

            // This changes the brush that the root drawing shares, so the next Render picks up
            // white without rebuilding the snapshot.
            dvVisual.SetBackground( Colors.White );

            bmpSource = new RenderTargetBitmap(
                    (int)Math.Ceiling( this.Bounds.Width ),
                    (int)Math.Ceiling( this.Bounds.Height ),
                    96, 96, PixelFormats.Default );
            bmpSource.Render( dvVisual.GetRootVisual() );

            DataObject dataObject = new DataObject();
            dataObject.SetData( DataFormats.Bitmap, bmpSource );
            // The encoded stream is stored under the format name "PNG". It is left open so the
            // clipboard can read it.
            dataObject.SetData( "PNG", strm );

            Clipboard.SetDataObject( dataObject );
        }

        /// <summary>
        /// Reading returns the current scale, which may be mid-animation. Setting jumps to the new
        /// zoom with no animation and keeps the current Origin.
        /// </summary>
        public override double ZoomFactor
        {
            get { return this.CurrentScale; }
            set
            {
                this.SetTransform( value, this.Origin, true, TimeSpan.Zero );
            }
        }

        /// <summary>
        /// The group applies pan, then scale, then offset, so container = (canvas − center) × zoom
        /// + offset. With center (50, 50), zoom 2 and offset (10, 20), the canvas point (60, 50)
        /// maps to (30, 20).
        /// </summary>
        public override PointD ToContainer( PointD point )
        {
            return WpfAnimatedCanvas.ToPointD( this.transformGroup.Transform( WpfAnimatedCanvas.ToWpfPoint( point ) ) );
        }

        /// <summary>
        /// TransformBounds returns the axis-aligned box of the mapped rectangle. With only
        /// translations and a uniform scale, that box is the mapped rectangle itself.
        /// </summary>
        public override RectangleD ToContainer( RectangleD rect )
        {
            return WpfAnimatedCanvas.ToRectangleD( this.transformGroup.TransformBounds( WpfAnimatedCanvas.ToWpfRect( rect ) ) );
        }

        /// <summary>
        /// Uses the inverse group, so (30, 20) maps back to (60, 50) in the ToContainer example.
        /// SetTransformCore rejects a zoom of 0, which keeps the group invertible.
        /// </summary>
        public override PointD ToCanvas( PointD point )
        {
            return WpfAnimatedCanvas.ToPointD( this.transformGroup.Inverse.Transform( WpfAnimatedCanvas.ToWpfPoint( point ) ) );
        }

        public override RectangleD ToCanvas( RectangleD rect )
        {
            return WpfAnimatedCanvas.ToRectangleD( this.transformGroup.Inverse.TransformBounds( WpfAnimatedCanvas.ToWpfRect( rect ) ) );
        }

        /// <summary>
        /// For any part the style leaves unset, this falls back to the style from je() and to the
        /// AnimatedCanvas color and size.
        /// </summary>
        protected internal override GaltaVan.NetMemProfiler.Visualization.TextElement CreateTextElement( string text, TextAppearance style, int index, PointD offset, ElementAnimation mode )
        {
            // A null style takes its family, size and text color from DefaultAppearance.
            if( style == null )
            {
                style = new TextAppearance( this.DefaultAppearance.DefaultFontFamily, this.DefaultAppearance.DefaultFontSize, null, this.DefaultAppearance.DefaultTextColor );
            }

            System.Drawing.Color color;

            // A style without a color falls back to AnimatedCanvas.DefaultTextColor, not to the
            // DefaultAppearance color.
            color = style.Color != null ? style.Color.GetValueOrDefault() : AnimatedCanvas.DefaultTextColor;

            // The brush comes from the cache for the element's mode, so in FadeIn or FadeOut the
            // alpha of the text color is animated on the current timeline.
            Brush fontBrush = this.GetCache( mode ).GetSolidBrush( color, true );

            Typeface typeface = this.GetTypeface( style );

            // A style without a size uses AnimatedCanvas.DefaultFontSize. A given size passes
            // through float on its way to the double.
            double sz = style.Size != null ? (float)style.Size.GetValueOrDefault() : AnimatedCanvas.DefaultFontSize;
            FormattedText formattedText = new FormattedText( text, CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight, typeface, sz, fontBrush );

            // With Center alignment and no maximum width, FormattedText centers each line on the x
            // of the draw origin. TextElement.RenderCore relies on this to center the text on its
            // reference point.
            formattedText.TextAlignment = TextAlignment.Center;

            SizeD size = new SizeD( formattedText.Width, formattedText.Height );
            return new TextElement( this, mode, formattedText, size, index, offset );
        }

        /// <summary>
        /// Works like CreateTextElement, but indexes caches directly and returns a LabelElement.
        /// </summary>
        protected internal override BoxTextElement CreateLabelElement( string text, TextAppearance style, int index, PointD offset, ElementAnimation mode )
        {
            if( style == null )
            {
                style = new TextAppearance( this.DefaultAppearance.DefaultFontFamily, this.DefaultAppearance.DefaultFontSize, null, this.DefaultAppearance.DefaultTextColor );
            }

            System.Drawing.Color color;
            color = style.Color != null ? style.Color.GetValueOrDefault() : AnimatedCanvas.DefaultTextColor;

            Brush fontBrush = this.caches[(int)mode].GetSolidBrush( color, true );

            Typeface typeface = this.GetTypeface( style );

            double sz = style.Size != null ? (float)style.Size.GetValueOrDefault() : AnimatedCanvas.DefaultFontSize;

            FormattedText formattedText = new FormattedText( text, CultureInfo.CurrentCulture,
                                 System.Windows.FlowDirection.LeftToRight, typeface, sz, fontBrush );
            formattedText.TextAlignment = TextAlignment.Center;

            SizeD size = new SizeD( formattedText.Width, formattedText.Height );
            return new LabelElement( this, mode, formattedText, size, index, offset );
        }

        public override SizeD MeasureText( string text, TextAppearance style )
        {
            // GetTypeface handles a null style itself by returning DefaultTypeface.
            Typeface typeface = this.GetTypeface( style );

            // A null style uses AnimatedCanvas.DefaultFontSize. The brush only serves the constructor and does not
            // affect the size.
            float sz = ( style == null ) ? AnimatedCanvas.DefaultFontSize : style.Size != null ? (float)style.Size.GetValueOrDefault() : AnimatedCanvas.DefaultFontSize;

            double size = sz;
            FormattedText formattedText = new FormattedText( text, CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight, typeface, size, Brushes.Black );

            return new SizeD( formattedText.Width, formattedText.Height );
        }

        /// <summary>
        /// Returns a zero size when no resolver is set or the resolver finds no image.
        /// </summary>
        public override SizeD MeasureImage( CanvasImage request )
        {
            ImageSource source = this.GetImageSource( request );
            if( source != null )
            {
                return new SizeD( source.Width, source.Height );
            }

            return new SizeD( 0, 0 );
        }

        /// <summary>
        /// In the fade modes, the image is drawn through an ImageBrush with an animated opacity.
        /// That brush is requested with cache set to false, so each new image gets its own brush
        /// and animation. In None mode, the source is drawn directly. Returns null when the image
        /// cannot be resolved, so callers must allow for a missing element.
        /// </summary>
        protected internal override GaltaVan.NetMemProfiler.Visualization.ImageElement CreateImageElement( CanvasImage request, int index, PointD offset, ElementAnimation mode )
        {
            ImageSource source = this.GetImageSource( request );

            if( source != null )
            {
                if( mode != ElementAnimation.None )
                {
                    BrushCache cache = this.caches[(int)mode];
                    ImageBrush brush = cache.GetImageBrush( source, false );

                    return new ImageElement( this, mode, brush, index, offset );
                }
                else
                {
                    return new ImageElement( this, mode, source, index, offset );
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Images are looked up by ImageName only.
        /// </summary>
        private ImageSource GetImageSource( CanvasImage request )
        {
            if( this.imageProvider != null )
            {
                return this.imageProvider.ResolveWpfImage( request.ImageName );
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// PolylineShape picks its own pens and brushes from the cache for mode.
        /// </summary>
        protected internal override ArrowPolylineElement CreatePolylineElement( LineAppearance data, int[] indices, ElementAnimation mode )
        {
            return new PolylineShape( this, mode, data, indices );
        }

        /// <summary>
        /// The pen is stored in the cache for the mode. In None mode it is frozen and shared by
        /// every outline created with the same stroke key.
        /// </summary>
        protected internal override PolylineElement CreatePolylineOutline( PenAppearance stroke, int[] indices, ElementAnimation mode )
        {
            BrushCache cache = this.caches[(int)mode];
            Pen pen = cache.GetPen( stroke, true );

            return new PolylineOutline( this, mode, pen, indices );
        }

        /// <summary>
        /// Only a fill brush is passed; PolygonShape draws no outline.
        /// </summary>
        protected internal override ArrowElement CreatePolygonElement( ArrowAppearance polygon, FillAppearance fill, int firstIndex, int secondIndex, ElementAnimation mode )
        {
            BrushCache cache = this.caches[(int)mode];

            Brush bg = cache.GetFillBrush( fill, true );

            return new PolygonShape( this, mode, polygon, bg, firstIndex, secondIndex );
        }

        protected internal override GaltaVan.NetMemProfiler.Visualization.ShapeElement CreateShapeElement( CanvasShapeType kind, PenAppearance stroke, FillAppearance fill, SizeD size,
            int positionIndex, ElementAnimation mode )
        {
            // The pen or brush is null when stroke or fill is null, which gives a shape with no
            // outline or no fill.
            BrushCache cache = this.caches[(int)mode];
            Pen pen = cache.GetPen( stroke, true );
            Brush bg = cache.GetFillBrush( fill, true );

            return new ShapeElement( this, mode, kind, pen, bg, size, positionIndex );
        }

        protected internal override GaltaVan.NetMemProfiler.Visualization.ShapeElement CreateShapeElementAt( CanvasShapeType kind, PenAppearance stroke, FillAppearance fill, int positionIndex, int sizeIndex, ElementAnimation mode )
        {
            BrushCache cache = this.caches[(int)mode];
            Pen pen = cache.GetPen( stroke, true );
            Brush bg = cache.GetFillBrush( fill, true );

            return new ShapeElement( this, mode, kind, pen, bg, positionIndex, sizeIndex );
        }

        /// <summary>
        /// With a duration, both fade caches are replaced by new ones tied to the animator's
        /// current timeline and that duration. Brushes made from now on fade over that timeline,
        /// and brushes from earlier caches are not reused. A null duration leaves the caches
        /// unchanged.
        /// </summary>
        public override void ApplyAnimationDuration( TimeSpan? duration )
        {
            base.ApplyAnimationDuration( duration );

            if( duration != null )
            {
                CombinedTimeline group = this.GetAnimator().CurrentTimeline;
                this.caches[(int)ElementAnimation.FadeIn] = new BrushCache( ElementAnimation.FadeIn, duration.Value, group );
                this.caches[(int)ElementAnimation.FadeOut] = new BrushCache( ElementAnimation.FadeOut, duration.Value, group );
            }
        }

        /// <summary>
        /// Drops both fade caches. Elements in a fade mode then have no cache until
        /// ApplyAnimationDuration supplies new ones.
        /// </summary>
        public override void ClearAnimationCaches()
        {
            this.caches[(int)ElementAnimation.FadeIn] = null;
            this.caches[(int)ElementAnimation.FadeOut] = null;

            base.ClearAnimationCaches();
        }

        /// <summary>
        /// Moves a drawing's pen to a stroke, either at once or over duration. A null stroke
        /// removes the pen: with a duration, its thickness shrinks to 0 and the drawing's Pen is
        /// cleared when the timeline completes. Returns null for a null stroke, otherwise the pen
        /// now on the drawing.
        /// </summary>
        private Pen AnimatePen( GeometryDrawing drawing, PenAppearance stroke, TimeSpan? duration )
        {
            Pen currPen = drawing.Pen;

            // There is nothing to animate from or to.
            if( ( currPen == null ) && ( stroke == null ) )
            {
                return null;
            }

            // Unset parts of stroke are filled in from the current pen, giving the complete pen
            // the drawing should end with.
            PenAppearance resolvedStroke = this.ResolveStroke( stroke, currPen );

            Pen newPen = null;

            BrushCache cache = this.caches[(int)ElementAnimation.None];

            if( duration != null )
            {
                // Joins the animator's running timeline if there is one. Otherwise it builds a
                // private group, which is started further down.
                CombinedTimeline group = this.GetAnimator().CurrentTimeline ?? new CombinedTimeline();

                // On completion, the temporary animated pen is swapped for the frozen cached pen
                // of the resolved stroke, or removed for a null stroke. This only happens if the
                // drawing still holds the temporary pen; a later change that replaced it keeps its
                // own pen.
                group.Completed += ( ( sender, e ) =>
                {
                    if( newPen != null && drawing.Pen == newPen )
                    {
                        if( resolvedStroke != null )
                        {
                            Pen cachedPen = cache.GetPen( resolvedStroke, true );
                            if( cachedPen != null )
                            {
                                drawing.Pen = cachedPen;
                            }
                        }
                        else
                        {
                            drawing.Pen = null;
                        }
                    }
                } );

                Color baseColor;
                double baseThickness;

                if( currPen != null )
                {
                    // The cast throws for pens whose brush is not a SolidColorBrush.
                    SolidColorBrush brush = (SolidColorBrush)currPen.Brush;
                    // Base values are read instead of animated ones. A pen made by an earlier call
                    // of this method has the target as its base, so a change during an animation
                    // starts from where that animation was heading.
                    baseColor = (Color)brush.GetAnimationBaseValue( SolidColorBrush.ColorProperty );
                    baseThickness = (double)currPen.GetAnimationBaseValue( Pen.ThicknessProperty );
                }
                else
                {
                    // With no current pen, the new pen starts at the target color and thickness 0,
                    // so it grows in. Its brush is requested with cache set to false, so it stays
                    // unfrozen and can be animated.
                    baseColor = WpfAnimatedCanvas.ToWpfColor( stroke.Color.Value );
                    baseThickness = 0;

                    newPen = new Pen( cache.GetSolidBrush( stroke.Color.Value, false ), baseThickness );
                }

                Duration time = new Duration( duration.Value );

                if( stroke != null )
                {
                    Color color = WpfAnimatedCanvas.ToWpfColor( stroke.Color.Value );
                    if( color != baseColor )
                    {
                        // A frozen pen cannot be animated, so the current pen is cloned. The
                        // clone's base values are set to the targets, and the animations run from
                        // the old values to them.
                        newPen = newPen ?? currPen.Clone();
                        ( (SolidColorBrush)newPen.Brush ).Color = color;

                        group.AddAnimation( newPen.Brush,
                            SolidColorBrush.ColorProperty,
                            new ColorAnimation( baseColor, color, time ) );
                    }

                    // For example, a red pen of thickness 1 changed to a blue stroke of width 3
                    // over 0.3 s gets a cloned pen with one ColorAnimation from red to blue and
                    // one DoubleAnimation from 1 to 3.
                    if( stroke.Width != null && baseThickness != stroke.Width )
                    {
                        newPen = newPen ?? currPen.Clone();
                        newPen.Thickness = stroke.Width.Value;

                        group.AddAnimation( newPen,
                            Pen.ThicknessProperty,
                            new DoubleAnimation( baseThickness, stroke.Width.Value, time ) );
                    }
                }
                else
                {
                    // A null stroke removes the pen by animating only its thickness to 0. currPen
                    // is not null here, because the case where both are null returned earlier.
                    newPen = newPen ?? currPen.Clone();
                    newPen.Thickness = 0;

                    group.AddAnimation( newPen,
                        Pen.ThicknessProperty,
                        new DoubleAnimation( baseThickness, 0, time ) );
                }

                if( newPen != null )
                {
                    drawing.Pen = newPen;
                    // A private group is started here. A group owned by the animator is left for
                    // the animator to start.
                    if( this.GetAnimator().CurrentTimeline == null )
                    {
                        group.BeginPendingAnimations();
                    }
                }
            }
            else
            {
                // Without a duration, the cached pen is set directly; a null resolved stroke
                // clears the pen.
                newPen = cache.GetPen( resolvedStroke, true );
                drawing.Pen = newPen;
            }

            return ( stroke == null ) ? null : ( newPen ?? drawing.Pen );
        }

        /// <summary>
        /// Moves a drawing's fill to fill, either at once or over duration. The drawing's brush
        /// must be a SolidColorBrush or a LinearGradientBrush with two stops. Its starting colors
        /// are base values, and a solid brush counts as two equal stops. Returns null for a null
        /// fill, otherwise the brush now on the drawing.
        /// </summary>
        private Brush AnimateBrush( GeometryDrawing drawing, FillAppearance fill, TimeSpan? duration )
        {
            Brush currBrush = drawing.Brush;

            LinearGradientBrush gradientBrush = currBrush as LinearGradientBrush;
            Color color;
            Color color2;
            if( gradientBrush != null )
            {
                GradientStopCollection gradientStops = gradientBrush.GradientStops;

                color = (Color)gradientStops[0].GetAnimationBaseValue( GradientStop.ColorProperty );
                color2 = (Color)gradientStops[1].GetAnimationBaseValue( GradientStop.ColorProperty );
            }
            else
            {
                SolidColorBrush brush = (SolidColorBrush)currBrush;
                color = (Color)brush.GetAnimationBaseValue( SolidColorBrush.ColorProperty );
                color2 = color;
            }

            // A fill that sets neither color keeps the current colors.
            FillAppearance targetFill = this.ResolveFill( fill, currBrush );

            CombinedTimeline group = null;
            Duration time = new Duration();

            if( duration != null )
            {
                group = this.GetAnimator().CurrentTimeline ?? new CombinedTimeline();
                time = new Duration( duration.Value );
            }

            Brush frozenBrush = null;
            Brush newBrush = null;
            BrushCache cache = this.caches[(int)ElementAnimation.None];

            // For a gradient target, a new uncached gradient is made only when at least one stop
            // changes. With a duration, each changed stop also gets a ColorAnimation towards its
            // target color.
            if( targetFill.FillStart != null && targetFill.FillEnd != null )
            {
                Color color3 = WpfAnimatedCanvas.ToWpfColor( targetFill.FillStart.Value );
                Color color4 = WpfAnimatedCanvas.ToWpfColor( targetFill.FillEnd.Value );

                if( color != color3 || color2 != color4 )
                {
                    LinearGradientBrush gradient = (LinearGradientBrush)cache.GetFillBrush( targetFill, false );

                    if( duration != null )
                    {
                        // A frozen brush cannot carry animations, so the frozen brush is
                        // remembered and an animatable copy is used until the timeline completes.
                        if( gradient.IsFrozen )
                        {
                            frozenBrush = gradient;
                            gradient = gradient.CloneCurrentValue();
                        }
                        if( color != color3 )
                        {
                            group.AddAnimation( gradient.GradientStops[0],
                                GradientStop.ColorProperty,
                                new ColorAnimation( color3, time ) );
                        }
                        if( color2 != color4 )
                        {
                            group.AddAnimation( gradient.GradientStops[1],
                                GradientStop.ColorProperty,
                                new ColorAnimation( color4, time ) );
                        }
                    }

                    newBrush = gradient;
                }
            }
            else
            {
                // For a single-color target, the color comes from FillStart, or else FillEnd. A
                // solid red brush moving to blue becomes a solid brush animating from red to blue.
                // A red-to-green gradient moving to blue keeps a gradient built from
                // CreateGradient, whose stops animate to blue.
                Color color5 = WpfAnimatedCanvas.ToWpfColor( ( targetFill.FillStart ?? targetFill.FillEnd ).Value );
                if( color5 != color || color5 != color2 )
                {
                    // A current gradient stays a gradient during the change, so its two stops can
                    // both move to the one target color.
                    if( color != color2 )
                    {
                        LinearGradientBrush gradient =
                            (LinearGradientBrush)cache.GetFillBrush(
                                targetFill.CreateGradient(), false );

                        if( duration != null )
                        {
                            if( gradient.IsFrozen )
                            {
                                frozenBrush = gradient;
                                gradient = gradient.CloneCurrentValue();
                            }
                            if( color != color5 )
                            {
                                group.AddAnimation( gradient.GradientStops[0],
                                    GradientStop.ColorProperty,
                                    new ColorAnimation( color5, time ) );
                            }
                            if( color2 != color5 )
                            {
                                group.AddAnimation( gradient.GradientStops[1],
                                    GradientStop.ColorProperty,
                                    new ColorAnimation( color5, time ) );
                            }
                        }

                        newBrush = gradient;
                    }
                    else
                    {
                        SolidColorBrush solid =
                            (SolidColorBrush)cache.GetFillBrush( targetFill, false );

                        if( duration != null )
                        {
                            if( solid.IsFrozen )
                            {
                                frozenBrush = solid;
                                solid = solid.Clone();
                            }
                            if( color != color5 )
                            {
                                group.AddAnimation( solid, SolidColorBrush.ColorProperty,
                                    new ColorAnimation( color, color5, time ) );
                            }
                        }

                        newBrush = solid;
                    }
                }
            }

            if( newBrush != null )
            {
                // The new brush is set at once; with a timeline, only its colors move over time.
                drawing.Brush = newBrush;

                if( group != null )
                {
                    // When the timeline completes, the original frozen brush is put back, provided
                    // nothing has replaced the copy in the meantime.
                    if( frozenBrush != null )
                    {
                        group.Completed += ( ( sender, e ) =>
                          {
                              if( drawing.Brush == newBrush )
                              {
                                  drawing.Brush = frozenBrush;
                              }
                          } );
                    }

                    if( this.GetAnimator().CurrentTimeline == null )
                    {
                        group.BeginPendingAnimations();
                    }
                }
            }

            // Uses the same return rule as AnimatePen.
            return ( fill == null ) ? null : ( newBrush ?? drawing.Brush );
        }

        /// <summary>
        /// Fills the unset parts of a stroke from the current pen, or from AnimatedCanvas.DefaultPenColor and
        /// thickness 1 when there is no pen. A stroke with neither part set is returned as is. For
        /// example, a stroke with only thickness 3 over a red pen of 1 becomes red at 3. It throws
        /// when the color must come from a pen whose brush is not a SolidColorBrush.
        /// </summary>
        private PenAppearance ResolveStroke( PenAppearance stroke, Pen currPen )
        {
            if( stroke == null )
            {
                return null;
            }

            if( stroke.Color != null || stroke.Width != null )
            {
                if( currPen != null )
                {
                    SolidColorBrush currBrush = null;

                    if( stroke.Color == null )
                    {
                        currBrush = currPen.Brush as SolidColorBrush;
                        if( currBrush == null )
                        {
                            throw new ArgumentException( "Only SolidColor pens can be used",
                                "currPen" );
                        }
                    }

                    return new PenAppearance(
                                    stroke.Color != null ? stroke.Color : WpfAnimatedCanvas.ToDrawingColor( currBrush.Color ),
                                    stroke.Width != null ? stroke.Width.Value : currPen.Thickness );
                }
                else
                {
                    return new PenAppearance(
                                    stroke.Color != null ? stroke.Color : AnimatedCanvas.DefaultPenColor,
                                    stroke.Width != null ? stroke.Width.Value : 1 );
                }
            }
            else
            {
                return stroke;
            }
        }

        /// <summary>
        /// A fill that sets neither color takes its colors from the current brush. A
        /// LinearGradientBrush supplies both stop colors; otherwise the solid color becomes
        /// FillStart, and the cast throws for other brush types. Any fill with at least one color
        /// set is returned unchanged.
        /// </summary>
        private FillAppearance ResolveFill( FillAppearance fill, Brush currBrush )
        {
            if( fill.FillStart == null && fill.FillEnd == null )
            {
                LinearGradientBrush lgBrush = currBrush as LinearGradientBrush;
                if( lgBrush != null )
                {
                    return new FillAppearance( WpfAnimatedCanvas.ToDrawingColor( lgBrush.GradientStops[0].Color ),
                                   WpfAnimatedCanvas.ToDrawingColor( lgBrush.GradientStops[1].Color ) );
                }
                else
                {
                    SolidColorBrush solidColor = (SolidColorBrush)currBrush;
                    return new FillAppearance( WpfAnimatedCanvas.ToDrawingColor( solidColor.Color ), null );
                }
            }
            else
            {
                return fill;
            }
        }

        /// <summary>
        /// Only the Italic and Bold flags of the style are mapped; other flags are ignored. A
        /// missing family falls back to DefaultFontName.
        /// </summary>
        private Typeface GetTypeface( TextAppearance style )
        {
            if( style != null )
            {
                System.Drawing.FontStyle fontStyle = style.FontStyle != null ? style.FontStyle.GetValueOrDefault() : 0;

                FontStyle italic = ( fontStyle & System.Drawing.FontStyle.Italic ) != 0 ? FontStyles.Italic : FontStyles.Normal;
                FontWeight weight = ( fontStyle & System.Drawing.FontStyle.Bold ) != 0 ? FontWeights.Bold : FontWeights.Normal;

                return new Typeface( new FontFamily( style.FontFamily ?? AnimatedCanvas.DefaultFontName ), italic, weight,
                  FontStretches.Normal );
            }
            else
            {
                return WpfAnimatedCanvas.DefaultTypeface;
            }
        }


        #region Static helpers
        internal static Point ToWpfPoint( PointD point )
        {
            return new Point( point.X, point.Y );
        }

        internal static PointD ToPointD( Point point )
        {
            return new PointD( point.X, point.Y );
        }

        /// <summary>
        /// An empty rectangle maps to Rect.Empty instead of going through the constructor.
        /// ToRectangleD does the reverse, so an empty rectangle survives a round trip.
        /// </summary>
        internal static Rect ToWpfRect( RectangleD rect )
        {
            if( rect.IsEmpty )
            {
                return Rect.Empty;
            }

            return new Rect( rect.X, rect.Y, rect.Width, rect.Height );
        }

        internal static RectangleD ToRectangleD( Rect rect )
        {
            if( rect.IsEmpty )
            {
                return RectangleD.Empty;
            }

            return new RectangleD( rect.X, rect.Y, rect.Width, rect.Height );
        }

        /// <summary>
        /// The channels are copied one by one, so alpha is kept in both directions.
        /// </summary>
        internal static Color ToWpfColor( System.Drawing.Color color )
        {
            return Color.FromArgb( color.A, color.R, color.G, color.B );
        }

        internal static System.Drawing.Color ToDrawingColor( Color color )
        {
            return System.Drawing.Color.FromArgb( color.A, color.R, color.G, color.B );
        }
        #endregion

        private sealed partial class BrushCache
        {
            /// <summary>
            /// Makes pens and brushes for one ElementAnimation mode and keeps them per appearance
            /// in dictionaries. A stored object is returned whenever its key matches. Otherwise a
            /// new one is made. With cache set to true it is stored, and in None mode frozen. With
            /// cache set to false it is neither stored nor frozen. In FadeIn and FadeOut, each new
            /// brush gets an alpha or opacity animation added to timelines with this duration.
            /// </summary>
            internal BrushCache( ElementAnimation mode, TimeSpan duration, CombinedTimeline timelines )
            {
                this.mode = mode;
                this.timelines = timelines;

                this.duration = new Duration( duration );
            }


            internal Pen GetPen( PenAppearance stroke, bool cache )
            {
                if( stroke == null )
                {
                    return null;
                }

                // Keys are PenAppearance objects, compared by that type's own equality.
                if( !this.pens.TryGetValue( stroke, out Pen pen ) )
                {
                    var color = stroke.Color;
                    SolidColorBrush brush = this.GetSolidBrush(
                        color != null ? color.GetValueOrDefault() : AnimatedCanvas.DefaultPenColor, cache );

                    var thickness = stroke.Width;
                    // A missing color uses DefaultPenColor and a missing width uses 1.
                    pen = new Pen( brush, thickness != null ? thickness.GetValueOrDefault() : 1 );

                    if( cache )
                    {
                        // Fade-mode pens stay unfrozen because their brush carries an animation.
                        if( this.mode == ElementAnimation.None )
                        {
                            pen.Freeze();
                        }
                        this.pens.Add( stroke, pen );
                    }
                }
                return pen;
            }

            internal SolidColorBrush GetSolidBrush( System.Drawing.Color color, bool cache )
            {
                if( !this.solidBrushes.TryGetValue( color, out SolidColorBrush brush ) )
                {
                    Color mediaColor = Color.FromArgb( color.A, color.R, color.G, color.B );

                    // For example, the color (200, 10, 20, 30) in FadeIn gets a base value of
                    // (200, 10, 20, 30) and animates up from alpha 0. In FadeOut, the base has
                    // alpha 0 and the animation runs down from alpha 200. Either way, the base
                    // already holds the end state.
                    if( this.mode != ElementAnimation.None )
                    {
                        Color fromColor, toColor;

                        if( this.mode == ElementAnimation.FadeIn )
                        {
                            fromColor = Color.FromArgb( 0, mediaColor.R, mediaColor.G, mediaColor.B );
                            toColor = Color.FromArgb( mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B );
                        }
                        else
                        {
                            fromColor = Color.FromArgb( mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B );
                            toColor = Color.FromArgb( 0, mediaColor.R, mediaColor.G, mediaColor.B );
                        }

                        brush = new SolidColorBrush( toColor );
                        // timelines is null for the None cache, which never reaches this branch.
                        this.timelines.AddAnimation( brush,
                            SolidColorBrush.ColorProperty,
                            new ColorAnimation( fromColor, toColor, this.duration ) );
                    }
                    else
                    {
                        brush = new SolidColorBrush( mediaColor );
                    }

                    if( cache )
                    {
                        if( this.mode == ElementAnimation.None )
                        {
                            brush.Freeze();
                        }
                        this.solidBrushes.Add( color, brush );
                    }
                }
                return brush;
            }

            /// <summary>
            /// The Viewbox is set in absolute units to the whole image, so ImageElement can read
            /// the image's natural size back from it. FadeIn animates Opacity from 0 to 1 over the
            /// default base of 1. FadeOut sets the base to 0 and animates down from 1.
            /// </summary>
            internal ImageBrush GetImageBrush( ImageSource source, bool cache )
            {
                if( !this.imageBrushes.TryGetValue( source, out ImageBrush brush ) )
                {
                    brush = new ImageBrush( source );
                    brush.Viewbox = new Rect( 0, 0, source.Width, source.Height );
                    brush.ViewboxUnits = BrushMappingMode.Absolute;

                    if( this.mode != ElementAnimation.None )
                    {
                        if( this.mode == ElementAnimation.FadeIn )
                        {
                            this.timelines.AddAnimation( brush, Brush.OpacityProperty,
                                new DoubleAnimation( 0.0, 1.0, this.duration ) );
                        }
                        else
                        {
                            brush.Opacity = 0;
                            this.timelines.AddAnimation( brush, Brush.OpacityProperty,
                                new DoubleAnimation( 1.0, 0.0, this.duration ) );
                        }
                    }

                    if( cache )
                    {
                        if( this.mode == ElementAnimation.None )
                        {
                            brush.Freeze();
                        }
                        this.imageBrushes.Add( source, brush );
                    }
                }
                return brush;
            }

            /// <summary>
            /// Two colors give a vertical gradient from the first to the second; one color gives
            /// a solid brush. In the fade modes both stops fade like GetSolidBrush colors.
            /// </summary>
            internal Brush GetFillBrush( FillAppearance fill, bool cache )
            {
                if( fill == null )
                {
                    return null;
                }

                // A fill with one color gets a solid brush through GetSolidBrush and shares its
                // dictionary. A fill with no colors gets a solid brush of DefaultPenColor.
                if( fill.FillStart == null || fill.FillEnd == null )
                {
                    return this.GetSolidBrush( fill.FillStart ?? fill.FillEnd ?? AnimatedCanvas.DefaultPenColor, cache );
                }

                if( !this.gradientBrushes.TryGetValue( fill, out LinearGradientBrush brush ) )
                {
                    // An angle of 90 degrees runs the gradient from top to bottom.
                    brush = new LinearGradientBrush( WpfAnimatedCanvas.ToWpfColor( fill.FillStart.Value ), WpfAnimatedCanvas.ToWpfColor( fill.FillEnd.Value ), 90 );
                    if( this.mode != ElementAnimation.None )
                    {
                        // As in GetSolidBrush, the alpha runs from 0 (FadeIn) or to 0 (FadeOut),
                        // and the base value is the end color.
                        bool fadeIn = this.mode == ElementAnimation.FadeIn;
                        foreach( GradientStop stop in brush.GradientStops )
                        {
                            Color color = stop.Color;
                            Color clear = Color.FromArgb( 0, color.R, color.G, color.B );
                            stop.Color = fadeIn ? color : clear;
                            this.timelines.AddAnimation( stop, GradientStop.ColorProperty,
                                new ColorAnimation( fadeIn ? clear : color, fadeIn ? color : clear, this.duration ) );
                        }
                    }

                    if( cache )
                    {
                        if( this.mode == ElementAnimation.None )
                        {
                            brush.Freeze();
                        }
                        this.gradientBrushes.Add( fill, brush );
                    }
                }
                return brush;
            }

            private Dictionary<PenAppearance, Pen> pens = new Dictionary<PenAppearance, Pen>();
            private Dictionary<FillAppearance, LinearGradientBrush> gradientBrushes = new Dictionary<FillAppearance, LinearGradientBrush>();
            private Dictionary<System.Drawing.Color, SolidColorBrush> solidBrushes = new Dictionary<System.Drawing.Color, SolidColorBrush>();

            private Dictionary<ImageSource, ImageBrush> imageBrushes = new Dictionary<ImageSource, ImageBrush>();

            private ElementAnimation mode;
            /// <summary>
            /// The constructor always overwrites this initial one second.
            /// </summary>
            private Duration duration = new Duration( TimeSpan.FromSeconds( 1.0 ) );
            private CombinedTimeline timelines;
        }

        /// <summary>
        /// With a null resolver, every image is unresolved.
        /// </summary>
        private IWpfImageResolver imageProvider;

        /// <summary>
        /// Indexed by (int)ElementAnimation, as set up in the constructor.
        /// </summary>
        private BrushCache[] caches;

        /// <summary>
        /// The selection rectangle in canvas units, or null when nothing is selected.
        /// </summary>
        private RectangleGeometry selectionGeometry;
        /// <summary>
        /// panTransform holds −center, scaleTransform holds the zoom and offsetTransform holds the
        /// container offset. The scale and pan values can be mid-animation.
        /// </summary>
        private ScaleTransform scaleTransform;
        private TransformGroup transformGroup;
        /// <summary>
        /// currentCenter and targetZoom are the targets and are set at once by SetTransformCore,
        /// while the transforms may still be animating towards them.
        /// </summary>
        private PointD currentCenter;
        private TranslateTransform panTransform;
        private TranslateTransform offsetTransform;
        private double targetZoom;

        /// <summary>
        /// The getter negates the live pan transform, which equals Origin whenever no pan animation
        /// is running. The setter rejects non-finite coordinates and moves the center without
        /// animation, keeping the target zoom.
        /// </summary>
        public PointD ViewOffset
        {
            get
            {
                return new PointD( -this.panTransform.X, -this.panTransform.Y );
            }
            set
            {
                if( double.IsNaN( value.X ) || double.IsInfinity( value.X ) )
                {
                    throw new ArgumentException();
                }

                if( double.IsNaN( value.Y ) || double.IsInfinity( value.Y ) )
                {
                    throw new ArgumentException();
                }

                this.SetTransform( this.TargetZoomFactor, value, true, TimeSpan.Zero );
            }
        }

        public override PointD Origin
        {
            get
            {
                return this.currentCenter;
            }
        }

        /// <summary>
        /// The live value; during an animated zoom it lags behind TargetZoomFactor.
        /// </summary>
        internal double CurrentScale
        {
            get
            {
                return this.scaleTransform.ScaleX;
            }
        }

        public override double TargetZoomFactor
        {
            get
            {
                return this.targetZoom;
            }
        }

        private BrushCache NormalCache
        {
            get
            {
                return this.caches[0];
            }
        }

        private BrushCache GetCache( ElementAnimation mode )
        {
            return this.caches[(int)mode];
        }

        /// <summary>
        /// The initial view has zoom 1 and center (50, 50). By the formula at ToContainer, the
        /// canvas point (50, 50) appears at the container's effective top-left corner.
        /// </summary>
        private void InitializeTransforms()
        {
            this.targetZoom = 1;
            this.currentCenter = new PointD( 50, 50 );

            this.scaleTransform = new ScaleTransform( this.targetZoom, this.targetZoom );
            this.panTransform = new TranslateTransform( -this.currentCenter.X, -this.currentCenter.Y );

            RectangleD rect = this.GetHost().EffectiveContainerBounds;
            this.offsetTransform = new TranslateTransform( rect.X, rect.Y );

            this.transformGroup = new TransformGroup();
            this.transformGroup.Children.Add( this.panTransform );
            // The order fixes the formula at ToContainer. With pan after scale, the pan would move
            // by container units instead of canvas units.
            this.transformGroup.Children.Add( this.scaleTransform );
            this.transformGroup.Children.Add( this.offsetTransform );

            // A change to any member transform raises OnTransformChanged.
            this.transformGroup.Changed += this.OnTransformChanged;

            // The host gets this group object itself, so later changes to its member transforms
            // reach the host.
            this.GetHost().Transform = this.transformGroup;
        }

        private void OnTransformChanged( object sender, EventArgs e )
        {
            this.OnTransformChanged( EventArgs.Empty );
        }

        /// <summary>
        /// Validates zoom and center both before and after AdjustVisibleBounds, because that call
        /// takes both by ref and may rewrite them. It records the new targets. With time above zero
        /// it adds animations on the current timeline; otherwise it stops the animator and sets the
        /// values at once. The target-zoom event is raised when the zoom changed, and the transform
        /// event when the center changed.
        /// </summary>
        protected override void SetTransformCore( double zoom, PointD center, bool willRedraw, TimeSpan time )
        {
            bool scaleChanged = false;
            bool panningChanged = false;
            if( double.IsNaN( center.X ) || double.IsInfinity( center.X ) )
            {
                throw new ArgumentException();
            }
            if( double.IsNaN( center.Y ) || double.IsInfinity( center.Y ) )
            {
                throw new ArgumentException();
            }
            if( double.IsNaN( zoom ) || double.IsInfinity( zoom ) || zoom == 0.0 )
            {
                throw new ArgumentException();
            }

            if( willRedraw )
            {
                this.AdjustVisibleBounds( ref zoom, RectangleD.Empty, ref center );
            }

            if( double.IsNaN( center.X ) || double.IsInfinity( center.X ) )
            {
                throw new ArgumentException();
            }
            if( double.IsNaN( center.Y ) || double.IsInfinity( center.Y ) )
            {
                throw new ArgumentException();
            }
            if( double.IsNaN( zoom ) || double.IsInfinity( zoom ) || zoom == 0.0 )
            {
                throw new ArgumentException();
            }

            if( this.targetZoom != zoom )
            {
                this.targetZoom = zoom;
                scaleChanged = true;
            }

            if( this.currentCenter != center )
            {
                this.currentCenter = center;
                panningChanged = true;
            }

            if( scaleChanged || panningChanged )
            {
                // The animated path needs the animator's current timeline. Each animation has only
                // a To value, so it starts from wherever the transform is now, even during another
                // animation.
                if( time.Ticks > 0 )
                {
                    CombinedTimeline group = this.GetAnimator().CurrentTimeline;

                    group.AddAnimation( this.panTransform,
                        TranslateTransform.XProperty,
                        new DoubleAnimation( -center.X, new Duration( time ) ) );

                    group.AddAnimation( this.panTransform,
                        TranslateTransform.YProperty,
                        new DoubleAnimation( -center.Y, new Duration( time ) ) );

                    group.AddAnimation( this.scaleTransform,
                        ScaleTransform.ScaleXProperty,
                        new DoubleAnimation( zoom, new Duration( time ) ) );

                    group.AddAnimation( this.scaleTransform,
                        ScaleTransform.ScaleYProperty,
                        new DoubleAnimation( zoom, new Duration( time ) ) );

                    // When the timeline ends, the targets become base values and the animations
                    // are removed. The transforms keep the final values, and later animations
                    // start from plain values.
                    this.AddAnimationFinishedCallback( () =>
                    {
                        this.scaleTransform.ScaleX = zoom;
                        this.scaleTransform.ScaleY = zoom;
                        this.scaleTransform.BeginAnimation( ScaleTransform.ScaleXProperty, null );
                        this.scaleTransform.BeginAnimation( ScaleTransform.ScaleYProperty, null );

                        this.panTransform.X = -center.X;
                        this.panTransform.Y = -center.Y;
                        this.panTransform.BeginAnimation( TranslateTransform.XProperty, null );
                        this.panTransform.BeginAnimation( TranslateTransform.YProperty, null );
                    } );
                }
                else
                {
                    // Stops any running animation first so that it cannot overwrite the jump.
                    this.GetAnimator().StopAnimation();

                    this.scaleTransform.ScaleX = zoom;
                    this.scaleTransform.ScaleY = zoom;
                    this.panTransform.X = -center.X;
                    this.panTransform.Y = -center.Y;

                    // Removing the clocks makes the base values just set into the effective ones.
                    this.scaleTransform.ApplyAnimationClock( ScaleTransform.ScaleXProperty, null );
                    this.scaleTransform.ApplyAnimationClock( ScaleTransform.ScaleYProperty, null );
                    this.panTransform.ApplyAnimationClock( TranslateTransform.XProperty, null );
                    this.panTransform.ApplyAnimationClock( TranslateTransform.YProperty, null );
                }
            }

            if( scaleChanged )
            {
                this.OnTargetZoomFactorChanged( EventArgs.Empty );
            }
            if( panningChanged )
            {
                this.OnTransformChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// The DispatcherTimer ticks on the dispatcher of the thread that creates it.
        /// </summary>
        public override ICanvasTimer CreateTimer( TimeSpan interval, EventHandler handler )
        {
            return new TimerWrapper( interval, handler );
        }

        public override MagnifierStyle PreferredMagnifier
        {
            get
            {
                // RenderCapability.Tier keeps the rendering tier in its high word, so values below
                // 2 << 16 are tiers 0 and 1. Those tiers get the magnifying glass; tier 2 gets the
                // balloon.
                if( RenderCapability.Tier < ( 2 << 16 ) )
                {
                    return MagnifierStyle.MagnifyingGlass;
                }
                return MagnifierStyle.Balloon;
            }
        }

        /// <summary>
        /// Adapts a DispatcherTimer to ICanvasTimer. The handler passed to the constructor is
        /// attached at once, and the Tick event adds or removes further handlers on the same timer.
        /// </summary>
        private sealed class TimerWrapper : ICanvasTimer
        {
            internal TimerWrapper( TimeSpan interval, EventHandler handler )
            {
                this.timer = new DispatcherTimer();
                this.timer.Interval = interval;
                this.timer.Tick += handler;
            }

            public void Start()
            {
                this.timer.Start();
            }

            public void Stop()
            {
                this.timer.Stop();
            }

            public TimeSpan Interval
            {
                get { return this.timer.Interval; }
                set { this.timer.Interval = value; }
            }

            public event EventHandler Tick
            {
                add { this.timer.Tick += value; }
                remove { this.timer.Tick -= value; }
            }

            /// <summary>
            /// After Dispose the wrapper no longer holds a timer, so it must not be used again.
            /// </summary>
            public void Dispose()
            {
                this.timer.Stop();
                this.timer = null;
            }

            private DispatcherTimer timer;
        }

        /// <summary>
        /// A polyline through canvas points, with an optional border outline and arrow heads.
        /// ApplyStyle chooses pens and brushes at creation, or when the style is changed before the
        /// first prepare. PrepareRender builds the geometry and drawings, and RenderCore draws them
        /// in layers. After preparation, ChangeAppearance and ChangePenAppearance animate the
        /// existing drawings through the owner's AnimatePen and AnimateBrush.
        /// </summary>
        private sealed class PolylineShape : ArrowPolylineElement, IHitTestable
        {
            internal PolylineShape( AnimatedCanvas owner, ElementAnimation mode, LineAppearance data, int[] indices )
                : base( owner, mode, indices )
            {
                this.ApplyStyle( this.GetOwner().GetCache( mode ), data );
            }

            private void ApplyStyle( BrushCache cache, LineAppearance data )
            {
                PenAppearance outlineStroke = null;
                PenAppearance lineStroke;
                double? width = data.Width;
                // A line with a width is drawn in data.Color and may get a border. A line without
                // a width is drawn with data.Stroke itself and gets no border.
                double lineWidth = width.HasValue ? width.GetValueOrDefault() : 0;
                if( lineWidth > 0 )
                {
                    lineStroke = new PenAppearance( data.Color, lineWidth );
                    if( data.Stroke != null )
                    {
                        double? borderWidth = data.Stroke.Width;
                        double border = borderWidth.HasValue ? borderWidth.GetValueOrDefault() : 1;
                        System.Drawing.Color? borderColor = data.Stroke.Color;
                        // The border is a wider pen drawn under the line. A width of 3 with a
                        // border of 1 gives an outline pen 5 wide, which leaves 1 unit of border
                        // on each side.
                        outlineStroke = new PenAppearance( borderColor ?? data.Color, border * 2 + lineWidth );
                    }
                }
                else
                {
                    lineStroke = data.Stroke;
                }

                this.linePen = cache.GetPen( lineStroke, true );
                this.outlinePen = cache.GetPen( outlineStroke, true );

                if( data.SourceArrow != null )
                {
                    this.startArrow = data.SourceArrow.GetArrowData( CanvasArrowType.Delta, 4, 4 );
                    this.startArrowPen = cache.GetPen( GetArrowStroke( data.SourceArrow, data.Stroke ), true );
                    this.startArrowBrush = cache.GetFillBrush( GetArrowFill( data.SourceArrow, data.Color ), true );
                }

                if( data.TargetArrow != null )
                {
                    this.endArrow = data.TargetArrow.GetArrowData( CanvasArrowType.Delta, 4, 4 );
                    this.endArrowPen = cache.GetPen( GetArrowStroke( data.TargetArrow, data.Stroke ), true );
                    this.endArrowBrush = cache.GetFillBrush( GetArrowFill( data.TargetArrow, data.Color ), true );
                }
            }

            /// <summary>
            /// Uses the arrow's own fill when it sets a color, or when the line has no color. A
            /// fill with no colors takes the line color. An arrow without a fill gets no brush.
            /// </summary>
            private static FillAppearance GetArrowFill( ArrowAppearance arrow, System.Drawing.Color? lineColor )
            {
                FillAppearance fill = arrow.ArrowFill;
                if( fill != null )
                {
                    if( fill.FillStart.HasValue || fill.FillEnd.HasValue || !lineColor.HasValue )
                    {
                        return fill;
                    }
                    return new FillAppearance( lineColor );
                }
                return null;
            }

            /// <summary>
            /// Fills the missing width and color of the arrow outline from the line stroke, then
            /// from 1 and DefaultPenColor, and doubles the width. For a filled arrow, RenderCore
            /// draws the fill over the outline and hides the inner half of the stroke, so about the
            /// given width stays visible.
            /// </summary>
            private static PenAppearance GetArrowStroke( ArrowAppearance arrow, PenAppearance lineStroke )
            {
                if( arrow == null )
                {
                    return null;
                }

                PenAppearance stroke = arrow.ArrowOutline;
                if( stroke == null )
                {
                    return null;
                }

                double? width = stroke.Width;
                System.Drawing.Color? color = stroke.Color;

                if( lineStroke != null )
                {
                    // For example, an arrow outline without a width on a line stroke of width 1.5
                    // takes 1.5, which is doubled to 3.
                    width = width ?? ( lineStroke.Width ?? 1 );
                    color = color ?? ( lineStroke.Color ?? AnimatedCanvas.DefaultPenColor );
                }
                else
                {
                    width = width ?? 1;
                    color = color ?? AnimatedCanvas.DefaultPenColor;
                }

                width = width * 2;
                return new PenAppearance( color, width );
            }

            public WpfAnimatedCanvas GetOwner()
            {
                return (WpfAnimatedCanvas)this.Canvas;
            }

            protected override void PrepareRender()
            {
                this.geometry = new StreamGeometry();
                int[] indices = this.GetPointIds();
                List<PointD> points = new List<PointD>();
                PointD last = this.GetOwner().GetPoint( indices[0] );
                points.Add( last );
                // Consecutive points that are equal within EqualsDelta are dropped, so neither the
                // arrow direction nor the shortening sees a zero-length segment.
                for( int i = 1; i < indices.Length; i++ )
                {
                    PointD point = this.GetOwner().GetPoint( indices[i] );
                    if( !AnimatedCanvas.EqualsDelta( last, point ) )
                    {
                        last = point;
                        points.Add( last );
                    }
                }

                // With fewer than two distinct points, nothing is built and any drawings from an
                // earlier call stay as they were.
                if( points.Count < 2 )
                {
                    return;
                }

                PointD startTip = PointD.Empty;
                PointD startBase = PointD.Empty;
                PointD endTip = PointD.Empty;
                PointD endBase = PointD.Empty;

                if( this.startArrow != null )
                {
                    PointD next = points[1];
                    PointD first = points[0];
                    // The arrow head uses the original endpoint as its tip and the neighbouring
                    // point for direction; only the line itself is shortened.
                    startTip = first;
                    startBase = next;
                    // Shortening by half the arrow length makes the line end inside the head
                    // instead of at the tip.
                    ShortenEndpoint( this.startArrow.Length / 2, next, ref first );
                    points[0] = first;
                }

                if( this.endArrow != null )
                {
                    PointD previous = points[points.Count - 2];
                    PointD final = points[points.Count - 1];
                    endTip = final;
                    endBase = previous;
                    ShortenEndpoint( this.endArrow.Length / 2, previous, ref final );
                    points[points.Count - 1] = final;
                }

                using( StreamGeometryContext ctx = this.geometry.Open() )
                {
                    // The figure is open and unfilled, and its segments are stroked.
                    ctx.BeginFigure( WpfAnimatedCanvas.ToWpfPoint( points[0] ), false, false );
                    Point[] rest = new Point[points.Count - 1];
                    for( int i = 0; i < rest.Length; i++ )
                    {
                        rest[i] = WpfAnimatedCanvas.ToWpfPoint( points[i + 1] );
                    }
                    ctx.PolyLineTo( rest, true, false );
                }

                // Both drawings exist after every successful prepare, even without a pen, so
                // ChangeAppearance can later give them a pen and geometry.
                this.outlineDrawing = new GeometryDrawing();
                this.lineDrawing = new GeometryDrawing();

                if( this.outlinePen != null )
                {
                    this.outlineDrawing.Pen = this.outlinePen;
                    this.outlineDrawing.Geometry = this.geometry;
                }

                if( this.linePen != null )
                {
                    this.lineDrawing.Pen = this.linePen;
                    this.lineDrawing.Geometry = this.geometry;
                }

                if( this.startArrow != null )
                {
                    if( this.startArrowPen != null || this.startArrowBrush != null )
                    {
                        StreamGeometry arrowGeometry = new StreamGeometry();
                        using( StreamGeometryContext ctx = arrowGeometry.Open() )
                        {
                            this.AddArrowFigure( startTip, startBase, this.startArrow, ctx );
                        }
                        // The fill and the outline are separate drawings of the same geometry, so
                        // RenderCore can put other layers between them.
                        this.startArrowFill = new GeometryDrawing( this.startArrowBrush, null, arrowGeometry );
                        this.startArrowOutline = new GeometryDrawing( null, this.startArrowPen, arrowGeometry );
                    }
                }

                if( this.endArrow != null )
                {
                    if( this.endArrowPen != null || this.endArrowBrush != null )
                    {
                        StreamGeometry arrowGeometry = new StreamGeometry();
                        using( StreamGeometryContext ctx = arrowGeometry.Open() )
                        {
                            this.AddArrowFigure( endTip, endBase, this.endArrow, ctx );
                        }
                        this.endArrowFill = new GeometryDrawing( this.endArrowBrush, null, arrowGeometry );
                        this.endArrowOutline = new GeometryDrawing( null, this.endArrowPen, arrowGeometry );
                    }
                }
            }

            /// <summary>
            /// The draw order is arrow outlines, line outline, arrow fills, line. The arrow fills
            /// cover the inner half of the doubled arrow strokes, and the line covers the middle of
            /// its outline.
            /// </summary>
            protected override void RenderCore( object context )
            {
                DrawingContext dc = (DrawingContext)context;
                if( this.startArrowOutline != null )
                {
                    dc.DrawDrawing( this.startArrowOutline );
                }
                if( this.endArrowOutline != null )
                {
                    dc.DrawDrawing( this.endArrowOutline );
                }
                if( this.outlineDrawing != null )
                {
                    dc.DrawDrawing( this.outlineDrawing );
                }
                if( this.startArrowFill != null )
                {
                    dc.DrawDrawing( this.startArrowFill );
                }
                if( this.endArrowFill != null )
                {
                    dc.DrawDrawing( this.endArrowFill );
                }
                if( this.lineDrawing != null )
                {
                    dc.DrawDrawing( this.lineDrawing );
                }
            }

            private void AddArrowFigure( PointD tip, PointD from, ArrowAppearance.Data arrow, StreamGeometryContext ctx )
            {
                PointD[] points = ArrowElement.GetRotatedArrowPoints( tip, tip, from, arrow );
                CanvasArrowType kind = arrow.Type;
                // Whether the figure is closed and filled depends on the arrow kind.
                ctx.BeginFigure( WpfAnimatedCanvas.ToWpfPoint( points[0] ), ArrowElement.IsClosed( kind ), ArrowElement.IsFilled( kind ) );
                Point[] rest = new Point[points.Length - 1];
                for( int i = 0; i < rest.Length; i++ )
                {
                    rest[i] = WpfAnimatedCanvas.ToWpfPoint( points[i + 1] );
                }
                ctx.PolyLineTo( rest, true, false );
            }

            /// <summary>
            /// Moves end towards from by distance, never past from. With from (0, 0), end (10, 0)
            /// and distance 2, the length is 10, the factor is 0.8 and end becomes (8, 0). A
            /// distance of 12 gives factor 0, so end equals from.
            /// </summary>
            internal static void ShortenEndpoint( double distance, PointD from, ref PointD end )
            {
                double dx = end.X - from.X;
                double dy = end.Y - from.Y;
                double length = Math.Sqrt( dx * dx + dy * dy );
                double shortened = Math.Max( 0, length - distance );
                double factor = shortened / length;
                end = new PointD( from.X + dx * factor, from.Y + dy * factor );
            }

            /// <summary>
            /// Before the first prepare, only the stored pen changes; it is taken uncached, so it
            /// is not frozen. After the first prepare, the outline drawing's pen is animated
            /// instead.
            /// </summary>
            public override void ChangePenAppearance( PenAppearance stroke, TimeSpan? duration )
            {
                if( this.outlineDrawing != null )
                {
                    this.outlinePen = this.GetOwner().AnimatePen( this.outlineDrawing, stroke, duration );
                    return;
                }
                this.outlinePen = this.GetOwner().caches[(int)ElementAnimation.None].GetPen( stroke, false );
            }

            /// <summary>
            /// Before the first prepare, this just restyles through ApplyStyle with the normal
            /// cache and reports false. After it, the pens are recomputed as in ApplyStyle and
            /// animated on the existing drawings. Returns true when a new arrow outline drawing had
            /// to be created.
            /// </summary>
            public override bool ChangeAppearance( LineAppearance data, TimeSpan? duration )
            {
                WpfAnimatedCanvas owner = this.GetOwner();
                BrushCache cache = owner.caches[(int)ElementAnimation.None];
                if( this.outlineDrawing == null )
                {
                    this.ApplyStyle( cache, data );
                    return false;
                }

                bool drawingAdded = false;
                PenAppearance outlineStroke = null;
                PenAppearance lineStroke;
                double? width = data.Width;
                double lineWidth = width.HasValue ? width.GetValueOrDefault() : 0;
                if( lineWidth > 0 )
                {
                    lineStroke = new PenAppearance( data.Color, lineWidth );
                    if( data.Stroke != null )
                    {
                        double? borderWidth = data.Stroke.Width;
                        double border = borderWidth.HasValue ? borderWidth.GetValueOrDefault() : 1;
                        System.Drawing.Color? borderColor = data.Stroke.Color;
                        outlineStroke = new PenAppearance( borderColor ?? data.Color, border * 2 + lineWidth );
                    }
                }
                else
                {
                    lineStroke = data.Stroke;
                }

                // A drawing prepared without a pen has no geometry, so the geometry is attached
                // before it can receive one.
                if( outlineStroke != null )
                {
                    this.outlineDrawing.Geometry = this.geometry;
                }
                // A null stroke animates the existing pen away.
                owner.AnimatePen( this.outlineDrawing, outlineStroke, duration );

                if( lineStroke != null )
                {
                    this.lineDrawing.Geometry = this.geometry;
                }
                owner.AnimatePen( this.lineDrawing, lineStroke, duration );

                // Arrow heads are only updated when their fill drawing exists; a head with no
                // drawing from the last prepare is not created here.
                if( data.SourceArrow != null && this.startArrowFill != null )
                {
                    PenAppearance arrowStroke = GetArrowStroke( data.SourceArrow, data.Stroke );
                    if( arrowStroke != null )
                    {
                        if( this.startArrowOutline == null )
                        {
                            this.startArrowOutline = new GeometryDrawing( null, null, this.startArrowFill.Geometry );
                            drawingAdded = true;
                        }
                        owner.AnimatePen( this.startArrowOutline, arrowStroke, duration );
                    }
                    else if( this.startArrowOutline != null )
                    {
                        owner.AnimatePen( this.startArrowOutline, null, duration );
                    }
                    owner.AnimateBrush( this.startArrowFill, GetArrowFill( data.SourceArrow, data.Color ), duration );
                }

                if( data.TargetArrow != null && this.endArrowFill != null )
                {
                    PenAppearance arrowStroke = GetArrowStroke( data.TargetArrow, data.Stroke );
                    if( arrowStroke != null )
                    {
                        if( this.endArrowOutline == null )
                        {
                            this.endArrowOutline = new GeometryDrawing( null, null, this.endArrowFill.Geometry );
                            drawingAdded = true;
                        }
                        owner.AnimatePen( this.endArrowOutline, arrowStroke, duration );
                    }
                    else if( this.endArrowOutline != null )
                    {
                        owner.AnimatePen( this.endArrowOutline, null, duration );
                    }
                    owner.AnimateBrush( this.endArrowFill, GetArrowFill( data.TargetArrow, data.Color ), duration );
                }

                return drawingAdded;
            }

            /// <summary>
            /// Only the main line is tested; the outline and the arrows do not count.
            /// </summary>
            public bool HitTest( Geometry hitGeometry )
            {
                return this.GetOwner().HitTestDrawing( this.lineDrawing, hitGeometry );
            }

            private Pen outlinePen;
            private Pen linePen;
            private Pen endArrowPen;
            private Pen startArrowPen;
            private Brush startArrowBrush;
            private Brush endArrowBrush;
            private ArrowAppearance.Data startArrow;
            private ArrowAppearance.Data endArrow;
            private StreamGeometry geometry;
            private GeometryDrawing outlineDrawing;
            private GeometryDrawing lineDrawing;
            private GeometryDrawing startArrowFill;
            private GeometryDrawing startArrowOutline;
            private GeometryDrawing endArrowFill;
            private GeometryDrawing endArrowOutline;
        }

        /// <summary>
        /// A single stroked polyline with no arrows. Its drawing is null when there are fewer than
        /// two distinct points, and RenderCore and HitTest both allow for that.
        /// </summary>
        private sealed class PolylineOutline : PolylineElement, IHitTestable
        {
            internal PolylineOutline( AnimatedCanvas owner, ElementAnimation mode, Pen pen, int[] indices )
                : base( owner, mode, indices )
            {
                this.pen = pen;
            }

            public WpfAnimatedCanvas GetOwner()
            {
                return (WpfAnimatedCanvas)this.Canvas;
            }

            protected override void PrepareRender()
            {
                int[] indices = this.GetPointIds();
                List<PointD> points = new List<PointD>();
                PointD last = this.GetOwner().GetPoint( indices[0] );
                points.Add( last );
                for( int i = 1; i < indices.Length; i++ )
                {
                    PointD point = this.GetOwner().GetPoint( indices[i] );
                    if( !AnimatedCanvas.EqualsDelta( last, point ) )
                    {
                        last = point;
                        points.Add( last );
                    }
                }

                if( points.Count >= 2 )
                {
                    StreamGeometry geometry = new StreamGeometry();
                    using( StreamGeometryContext ctx = geometry.Open() )
                    {
                        ctx.BeginFigure( WpfAnimatedCanvas.ToWpfPoint( points[0] ), false, false );
                        Point[] rest = new Point[points.Count - 1];
                        for( int i = 0; i < rest.Length; i++ )
                        {
                            rest[i] = WpfAnimatedCanvas.ToWpfPoint( points[i + 1] );
                        }
                        ctx.PolyLineTo( rest, true, false );
                    }
                    this.drawing = new GeometryDrawing( null, this.pen, geometry );
                    return;
                }

                this.drawing = null;
            }

            protected override void RenderCore( object context )
            {
                if( this.drawing != null )
                {
                    DrawingContext dc = (DrawingContext)context;
                    dc.DrawDrawing( this.drawing );
                }
            }

            /// <summary>
            /// Animates the prepared drawing's pen. Before the first prepare, it only stores an
            /// uncached pen for the next PrepareRender to use.
            /// </summary>
            public override void ChangePenAppearance( PenAppearance stroke, TimeSpan? duration )
            {
                if( this.drawing != null )
                {
                    this.pen = this.GetOwner().AnimatePen( this.drawing, stroke, duration );
                    return;
                }
                this.pen = this.GetOwner().caches[(int)ElementAnimation.None].GetPen( stroke, false );
            }

            public bool HitTest( Geometry hitGeometry )
            {
                return this.GetOwner().HitTestDrawing( this.drawing, hitGeometry );
            }

            private Pen pen;
            private GeometryDrawing drawing;
        }

        /// <summary>
        /// Rebuilds its geometry from GetArrowPoints on every render and draws only a fill. It
        /// ignores pen changes and is never hit.
        /// </summary>
        private sealed class PolygonShape : ArrowElement, IHitTestable
        {
            internal PolygonShape( AnimatedCanvas owner, ElementAnimation mode, ArrowAppearance polygon, Brush brush, int firstIndex, int secondIndex )
                : base( owner, mode, polygon, firstIndex, secondIndex )
            {
                this.brush = brush;
            }

            protected override void RenderCore( object context )
            {
                StreamGeometry geometry = new StreamGeometry();
                PointD[] points = this.GetArrowPoints();
                using( StreamGeometryContext ctx = geometry.Open() )
                {
                    ctx.BeginFigure( WpfAnimatedCanvas.ToWpfPoint( points[0] ), ArrowElement.IsClosed( this.ArrowType ), ArrowElement.IsFilled( this.ArrowType ) );
                    Point[] rest = new Point[points.Length - 1];
                    for( int i = 0; i < rest.Length; i++ )
                    {
                        rest[i] = WpfAnimatedCanvas.ToWpfPoint( points[i + 1] );
                    }
                    ctx.PolyLineTo( rest, true, false );
                }

                DrawingContext dc = (DrawingContext)context;
                dc.DrawGeometry( this.brush, null, geometry );
            }

            public override void ChangePenAppearance( PenAppearance stroke, TimeSpan? duration )
            {
            }

            public bool HitTest( Geometry hitGeometry )
            {
                return false;
            }

            private Brush brush;
        }

        /// <summary>
        /// A hexagon, rectangle or rounded rectangle laid out over Bounds, drawn with one pen and
        /// one brush, either of which may be null.
        /// </summary>
        private sealed class ShapeElement : GaltaVan.NetMemProfiler.Visualization.ShapeElement, IHitTestable
        {
            internal ShapeElement( AnimatedCanvas owner, ElementAnimation mode, CanvasShapeType kind, Pen pen, Brush brush, SizeD size, int positionIndex )
                : base( owner, mode, kind, size, positionIndex )
            {
                this.pen = pen;
                this.brush = brush;
            }

            internal ShapeElement( AnimatedCanvas owner, ElementAnimation mode, CanvasShapeType kind, Pen pen, Brush brush, int positionIndex, int sizeIndex )
                : base( owner, mode, kind, positionIndex, sizeIndex )
            {
                this.pen = pen;
                this.brush = brush;
            }

            public WpfAnimatedCanvas GetOwner()
            {
                return (WpfAnimatedCanvas)this.Canvas;
            }

            protected override void PrepareRender()
            {
                Rect rect = WpfAnimatedCanvas.ToWpfRect( this.Bounds );
                Geometry geometry;
                switch( this.ShapeType )
                {
                    case CanvasShapeType.Hexagon:
                        {
                            // The inset is a quarter of the height. A rect of (0, 0, 100, 40)
                            // gives an inset of 10 and the points (0, 20), (10, 0), (90, 0), (100,
                            // 20), (90, 40) and (10, 40), in a closed, filled figure.
                            double inset = 0.5 * rect.Height / 2;
                            double left = rect.X;
                            double right = rect.Right;
                            double top = rect.Y;
                            double bottom = rect.Bottom;
                            double middle = top + rect.Height / 2;
                            StreamGeometry hexagon = new StreamGeometry();
                            using( StreamGeometryContext ctx = hexagon.Open() )
                            {
                                ctx.BeginFigure( new Point( left, middle ), true, true );
                                ctx.PolyLineTo( new Point[]
                                {
                                    new Point( left + inset, top ),
                                    new Point( right - inset, top ),
                                    new Point( right, middle ),
                                    new Point( right - inset, bottom ),
                                    new Point( left + inset, bottom )
                                }, true, false );
                            }
                            geometry = hexagon;
                            break;
                        }
                    case CanvasShapeType.Rectangle:
                        geometry = new RectangleGeometry( rect );
                        break;
                    case CanvasShapeType.RoundedRectangle:
                        // The corner radii are fixed at 5 canvas units.
                        double radiusX = 5;
                        double radiusY = 5;
                        geometry = new RectangleGeometry( rect, radiusX, radiusY );
                        break;
                    default:
                        throw new InvalidOperationException( "Invalid shape" );
                }
                this.drawing = new GeometryDrawing( this.brush, this.pen, geometry );
            }

            protected override void RenderCore( object context )
            {
                if( this.drawing != null )
                {
                    DrawingContext dc = (DrawingContext)context;
                    dc.DrawDrawing( this.drawing );
                }
            }

            public bool HitTest( Geometry hitGeometry )
            {
                return this.GetOwner().HitTestDrawing( this.drawing, hitGeometry );
            }

            public override void ChangePenAppearance( PenAppearance stroke, TimeSpan? duration )
            {
                if( this.drawing != null )
                {
                    this.pen = this.GetOwner().AnimatePen( this.drawing, stroke, duration );
                    return;
                }
                // Before the first prepare, it stores the cached pen, which is frozen and shared.
                this.pen = this.GetOwner().NormalCache.GetPen( stroke, true );
            }

            public override void ChangeFillAppearance( FillAppearance fill, TimeSpan? duration )
            {
                if( this.drawing != null )
                {
                    this.brush = this.GetOwner().AnimateBrush( this.drawing, fill, duration );
                    return;
                }
                // Before the first prepare, it stores the cached fill brush for PrepareRender to
                // use.
                this.brush = this.GetOwner().NormalCache.GetFillBrush( fill, true );
            }

            private GeometryDrawing drawing;
            private Pen pen;
            private Brush brush;
        }

        /// <summary>
        /// Text drawn centered on a reference point; it is never hit.
        /// </summary>
        private sealed class TextElement : GaltaVan.NetMemProfiler.Visualization.TextElement, IHitTestable
        {
            internal TextElement( WpfAnimatedCanvas owner, ElementAnimation mode, FormattedText text, SizeD size, int index, PointD offset )
                : base( owner, mode, size, index, offset )
            {
                this.text = text;
            }

            public WpfAnimatedCanvas GetOwner()
            {
                return (WpfAnimatedCanvas)this.Canvas;
            }

            protected override void RenderCore( object context )
            {
                PointD position = this.GetOwner().GetPoint( this.ReferencePointId );
                PointD offset = this.Offset;
                DrawingContext dc = (DrawingContext)context;
                // The x is the horizontal center because of Center alignment. Subtracting half the
                // height of TextSize centers the text vertically on the point.
                dc.DrawText( this.text, new Point( position.X + offset.X, position.Y - this.TextSize.Height / 2 + offset.Y ) );
            }

            public bool HitTest( Geometry hitGeometry )
            {
                return false;
            }

            private FormattedText text;
        }

        /// <summary>
        /// Draws the same way as TextElement and is never hit.
        /// </summary>
        private sealed class LabelElement : BoxTextElement, IHitTestable
        {
            internal LabelElement( WpfAnimatedCanvas owner, ElementAnimation mode, FormattedText text, SizeD size, int index, PointD offset )
                : base( owner, mode, size, index, offset )
            {
                this.text = text;
            }

            public WpfAnimatedCanvas GetOwner()
            {
                return (WpfAnimatedCanvas)this.Canvas;
            }

            protected override void RenderCore( object context )
            {
                PointD position = this.GetOwner().GetPoint( this.ReferencePointId );
                PointD offset = this.Offset;
                DrawingContext dc = (DrawingContext)context;
                dc.DrawText( this.text, new Point( position.X + offset.X, position.Y - this.TextSize.Height / 2 + offset.Y ) );
            }

            public bool HitTest( Geometry hitGeometry )
            {
                return false;
            }

            private FormattedText text;
        }

        /// <summary>
        /// Exactly one of image and imageBrush is set, chosen by the constructor, and both
        /// constructors reject null.
        /// </summary>
        private sealed class ImageElement : GaltaVan.NetMemProfiler.Visualization.ImageElement, IHitTestable
        {
            internal ImageElement( WpfAnimatedCanvas owner, ElementAnimation mode, ImageSource image, int index, PointD offset )
                : base( owner, mode, index, offset )
            {
                ArgumentChecker.NotNull( image, "image" );
                this.image = image;
            }

            internal ImageElement( WpfAnimatedCanvas owner, ElementAnimation mode, ImageBrush imageBrush, int index, PointD offset )
                : base( owner, mode, index, offset )
            {
                ArgumentChecker.NotNull( imageBrush, "imageBrush" );
                this.imageBrush = imageBrush;
            }

            public WpfAnimatedCanvas GetOwner()
            {
                return (WpfAnimatedCanvas)this.Canvas;
            }

            protected override void RenderCore( object context )
            {
                PointD position = this.GetOwner().GetPoint( this.ReferencePointId );
                DrawingContext dc = (DrawingContext)context;
                PointD offset = this.ImageOffset;
                // The top-left corner sits at the reference point plus ImageOffset, and the image
                // is drawn at its natural size.
                if( this.image != null )
                {
                    dc.DrawImage( this.image, new Rect( position.X + offset.X, position.Y + offset.Y, this.image.Width, this.image.Height ) );
                    return;
                }

                // The brush fills a rectangle the size of its Viewbox, which GetImageBrush set to
                // the whole image.
                Size size = this.imageBrush.Viewbox.Size;
                dc.DrawRectangle( this.imageBrush, null, new Rect( position.X + offset.X, position.Y + offset.Y, size.Width, size.Height ) );
            }

            /// <summary>
            /// Reports the natural size from whichever source the element holds.
            /// </summary>
            public override SizeD Size
            {
                get {
                if( this.image != null )
                {
                    return new SizeD( this.image.Width, this.image.Height );
                }

                Size size = this.imageBrush.Viewbox.Size;
                return new SizeD( size.Width, size.Height );
                }
            }

            bool IHitTestable.HitTest( Geometry hitGeometry )
            {
                return false;
            }

            private ImageSource image;
            private ImageBrush imageBrush;
        }

        /// <summary>
        /// HitTest calls this to let an element decide whether it is hit. hitGeometry is a circle
        /// in canvas units.
        /// </summary>
        private interface IHitTestable
        {
            bool HitTest( Geometry hitGeometry );
        }
    }
}
