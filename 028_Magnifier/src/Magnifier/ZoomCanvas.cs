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
using d;

namespace Magnifier
{
    internal sealed partial class ZoomCanvas : CanvasBase
    {
        internal ZoomCanvas( ITransformTarget target, IImageProvider imageProvider )
            : this( target, imageProvider, null )
        {
        }

        /// <summary>
        /// InitializeTransforms comes first so the transforms exist before the selection handler
        /// can fire. It reads GetHost, which relies on the host set up by the base constructor.
        /// </summary>
        internal ZoomCanvas( ITransformTarget target, IImageProvider imageProvider, AnimationBatch animator )
            : base( (IVisualHost)target, (CanvasState)animator )
        {
            this.InitializeTransforms();

            this.imageProvider = imageProvider;

            // One slot per CacheMode, indexed by (int)mode. Normal must be 0, because NormalCache
            // reads slot 0. Only Normal is filled here; the fade slots stay null until
            // ApplyAnimationDuration.
            this.caches = new BrushCache[3];

            this.caches[0] = new BrushCache( d.CacheMode.Normal, TimeSpan.Zero, null );

            ( (IVisualHost)target ).CT( this.OnSelectionChanged );
        }

        private void OnSelectionChanged( object sender, EventArgs e )
        {
            this.UpdateSelection();
        }

        protected override CanvasState CreateState()
        {
            return new AnimationBatch();
        }

        internal AnimationBatch GetAnimator()
        {
            return (AnimationBatch)this.jj();
        }

        internal void SetAnimator( AnimationBatch animator )
        {
            this.HR( animator );
        }

        internal ITransformTarget GetHost()
        {
            return (ITransformTarget)this.jw();
        }

        /// <summary>
        /// Reads the cursor in screen coordinates through Win32, so it works outside mouse events.
        /// Its mapping to model space must stay the same as in GetModelPosition.
        /// </summary>
        public override PointD CursorPosition
        {
            get
            {
                GaltaVan.WinInterop.Gdi.POINT pt;
                GaltaVan.WinInterop.User.UnsafeNativeMethods.GetCursorPos( out pt );

                PointD o = ( (IVisualHost)this.GetHost() ).j( new System.Drawing.Point( pt.x, pt.y ) );
                PointD p = this.ToModelPoint( o );
                if( this.jK() != null )
                {
                    p = this.jK().Sz( p );
                }
                return p;
            }
        }

        /// <summary>
        /// Finds the element under a model point, or returns null. Candidates are elements whose
        /// bounds meet a square reaching 4 screen pixels each way, converted to model units; at
        /// scale 2 the square is 4 model units wide. Elements are tried from the end of the list
        /// backward, so a later one wins over an earlier one at the same spot.
        /// </summary>
        public override ICanvasElement HitTest( PointD point )
        {
            const int SIZE = 4;
            double s = SIZE / this.CurrentScale;
            RectangleD bounds = new RectangleD( point.X - s, point.Y - s, s * 2, s * 2 );

            Geometry geom = null;
            List<ICanvasElement> foundGeomList = null;
            IList<ICanvasElement> elements = this.iY( d.RenderOptions.Symbols );
            for( int i = elements.Count - 1; i >= 0; i-- )
            {
                ICanvasElement element = elements[i];
                if( element.ss().IntersectsWith( bounds ) )
                {
                    // The geometry and list are made lazily, so no candidates means no allocation.
                    if( geom == null )
                    {
                        // The first pass uses a radius of one screen pixel, so an exact hit wins
                        // over a near one.
                        geom = new EllipseGeometry( ZoomCanvas.ToWpfPoint( point ), 1 / this.CurrentScale, 1 / this.CurrentScale );
                        foundGeomList = new List<ICanvasElement>();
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
                // The second pass widens the radius to 4 screen pixels among the same candidates,
                // in the same order.
                geom = new EllipseGeometry( ZoomCanvas.ToWpfPoint( point ), SIZE / this.CurrentScale, SIZE / this.CurrentScale );

                foreach( ICanvasElement element in foundGeomList )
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

        public override bool IsPointerOver
        {
            get
            {
                return this.GetHost().GetTarget().IsMouseOver;
            }
        }

        /// <summary>
        /// Each handler builds an event in model coordinates, dispatches it, and then returns Ic()
        /// of that event.
        /// </summary>
        internal bool HandleMouseMove( MouseEventArgs args )
        {
            PointerEvent pointerEvent = this.CreatePointerEvent( args );
            this.Fv( pointerEvent );
            return pointerEvent.Ic();
        }

        internal bool HandleMouseDown( MouseEventArgs args )
        {
            PointerEvent pointerEvent = this.CreatePointerEvent( args );
            this.FX( pointerEvent );
            return pointerEvent.Ic();
        }

        internal bool HandleMouseUp( MouseEventArgs args )
        {
            PointerEvent pointerEvent = this.CreatePointerEvent( args );
            this.Fm( pointerEvent );
            return pointerEvent.Ic();
        }

        internal bool HandleButtonDown( MouseButtonEventArgs args )
        {
            ButtonEvent buttonEvent = this.CreateButtonEvent( args );
            this.Ji( buttonEvent );
            return buttonEvent.Ic();
        }

        internal bool HandleButtonUp( MouseButtonEventArgs args )
        {
            ButtonEvent buttonEvent = this.CreateButtonEvent( args );
            this.FR( buttonEvent );
            return buttonEvent.Ic();
        }

        internal bool HandleWheel( MouseWheelEventArgs args )
        {
            WheelEvent wheelEvent = this.CreateWheelEvent( args );
            this.Jb( wheelEvent );
            return wheelEvent.Ic();
        }

        private PointerEvent CreatePointerEvent( MouseEventArgs args )
        {
            PointD p = this.GetModelPosition( args );

            return new PointerEvent( p.X, p.Y );
        }

        private ButtonEvent CreateButtonEvent( MouseButtonEventArgs args )
        {
            PointD p = this.GetModelPosition( args );

            return new ButtonEvent( p.X, p.Y, ToButtonKind( args.ChangedButton ), args.ClickCount );
        }

        private WheelEvent CreateWheelEvent( MouseWheelEventArgs args )
        {
            PointD p = this.GetModelPosition( args );

            return new WheelEvent( p.X, p.Y, args.Delta );
        }

        /// <summary>
        /// The position relative to the host target is in view space. The inverse transform takes
        /// it to model space, and jK, when present, maps it further.
        /// </summary>
        private PointD GetModelPosition( MouseEventArgs args )
        {
            Point p = args.GetPosition( this.GetHost().GetTarget() );

            PointD q = this.ToModelPoint( ZoomCanvas.ToPointD( p ) );
            if( this.jK() != null )
            {
                q = this.jK().Sz( q );
            }
            return q;
        }

        /// <summary>
        /// XButton1 and XButton2 map to None.
        /// </summary>
        static MouseButtonKind ToButtonKind( MouseButton button )
        {
            switch( button )
            {
                case MouseButton.Left:
                    return MouseButtonKind.Left;
                case MouseButton.Middle:
                    return MouseButtonKind.Middle;
                case MouseButton.Right:
                    return MouseButtonKind.Right;
                default:
                    return MouseButtonKind.None;
            }
        }

        /// <summary>
        /// The fill counts only when a brush is set. Stroke tests use the pen width, so a thicker
        /// line has a wider hit area. A null drawing never hits.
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

        public override Renderer CreateRenderer( RenderMode mode )
        {
            switch( mode )
            {
                case RenderMode.Quality:
                    return new MagnifierAdorner( this );
                case RenderMode.Performance:
                    return new SoftwareRenderer( this );
                default:
                    throw new ArgumentException( "style" );
            }
        }

        public static readonly Typeface DefaultTypeface = new Typeface( new FontFamily( CanvasBase.O ), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal );

        protected override void Refresh()
        {
            base.Refresh();

            ( (IVisualHost)this.GetHost() ).e();
        }

        /// <summary>
        /// With no selection the geometry is cleared and the overlay is redrawn with nothing on it.
        /// </summary>
        private void UpdateSelection()
        {
            RectangleD? selection = this.y();

            if( selection.HasValue )
            {
                this.selectionGeometry = new RectangleGeometry( ZoomCanvas.ToWpfRect( selection.Value ) );
            }
            else
            {
                this.selectionGeometry = null;
            }

            this.RedrawOverlay();
        }


        /// <summary>
        /// A detached visual tree for rendering a snapshot. The root holds the background
        /// rectangle, the Back layer sits above it, and Symbols sits on top, in the order the
        /// children are added. Only the Back and Symbols layers can be opened; any other layer
        /// throws.
        /// </summary>
        private sealed class SnapshotVisual : IRenderable
        {
            internal SnapshotVisual( Rect bounds )
                : base()
            {
                this.root = new DrawingVisual();
                this.root.Transform = new TranslateTransform( -bounds.X, -bounds.Y );

                this.backVisual = new DrawingVisual();
                this.symbolVisual = new DrawingVisual();

                using( DrawingContext z = this.root.RenderOpen() )
                {
                    z.DrawRectangle( this.background, null, bounds );
                }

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

            object IRenderable.s( d.RenderOptions layer, LayerOptions options, bool flag )
            {
                switch( layer )
                {
                    case d.RenderOptions.Back:
                        return this.backVisual.RenderOpen();
                    case d.RenderOptions.Symbols:
                        return this.symbolVisual.RenderOpen();
                    default:
                        throw new ArgumentException();
                }
            }

            /// <summary>
            /// Closing the context commits what was drawn into that layer's visual.
            /// </summary>
            void IRenderable.D( d.RenderOptions layer, object context )
            {
                ( (DrawingContext)context ).Close();
            }

            private DrawingVisual root;
            private DrawingVisual backVisual;
            private DrawingVisual symbolVisual;

            private SolidColorBrush background = new SolidColorBrush( Colors.Transparent );
        }

        internal void UpdateOverlayBounds()
        {
            RectangleD rect = ( (IVisualHost)this.GetHost() ).b();

            this.offsetTransform.X = rect.X;
            this.offsetTransform.Y = rect.Y;

            this.Fb( EventArgs.Empty );
        }

        /// <summary>
        /// Each s on a layer must be paired with D for the same layer and context.
        /// </summary>
        protected void RedrawOverlay()
        {
            DrawingContext ctx = (DrawingContext)( (IRenderable)this.GetHost() ).s( d.RenderOptions.Overlay, LayerOptions.Immediate, false );

            this.DrawOverlay( ctx );

            ( (IRenderable)this.GetHost() ).D( d.RenderOptions.Overlay, ctx );
        }

        /// <summary>
        /// Shades the rectangle from jZ outside the selection, then fills and outlines the
        /// selection. A pen width of 1 / CurrentScale stays one screen pixel at any zoom; at scale
        /// 4 it is 0.25 model units.
        /// </summary>
        private void DrawOverlay( DrawingContext dc )
        {
            if( this.selectionGeometry != null )
            {
                Rect rect = ZoomCanvas.ToWpfRect( this.jZ() );
                CombinedGeometry geom = new CombinedGeometry( GeometryCombineMode.Exclude, new RectangleGeometry( rect ), this.selectionGeometry );
                dc.DrawGeometry( new SolidColorBrush( (Color)ColorConverter.ConvertFromString( "#30d0d0d0" ) ),
                                null, geom );

                // Brushes.Navy is frozen, so a clone is taken before its alpha is set to 96.
                SolidColorBrush b = Brushes.Navy.Clone();
                Color c = b.Color;
                c.A = 96;
                b.Color = c;

                dc.DrawGeometry( new SolidColorBrush( (Color)ColorConverter.ConvertFromString( "#60b0b0f8" ) ),
                                new Pen( b, 1 / this.CurrentScale ), this.selectionGeometry );
            }
        }

        /// <summary>
        /// Copies the area given by jX to the clipboard in two forms: a PNG with a transparent
        /// background, and a bitmap on white. Nothing happens for an empty area, a NaN coordinate,
        /// or a width or height of zero or less.
        /// </summary>
        public override void CopyToClipboard( bool value )
        {
            if( this.jX().IsEmpty || double.IsNaN( this.jX().X ) || double.IsNaN( this.jX().Y ) ||
                double.IsNaN( this.jX().Width ) || double.IsNaN( this.jX().Height ) ||
                this.jX().Width <= 0 || this.jX().Height <= 0 )
                return;

            // The snapshot shifts the area to the origin, so the bitmap starts at the area's
            // top-left corner.
            SnapshotVisual dvVisual = new SnapshotVisual( ZoomCanvas.ToWpfRect( this.jX() ) );
            this.JP( dvVisual );

            // At 96 DPI one model unit is one pixel. Sizes round up, so a width of 100.2 gives 101
            // pixels.
            RenderTargetBitmap bmpSource = new RenderTargetBitmap(
                    (int)Math.Ceiling( this.jX().Width ),
                    (int)Math.Ceiling( this.jX().Height ),
                    96, 96, PixelFormats.Default );
            bmpSource.Render( dvVisual.GetRootVisual() );

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add( BitmapFrame.Create( bmpSource ) );

            // The PNG must be encoded before the background changes, or it would get the white
            // background too.
            MemoryStream strm = new MemoryStream();
            encoder.Save( strm );
            strm.Flush();

            // The root rectangle already draws with this unfrozen brush, so changing its color
            // affects the second render.
            dvVisual.SetBackground( Colors.White );

            bmpSource = new RenderTargetBitmap(
                    (int)Math.Ceiling( this.jX().Width ),
                    (int)Math.Ceiling( this.jX().Height ),
                    96, 96, PixelFormats.Default );
            bmpSource.Render( dvVisual.GetRootVisual() );

            DataObject dataObject = new DataObject();
            dataObject.SetData( DataFormats.Bitmap, bmpSource );
            // "PNG" is a custom format name; readers that ask for it get the encoded stream.
            dataObject.SetData( "PNG", strm );

            Clipboard.SetDataObject( dataObject );
        }

        /// <summary>
        /// Jumps to the zoom at once and keeps Center.
        /// </summary>
        public override double Zoom
        {
            set
            {
                this.AnimateZoomTo( value, this.Center, true, TimeSpan.Zero );
            }
        }

        public override PointD ToViewPoint( PointD point )
        {
            return ZoomCanvas.ToPointD( this.transformGroup.Transform( ZoomCanvas.ToWpfPoint( point ) ) );
        }

        public override RectangleD ToViewRect( RectangleD rect )
        {
            return ZoomCanvas.ToRectD( this.transformGroup.TransformBounds( ZoomCanvas.ToWpfRect( rect ) ) );
        }

        public override PointD ToModelPoint( PointD point )
        {
            return ZoomCanvas.ToPointD( this.transformGroup.Inverse.Transform( ZoomCanvas.ToWpfPoint( point ) ) );
        }

        public override RectangleD ToModelRect( RectangleD rect )
        {
            return ZoomCanvas.ToRectD( this.transformGroup.Inverse.TransformBounds( ZoomCanvas.ToWpfRect( rect ) ) );
        }

        /// <summary>
        /// For any part the style leaves unset, this falls back to the style from je() and to the
        /// CanvasBase color and size.
        /// </summary>
        protected override TextElementBase CreateTextElement( string text, TextStyle style, int index, PointD offset, d.CacheMode mode )
        {
            if( style == null )
            {
                style = this.je();
            }

            System.Drawing.Color color;

            color = style.yB() != null ? style.yB().GetValueOrDefault() : CanvasBase.P;

            Brush fontBrush = this.GetCache( mode ).GetSolidBrush( color, true );

            Typeface typeface = this.GetTypeface( style );

            double sz = style.yN() != null ? (float)style.yN().GetValueOrDefault() : CanvasBase.H;
            FormattedText formattedText = new FormattedText( text, CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, typeface, sz, fontBrush );

            // Centered text with no MaxTextWidth is centered on the x of the draw point.
            // DrawContent lifts it by half its height, so the anchor point is the middle of the
            // text.
            formattedText.TextAlignment = TextAlignment.Center;

            SizeD size = new SizeD( formattedText.Width, formattedText.Height );
            return new TextElement( this, mode, formattedText, size, index, offset );
        }

        protected override LabelElementBase CreateLabelElement( string text, TextStyle style, int index, PointD offset, d.CacheMode mode )
        {
            if( style == null )
            {
                style = this.je();
            }

            System.Drawing.Color color;
            color = style.yB() != null ? style.yB().GetValueOrDefault() : CanvasBase.P;

            Brush fontBrush = this.caches[(int)mode].GetSolidBrush( color, true );

            Typeface typeface = this.GetTypeface( style );

            double sz = style.yN() != null ? (float)style.yN().GetValueOrDefault() : CanvasBase.H;

            FormattedText formattedText = new FormattedText( text, CultureInfo.CurrentCulture,
                                 FlowDirection.LeftToRight, typeface, sz, fontBrush );
            formattedText.TextAlignment = TextAlignment.Center;

            SizeD size = new SizeD( formattedText.Width, formattedText.Height );
            return new LabelElement( this, mode, formattedText, size, index, offset );
        }

        public override SizeD MeasureText( string text, TextStyle style )
        {
            Typeface typeface = this.GetTypeface( style );

            // A null style uses CanvasBase.H. The brush only serves the constructor and does not
            // affect the size.
            float sz = ( style == null ) ? CanvasBase.H : style.yN() != null ? (float)style.yN().GetValueOrDefault() : CanvasBase.H;

            double size = sz;
            FormattedText formattedText = new FormattedText( text, CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, typeface, size, Brushes.Black );

            return new SizeD( formattedText.Width, formattedText.Height );
        }

        public override SizeD MeasureImage( ImageRequest request )
        {
            ImageSource source = this.GetImageSource( request );
            if( source != null )
            {
                return new SizeD( source.Width, source.Height );
            }

            // With no image the size is zero.
            return new SizeD( 0, 0 );
        }

        /// <summary>
        /// In fade modes the image is wrapped in a cache brush whose opacity is animated; in Normal
        /// mode the image is drawn directly. Returns null when no provider is set or the provider
        /// gives no image.
        /// </summary>
        protected override ImageElementBase CreateImageElement( ImageRequest request, int index, PointD offset, d.CacheMode mode )
        {
            ImageSource source = this.GetImageSource( request );

            if( source != null )
            {
                if( mode != d.CacheMode.Normal )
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

        private ImageSource GetImageSource( ImageRequest request )
        {
            if( this.imageProvider != null )
            {
                return this.imageProvider.CreateImage( request );
            }
            else
            {
                return null;
            }
        }

        protected override PolylineElementBase CreatePolylineElement( PolylineData data, int[] indices, d.CacheMode mode )
        {
            return new PolylineShape( this, mode, data, indices );
        }

        protected override PolylineOutlineBase CreatePolylineOutline( StrokeStyle stroke, int[] indices, d.CacheMode mode )
        {
            BrushCache cache = this.caches[(int)mode];
            Pen pen = cache.GetPen( stroke, true );

            return new PolylineOutline( this, mode, pen, indices );
        }

        protected override PolygonElementBase CreatePolygonElement( PolygonData polygon, FillStyle fill, int firstIndex, int secondIndex, d.CacheMode mode )
        {
            BrushCache cache = this.caches[(int)mode];

            Brush bg = cache.GetFillBrush( fill, true );

            return new PolygonShape( this, mode, polygon, bg, firstIndex, secondIndex );
        }

        protected override ShapeElementBase CreateShapeElement( ShapeKind kind, StrokeStyle stroke, FillStyle fill, SizeD size,
            int positionIndex, d.CacheMode mode )
        {
            BrushCache cache = this.caches[(int)mode];
            Pen pen = cache.GetPen( stroke, true );
            Brush bg = cache.GetFillBrush( fill, true );

            return new ShapeElement( this, mode, kind, pen, bg, size, positionIndex );
        }

        protected override ShapeElementBase CreateShapeElementAt( ShapeKind kind, StrokeStyle stroke, FillStyle fill, int positionIndex, int sizeIndex, d.CacheMode mode )
        {
            BrushCache cache = this.caches[(int)mode];
            Pen pen = cache.GetPen( stroke, true );
            Brush bg = cache.GetFillBrush( fill, true );

            return new ShapeElement( this, mode, kind, pen, bg, positionIndex, sizeIndex );
        }

        /// <summary>
        /// Fade caches are rebuilt for each duration and tied to the animator's current group.
        /// Until this runs with a duration, no element can be made in a fade mode.
        /// </summary>
        public override void ApplyAnimationDuration( TimeSpan? duration )
        {
            base.ApplyAnimationDuration( duration );

            if( duration != null )
            {
                TimelineGroup group = this.GetAnimator().CurrentGroup;
                this.caches[(int)d.CacheMode.FadeIn] = new BrushCache( d.CacheMode.FadeIn, duration.Value, group );
                this.caches[(int)d.CacheMode.FadeOut] = new BrushCache( d.CacheMode.FadeOut, duration.Value, group );
            }
        }

        /// <summary>
        /// Drops the fade caches; the Normal cache stays.
        /// </summary>
        public override void ClearAnimationCaches()
        {
            this.caches[(int)d.CacheMode.FadeIn] = null;
            this.caches[(int)d.CacheMode.FadeOut] = null;

            base.ClearAnimationCaches();
        }

        /// <summary>
        /// Moves the drawing's pen to the stroke, animated when a duration is given. A null stroke
        /// shrinks the pen to zero thickness and then removes it. The result is null for a null
        /// stroke, otherwise the pen now on the drawing. A current pen must have a SolidColorBrush.
        /// </summary>
        private Pen AnimatePen( GeometryDrawing drawing, StrokeStyle stroke, TimeSpan? duration )
        {
            Pen currPen = drawing.Pen;

            // Nothing is drawn and nothing is asked for, so there is no pen.
            if( ( currPen == null ) && ( stroke == null ) )
            {
                return null;
            }

            StrokeStyle resolvedStroke = this.ResolveStroke( stroke, currPen );

            Pen newPen = null;

            BrushCache cache = this.caches[(int)d.CacheMode.Normal];

            if( duration != null )
            {
                // A group taken from the animator runs together with the other animations of the
                // batch. Otherwise one is made for this pen alone.
                TimelineGroup group = this.GetAnimator().CurrentGroup ?? new TimelineGroup();

                // Once the group reports a change, a drawing still holding the animated pen
                // switches to the cached pen of the final stroke, or to no pen when the stroke was
                // null. The check on drawing.Pen leaves alone a pen set by a later update.
                group.AddChangedHandler( ( sender, e ) =>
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
                    // Base values are read, not current ones, so the start point ignores any
                    // animation still running on this pen.
                    SolidColorBrush brush = (SolidColorBrush)currPen.Brush;
                    baseColor = (Color)brush.GetAnimationBaseValue( SolidColorBrush.ColorProperty );
                    baseThickness = (double)currPen.GetAnimationBaseValue( Pen.ThicknessProperty );
                }
                else
                {
                    // With no current pen, a new one starts at zero thickness and grows in. The
                    // stroke must carry a color here, because Value throws on a null color.
                    baseColor = ZoomCanvas.ToMediaColor( stroke.y().Value );
                    baseThickness = 0;

                    newPen = new Pen( cache.GetSolidBrush( stroke.y().Value, false ), baseThickness );
                }

                Duration time = new Duration( duration.Value );

                if( stroke != null )
                {
                    Color color = ZoomCanvas.ToMediaColor( stroke.y().Value );
                    if( color != baseColor )
                    {
                        // A cached pen may be frozen, and the clone is a modifiable copy that can
                        // be animated. The target is set as the base value, so the pen keeps it
                        // once the animation is removed.
                        newPen = newPen ?? currPen.Clone();
                        ( (SolidColorBrush)newPen.Brush ).Color = color;

                        group.AddAnimation( newPen.Brush,
                            SolidColorBrush.ColorProperty,
                            new ColorAnimation( baseColor, color, time ) );
                    }

                    if( stroke.k() != null && baseThickness != stroke.k() )
                    {
                        newPen = newPen ?? currPen.Clone();
                        newPen.Thickness = stroke.k().Value;

                        group.AddAnimation( newPen,
                            Pen.ThicknessProperty,
                            new DoubleAnimation( baseThickness, stroke.k().Value, time ) );
                    }
                }
                else
                {
                    // A null stroke shrinks the pen to zero; the handler above then removes the
                    // pen.
                    newPen = newPen ?? currPen.Clone();
                    newPen.Thickness = 0;

                    group.AddAnimation( newPen,
                        Pen.ThicknessProperty,
                        new DoubleAnimation( baseThickness, 0, time ) );
                }

                if( newPen != null )
                {
                    drawing.Pen = newPen;
                    // Only a group made here gets CreateWatcher; a group from the animator is left
                    // as it is.
                    if( this.GetAnimator().CurrentGroup == null )
                    {
                        group.CreateWatcher();
                    }
                }
            }
            else
            {
                // Without a duration, the cached pen for the resolved stroke replaces the old one
                // at once. A null stroke clears the pen.
                newPen = cache.GetPen( resolvedStroke, true );
                drawing.Pen = newPen;
            }

            return ( stroke == null ) ? null : ( newPen ?? drawing.Pen );
        }

        /// <summary>
        /// Moves the drawing's brush to the fill. The drawing must already have a
        /// LinearGradientBrush with at least two stops, or a SolidColorBrush. For a gradient the
        /// first two stops are the two colors; for a solid brush both colors are its one color.
        /// </summary>
        private Brush AnimateBrush( GeometryDrawing drawing, FillStyle fill, TimeSpan? duration )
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

            FillStyle targetFill = this.ResolveFill( fill, currBrush );

            TimelineGroup group = null;
            Duration time = new Duration();

            if( duration != null )
            {
                group = this.GetAnimator().CurrentGroup ?? new TimelineGroup();
                time = new Duration( duration.Value );
            }

            Brush frozenBrush = null;
            Brush newBrush = null;
            BrushCache cache = this.caches[(int)d.CacheMode.Normal];

            // Two target colors give a gradient. Only a stop whose color differs is animated; the
            // other stop already has its target in the cached gradient.
            if( targetFill.k() != null && targetFill.VR() != null )
            {
                Color color3 = ZoomCanvas.ToMediaColor( targetFill.k().Value );
                Color color4 = ZoomCanvas.ToMediaColor( targetFill.VR().Value );

                if( color != color3 || color2 != color4 )
                {
                    LinearGradientBrush gradient = (LinearGradientBrush)cache.GetFillBrush( targetFill, false );

                    if( duration != null )
                    {
                        // Cached Normal brushes are frozen and cannot be animated, so a modifiable
                        // copy is animated instead. The frozen one is put back once the group
                        // reports a change.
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
                // With one target color, a gradient in place has both stops animated to that
                // color, so the brush type does not switch mid-animation. A solid brush animates
                // straight to the new color.
                Color color5 = ZoomCanvas.ToMediaColor( ( targetFill.k() ?? targetFill.VR() ).Value );
                // Nothing changes when both current colors already equal the target.
                if( color5 != color || color5 != color2 )
                {
                    if( color != color2 )
                    {
                        LinearGradientBrush gradient =
                            (LinearGradientBrush)cache.GetFillBrush(
                                targetFill.Vk(), false );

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
                drawing.Brush = newBrush;

                if( group != null )
                {
                    if( frozenBrush != null )
                    {
                        // Restores the shared frozen brush only if no later update has replaced
                        // the animated copy.
                        group.AddChangedHandler( ( sender, e ) =>
                          {
                              if( drawing.Brush == newBrush )
                              {
                                  drawing.Brush = frozenBrush;
                              }
                          } );
                    }

                    if( this.GetAnimator().CurrentGroup == null )
                    {
                        group.CreateWatcher();
                    }
                }
            }

            // Returns null for a null fill, otherwise the brush now on the drawing.
            return ( fill == null ) ? null : ( newBrush ?? drawing.Brush );
        }

        /// <summary>
        /// Fills the unset parts of a stroke from the current pen, or from CanvasBase.b and
        /// thickness 1 when there is no pen. A stroke with neither part set is returned as is. For
        /// example, a stroke with only thickness 3 over a red pen of 1 becomes red at 3. It throws
        /// when the color must come from a pen whose brush is not a SolidColorBrush.
        /// </summary>
        private StrokeStyle ResolveStroke( StrokeStyle stroke, Pen currPen )
        {
            if( stroke == null )
            {
                return null;
            }

            if( stroke.y() != null || stroke.k() != null )
            {
                if( currPen != null )
                {
                    SolidColorBrush currBrush = null;

                    if( stroke.y() == null )
                    {
                        currBrush = currPen.Brush as SolidColorBrush;
                        if( currBrush == null )
                        {
                            throw new ArgumentException( "Only SolidColor pens can be used",
                                "currPen" );
                        }
                    }

                    return new StrokeStyle(
                                    stroke.y() != null ? stroke.y() : ZoomCanvas.ToDrawingColor( currBrush.Color ),
                                    stroke.k() != null ? stroke.k().Value : currPen.Thickness );
                }
                else
                {
                    return new StrokeStyle(
                                    stroke.y() != null ? stroke.y() : CanvasBase.b,
                                    stroke.k() != null ? stroke.k().Value : 1 );
                }
            }
            else
            {
                return stroke;
            }
        }

        /// <summary>
        /// A fill with no color keeps the current colors: both stops of a gradient, or the single
        /// solid color. The current brush must be a LinearGradientBrush or a SolidColorBrush.
        /// </summary>
        private FillStyle ResolveFill( FillStyle fill, Brush currBrush )
        {
            if( fill.k() == null && fill.VR() == null )
            {
                LinearGradientBrush lgBrush = currBrush as LinearGradientBrush;
                if( lgBrush != null )
                {
                    return new FillStyle( ZoomCanvas.ToDrawingColor( lgBrush.GradientStops[0].Color ),
                                   ZoomCanvas.ToDrawingColor( lgBrush.GradientStops[1].Color ) );
                }
                else
                {
                    SolidColorBrush solidColor = (SolidColorBrush)currBrush;
                    return new FillStyle( ZoomCanvas.ToDrawingColor( solidColor.Color ), null );
                }
            }
            else
            {
                return fill;
            }
        }

        /// <summary>
        /// Only the Italic and Bold flags affect the typeface; other flags are ignored. A null
        /// style gives the shared DefaultTypeface.
        /// </summary>
        private Typeface GetTypeface( TextStyle style )
        {
            if( style != null )
            {
                System.Drawing.FontStyle fontStyle = style.yy() != null ? style.yy().GetValueOrDefault() : 0;

                FontStyle italic = ( fontStyle & System.Drawing.FontStyle.Italic ) != 0 ? FontStyles.Italic : FontStyles.Normal;
                FontWeight weight = ( fontStyle & System.Drawing.FontStyle.Bold ) != 0 ? FontWeights.Bold : FontWeights.Normal;

                return new Typeface( new FontFamily( style.y() ?? CanvasBase.O ), italic, weight,
                  FontStretches.Normal );
            }
            else
            {
                return ZoomCanvas.DefaultTypeface;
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
        /// Empty is mapped explicitly because Rect.Empty has negative infinite size, which the Rect
        /// constructor rejects.
        /// </summary>
        internal static Rect ToWpfRect( RectangleD rect )
        {
            if( rect.IsEmpty )
            {
                return Rect.Empty;
            }

            return new Rect( rect.X, rect.Y, rect.Width, rect.Height );
        }

        /// <summary>
        /// Rect.Empty carries infinite values, so it is mapped to RectangleD.Empty rather than
        /// copied.
        /// </summary>
        internal static RectangleD ToRectD( Rect rect )
        {
            if( rect.IsEmpty )
            {
                return RectangleD.Empty;
            }

            return new RectangleD( rect.X, rect.Y, rect.Width, rect.Height );
        }

        internal static Color ToMediaColor( System.Drawing.Color color )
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
            /// Holds pens and brushes for one CacheMode. In Normal mode cached items are frozen and
            /// may be shared between drawings. In FadeIn and FadeOut each new item gets an
            /// animation in timelines over the duration, so those caches need a group.
            /// </summary>
            internal BrushCache( d.CacheMode mode, TimeSpan duration, TimelineGroup timelines )
            {
                this.mode = mode;
                this.timelines = timelines;

                this.duration = new Duration( duration );
            }


            internal Pen GetPen( StrokeStyle stroke, bool cache )
            {
                if( stroke == null )
                {
                    return null;
                }

                // The cache is checked first even when cache is false. A miss with cache false
                // builds an item that is not stored.
                if( !this.pens.TryGetValue( stroke, out Pen pen ) )
                {
                    var color = stroke.y();
                    SolidColorBrush brush = this.GetSolidBrush(
                        color != null ? color.GetValueOrDefault() : CanvasBase.b, cache );

                    var thickness = stroke.k();
                    pen = new Pen( brush, thickness != null ? thickness.GetValueOrDefault() : 1 );

                    if( cache )
                    {
                        if( this.mode == d.CacheMode.Normal )
                        {
                            // Only Normal items are frozen. A fade pen holds an animated brush and
                            // could not be frozen.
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

                    if( this.mode != d.CacheMode.Normal )
                    {
                        Color fromColor, toColor;

                        // FadeIn runs alpha from 0 to the color's own alpha, and FadeOut runs it
                        // back to 0; RGB is kept. A color with alpha 200 fades in from 0 to 200.
                        if( this.mode == d.CacheMode.FadeIn )
                        {
                            fromColor = Color.FromArgb( 0, mediaColor.R, mediaColor.G, mediaColor.B );
                            toColor = Color.FromArgb( mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B );
                        }
                        else
                        {
                            fromColor = Color.FromArgb( mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B );
                            toColor = Color.FromArgb( 0, mediaColor.R, mediaColor.G, mediaColor.B );
                        }

                        // The base value is the end color, so the brush keeps it once the
                        // animation is removed.
                        brush = new SolidColorBrush( toColor );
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
                        if( this.mode == d.CacheMode.Normal )
                        {
                            brush.Freeze();
                        }
                        this.solidBrushes.Add( color, brush );
                    }
                }
                return brush;
            }

            internal ImageBrush GetImageBrush( ImageSource source, bool cache )
            {
                if( !this.imageBrushes.TryGetValue( source, out ImageBrush brush ) )
                {
                    brush = new ImageBrush( source );
                    // The viewbox covers the whole image in absolute units, and ImageElement uses
                    // its size as the drawn size.
                    brush.Viewbox = new Rect( 0, 0, source.Width, source.Height );
                    brush.ViewboxUnits = BrushMappingMode.Absolute;

                    if( this.mode != d.CacheMode.Normal )
                    {
                        if( this.mode == d.CacheMode.FadeIn )
                        {
                            this.timelines.AddAnimation( brush, Brush.OpacityProperty,
                                new DoubleAnimation( 0.0, 1.0, this.duration ) );
                        }
                        else
                        {
                            // FadeOut sets base opacity 0, so the image stays hidden after the
                            // animation. FadeIn keeps the default of 1.
                            brush.Opacity = 0;
                            this.timelines.AddAnimation( brush, Brush.OpacityProperty,
                                new DoubleAnimation( 1.0, 0.0, this.duration ) );
                        }
                    }

                    if( cache )
                    {
                        if( this.mode == d.CacheMode.Normal )
                        {
                            brush.Freeze();
                        }
                        this.imageBrushes.Add( source, brush );
                    }
                }
                return brush;
            }

            private Dictionary<StrokeStyle, Pen> pens = new Dictionary<StrokeStyle, Pen>();
            private Dictionary<FillStyle, LinearGradientBrush> gradientBrushes = new Dictionary<FillStyle, LinearGradientBrush>();
            private Dictionary<System.Drawing.Color, SolidColorBrush> solidBrushes = new Dictionary<System.Drawing.Color, SolidColorBrush>();

            private Dictionary<ImageSource, ImageBrush> imageBrushes = new Dictionary<ImageSource, ImageBrush>();

            private d.CacheMode mode;
            private Duration duration = new Duration( TimeSpan.FromSeconds( 1.0 ) );
            private TimelineGroup timelines;
        }

        private IImageProvider imageProvider;

        private BrushCache[] caches;

        private RectangleGeometry selectionGeometry;
        private ScaleTransform scaleTransform;
        private TransformGroup transformGroup;
        private PointD currentCenter;
        private TranslateTransform panTransform;
        private TranslateTransform offsetTransform;
        private double targetZoom;

        /// <summary>
        /// The getter reads the pan as it is now, mid-animation included, while Center holds the
        /// target. The setter jumps to the given center at once and keeps TargetZoom.
        /// </summary>
        public override PointD ViewOffset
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

                this.AnimateZoomTo( this.TargetZoom, value, true, TimeSpan.Zero );
            }
        }

        public override PointD Center
        {
            get
            {
                return this.currentCenter;
            }
        }

        /// <summary>
        /// This is the scale as shown now, which differs from TargetZoom during an animation. Hit
        /// tests and overlay pen widths use it, so they follow the visible zoom.
        /// </summary>
        public override double CurrentScale
        {
            get
            {
                return this.scaleTransform.ScaleX;
            }
        }

        public override double TargetZoom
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

        private BrushCache GetCache( d.CacheMode mode )
        {
            return this.caches[(int)mode];
        }

        /// <summary>
        /// Starts at zoom 1. The offset follows the origin of the host rectangle from b.
        /// </summary>
        private void InitializeTransforms()
        {
            this.targetZoom = 1;
            this.currentCenter = new PointD( 50, 50 );

            this.scaleTransform = new ScaleTransform( this.targetZoom, this.targetZoom );
            this.panTransform = new TranslateTransform( -this.currentCenter.X, -this.currentCenter.Y );

            RectangleD rect = ( (IVisualHost)this.GetHost() ).b();
            this.offsetTransform = new TranslateTransform( rect.X, rect.Y );

            // The group applies pan, then scale, then offset, so a model point p lands at (p -
            // center) * zoom + offset. With center (50,50), zoom 2 and offset (10,0), model
            // (60,50) becomes (10,0), then (20,0), then (30,0) on screen. The center itself always
            // lands on the offset point.
            this.transformGroup = new TransformGroup();
            this.transformGroup.Children.Add( this.panTransform );
            this.transformGroup.Children.Add( this.scaleTransform );
            this.transformGroup.Children.Add( this.offsetTransform );

            // Any change to a child transform raises Changed on the group and so reaches Fb. This
            // includes every animated step.
            this.transformGroup.Changed += this.OnTransformChanged;

            this.GetHost().SetTransform( this.transformGroup );
        }

        private void OnTransformChanged( object sender, EventArgs e )
        {
            this.Fb( EventArgs.Empty );
        }

        public override void AnimateZoomTo( double zoom, PointD center, bool willRedraw, TimeSpan time )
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
            // A zero zoom is rejected because a scale of zero has no inverse, and ToModelPoint
            // could not map back.
            if( double.IsNaN( zoom ) || double.IsInfinity( zoom ) || zoom == 0.0 )
            {
                throw new ArgumentException();
            }

            if( willRedraw )
            {
                this.yQ( ref zoom, RectangleD.Empty, ref center );
            }

            // The same checks run again because yQ receives zoom and center by reference and may
            // hand back other values.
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

            // Only a real change of the target raises the zoom or pan notifications below.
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
                // Each animation is given only a target, so it starts from whatever the transform
                // shows now, and a zoom started mid-animation continues smoothly. targetZoom and
                // currentCenter already hold the end state, so TargetZoom and Center report it
                // while the view is still moving.
                if( time.Ticks > 0 )
                {
                    this.Xj();
                    TimelineGroup group = this.GetAnimator().CurrentGroup;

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

                    // When this action runs, the final values become base values and the
                    // animations are removed. The transforms keep the target once the clocks are
                    // gone.
                    this.iP( new AnimationEventArgs( () =>
                    {
                        this.scaleTransform.ScaleX = zoom;
                        this.scaleTransform.ScaleY = zoom;
                        this.scaleTransform.BeginAnimation( ScaleTransform.ScaleXProperty, null );
                        this.scaleTransform.BeginAnimation( ScaleTransform.ScaleYProperty, null );

                        this.panTransform.X = -center.X;
                        this.panTransform.Y = -center.Y;
                        this.panTransform.BeginAnimation( TranslateTransform.XProperty, null );
                        this.panTransform.BeginAnimation( TranslateTransform.YProperty, null );
                    } ) );
                }
                else
                {
                    // With no duration the base values are set directly and all animation clocks
                    // are dropped. A clock left running would keep overriding the new values.
                    this.GetAnimator().FlushPending();

                    this.scaleTransform.ScaleX = zoom;
                    this.scaleTransform.ScaleY = zoom;
                    this.panTransform.X = -center.X;
                    this.panTransform.Y = -center.Y;

                    this.scaleTransform.ApplyAnimationClock( ScaleTransform.ScaleXProperty, null );
                    this.scaleTransform.ApplyAnimationClock( ScaleTransform.ScaleYProperty, null );
                    this.panTransform.ApplyAnimationClock( TranslateTransform.XProperty, null );
                    this.panTransform.ApplyAnimationClock( TranslateTransform.YProperty, null );
                }
            }

            // Notifications fire after the transforms are set or animated, scale first, then pan.
            if( scaleChanged )
            {
                this.iZ( EventArgs.Empty );
            }
            if( panningChanged )
            {
                this.id( EventArgs.Empty );
            }
        }

        public override TimerBase CreateTimer( TimeSpan interval, EventHandler handler )
        {
            return new TimerWrapper( interval, handler );
        }

        public override RenderMode RenderMode
        {
            get
            {
                // RenderCapability.Tier keeps the tier in its high word, so 2 << 16 (131072)
                // stands for tier 2. Anything below tier 2 uses the software renderer.
                if( RenderCapability.Tier < ( 2 << 16 ) )
                {
                    return RenderMode.Performance;
                }
                return RenderMode.Quality;
            }
        }

        /// <summary>
        /// The DispatcherTimer ticks on the dispatcher thread it was made on. After Dispose the
        /// timer is gone, so no other member may be used.
        /// </summary>
        private sealed class TimerWrapper : TimerBase, IDisposable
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

            public TimeSpan GetInterval()
            {
                return this.timer.Interval;
            }

            public void SetInterval( TimeSpan interval )
            {
                this.timer.Interval = interval;
            }

            public void AddTick( EventHandler handler )
            {
                this.timer.Tick += handler;
            }

            public void RemoveTick( EventHandler handler )
            {
                this.timer.Tick -= handler;
            }

            public void Dispose()
            {
                this.timer.Stop();
                this.timer = null;
            }

            private DispatcherTimer timer;
        }

        /// <summary>
        /// A polyline with an optional border, drawn as a wider pen beneath the line, and optional
        /// arrow heads at either end. Hit tests only see the line.
        /// </summary>
        private sealed class PolylineShape : PolylineElementBase, IHitTestable
        {
            internal PolylineShape( CanvasBase owner, d.CacheMode mode, PolylineData data, int[] indices )
                : base( owner, mode, indices )
            {
                this.ApplyStyle( this.GetOwner().GetCache( mode ), data );
            }

            private void ApplyStyle( BrushCache cache, PolylineData data )
            {
                StrokeStyle outlineStroke = null;
                StrokeStyle lineStroke;
                double? width = data.Ql();
                double lineWidth = width.HasValue ? width.GetValueOrDefault() : 0;
                // A positive width draws the line in data.k at that width, over a border pen of
                // border * 2 + width, so the border shows on each side. Width 3 with border 1
                // gives an outline pen of 5. Without a width the line uses data.y as is and gets
                // no border.
                if( lineWidth > 0 )
                {
                    lineStroke = new StrokeStyle( data.k(), lineWidth );
                    if( data.y() != null )
                    {
                        double? borderWidth = data.y().k();
                        double border = borderWidth.HasValue ? borderWidth.GetValueOrDefault() : 1;
                        System.Drawing.Color? borderColor = data.y().y();
                        outlineStroke = new StrokeStyle( borderColor ?? data.k(), border * 2 + lineWidth );
                    }
                }
                else
                {
                    lineStroke = data.y();
                }

                this.linePen = cache.GetPen( lineStroke, true );
                this.outlinePen = cache.GetPen( outlineStroke, true );

                if( data.Qi() != null )
                {
                    this.startArrow = data.Qi().VM( ArrowKind.Standard, 4, 4 );
                    this.startArrowPen = cache.GetPen( GetArrowStroke( data.Qi(), data.y() ), true );
                    this.startArrowBrush = cache.GetFillBrush( GetArrowFill( data.Qi(), data.k() ), true );
                }

                if( data.QN() != null )
                {
                    this.endArrow = data.QN().VM( ArrowKind.Standard, 4, 4 );
                    this.endArrowPen = cache.GetPen( GetArrowStroke( data.QN(), data.y() ), true );
                    this.endArrowBrush = cache.GetFillBrush( GetArrowFill( data.QN(), data.k() ), true );
                }
            }

            /// <summary>
            /// An arrow fill with no color of its own takes the line color. An arrow without a fill
            /// gets none.
            /// </summary>
            private static FillStyle GetArrowFill( PolygonData arrow, System.Drawing.Color? lineColor )
            {
                FillStyle fill = arrow.Vk();
                if( fill != null )
                {
                    if( fill.k().HasValue || fill.VR().HasValue || !lineColor.HasValue )
                    {
                        return fill;
                    }
                    return new FillStyle( lineColor );
                }
                return null;
            }

            private static StrokeStyle GetArrowStroke( PolygonData arrow, StrokeStyle lineStroke )
            {
                if( arrow == null )
                {
                    return null;
                }

                StrokeStyle stroke = arrow.VR();
                if( stroke == null )
                {
                    return null;
                }

                double? width = stroke.k();
                System.Drawing.Color? color = stroke.y();

                if( lineStroke != null )
                {
                    width = width ?? ( lineStroke.k() ?? 1 );
                    color = color ?? ( lineStroke.y() ?? CanvasBase.b );
                }
                else
                {
                    width = width ?? 1;
                    color = color ?? CanvasBase.b;
                }

                // The pen is doubled because outlines are drawn before fills; the fill covers the
                // inner half, so the visible border keeps the set width. Width 1 gives a pen of 2.
                width = width * 2;
                return new StrokeStyle( color, width );
            }

            public ZoomCanvas GetOwner()
            {
                return (ZoomCanvas)this.sH();
            }

            /// <summary>
            /// Rebuilds the path from the owner's point list. A point is kept only when uc returns
            /// false for it against the last kept point. With fewer than two kept points the
            /// drawings are left as they were.
            /// </summary>
            protected override void RebuildGeometry()
            {
                this.geometry = new StreamGeometry();
                int[] indices = base.h();
                List<PointD> points = new List<PointD>();
                PointD last = this.GetOwner().@is( indices[0] );
                points.Add( last );
                for( int i = 1; i < indices.Length; i++ )
                {
                    PointD point = this.GetOwner().@is( indices[i] );
                    if( !CanvasBase.uc( last, point ) )
                    {
                        last = point;
                        points.Add( last );
                    }
                }

                if( points.Count < 2 )
                {
                    return;
                }

                PointD startTip = PointD.Empty;
                PointD startBase = PointD.Empty;
                PointD endTip = PointD.Empty;
                PointD endBase = PointD.Empty;

                // The line stops short of each arrow, while the arrow still points at the original
                // end.
                if( this.startArrow != null )
                {
                    PointD next = points[1];
                    PointD first = points[0];
                    startTip = first;
                    startBase = next;
                    ShortenEndpoint( this.startArrow.U / 2, next, ref first );
                    points[0] = first;
                }

                if( this.endArrow != null )
                {
                    PointD previous = points[points.Count - 2];
                    PointD final = points[points.Count - 1];
                    endTip = final;
                    endBase = previous;
                    ShortenEndpoint( this.endArrow.U / 2, previous, ref final );
                    points[points.Count - 1] = final;
                }

                using( StreamGeometryContext ctx = this.geometry.Open() )
                {
                    ctx.BeginFigure( ZoomCanvas.ToWpfPoint( points[0] ), false, false );
                    Point[] rest = new Point[points.Count - 1];
                    for( int i = 0; i < rest.Length; i++ )
                    {
                        rest[i] = ZoomCanvas.ToWpfPoint( points[i + 1] );
                    }
                    ctx.PolyLineTo( rest, true, false );
                }

                // Both drawings are always made, but each gets a pen and geometry only when its
                // pen exists; UpdateGeometry can fill in the geometry later.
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
            /// The order is arrow outlines, line border, arrow fills, then the line, so the fills
            /// and the line cover the inner halves of the outlines.
            /// </summary>
            protected override void DrawContent( object context )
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

            private void AddArrowFigure( PointD tip, PointD from, ArrowSpec arrow, StreamGeometryContext ctx )
            {
                PointD[] points = PolygonElementBase.s( tip, tip, from, arrow );
                ArrowKind kind = arrow.q;
                ctx.BeginFigure( ZoomCanvas.ToWpfPoint( points[0] ), PolygonElementBase.ss( kind ), PolygonElementBase.sX( kind ) );
                Point[] rest = new Point[points.Length - 1];
                for( int i = 0; i < rest.Length; i++ )
                {
                    rest[i] = ZoomCanvas.ToWpfPoint( points[i + 1] );
                }
                ctx.PolyLineTo( rest, true, false );
            }

            /// <summary>
            /// Moves end toward from by the distance, but never past from. From (0,0) and end
            /// (10,0), a distance of 4 gives (6,0) and a distance of 12 gives (0,0).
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
            /// After a build the border pen is animated. Before one, only the pen to use is stored,
            /// and it is not cached.
            /// </summary>
            public override void UpdatePen( StrokeStyle stroke, TimeSpan? duration )
            {
                if( this.outlineDrawing != null )
                {
                    this.outlinePen = this.GetOwner().AnimatePen( this.outlineDrawing, stroke, duration );
                    return;
                }
                this.outlinePen = this.GetOwner().caches[(int)d.CacheMode.Normal].GetPen( stroke, false );
            }

            /// <summary>
            /// Before the first build only the style is applied, and the result is false.
            /// Afterward, pens and arrow brushes are animated to the new data, but only for arrows
            /// that were built with a fill drawing. Returns true when a new arrow outline drawing
            /// was made.
            /// </summary>
            public override bool UpdateGeometry( PolylineData data, TimeSpan? duration )
            {
                ZoomCanvas owner = this.GetOwner();
                BrushCache cache = owner.caches[(int)d.CacheMode.Normal];
                if( this.outlineDrawing == null )
                {
                    this.ApplyStyle( cache, data );
                    return false;
                }

                bool drawingAdded = false;
                StrokeStyle outlineStroke = null;
                StrokeStyle lineStroke;
                double? width = data.Ql();
                double lineWidth = width.HasValue ? width.GetValueOrDefault() : 0;
                if( lineWidth > 0 )
                {
                    lineStroke = new StrokeStyle( data.k(), lineWidth );
                    if( data.y() != null )
                    {
                        double? borderWidth = data.y().k();
                        double border = borderWidth.HasValue ? borderWidth.GetValueOrDefault() : 1;
                        System.Drawing.Color? borderColor = data.y().y();
                        outlineStroke = new StrokeStyle( borderColor ?? data.k(), border * 2 + lineWidth );
                    }
                }
                else
                {
                    lineStroke = data.y();
                }

                // A drawing built without a pen has no geometry, so it gets the path now and the
                // animated pen has something to stroke.
                if( outlineStroke != null )
                {
                    this.outlineDrawing.Geometry = this.geometry;
                }
                owner.AnimatePen( this.outlineDrawing, outlineStroke, duration );

                if( lineStroke != null )
                {
                    this.lineDrawing.Geometry = this.geometry;
                }
                owner.AnimatePen( this.lineDrawing, lineStroke, duration );

                if( data.Qi() != null && this.startArrowFill != null )
                {
                    StrokeStyle arrowStroke = GetArrowStroke( data.Qi(), data.y() );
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
                    owner.AnimateBrush( this.startArrowFill, GetArrowFill( data.Qi(), data.k() ), duration );
                }

                if( data.QN() != null && this.endArrowFill != null )
                {
                    StrokeStyle arrowStroke = GetArrowStroke( data.QN(), data.y() );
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
                    owner.AnimateBrush( this.endArrowFill, GetArrowFill( data.QN(), data.k() ), duration );
                }

                return drawingAdded;
            }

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
            private ArrowSpec startArrow;
            private ArrowSpec endArrow;
            private StreamGeometry geometry;
            private GeometryDrawing outlineDrawing;
            private GeometryDrawing lineDrawing;
            private GeometryDrawing startArrowFill;
            private GeometryDrawing startArrowOutline;
            private GeometryDrawing endArrowFill;
            private GeometryDrawing endArrowOutline;
        }

        private sealed class PolylineOutline : PolylineOutlineBase, IHitTestable
        {
            internal PolylineOutline( CanvasBase owner, d.CacheMode mode, Pen pen, int[] indices )
                : base( owner, mode, indices )
            {
                this.pen = pen;
            }

            public ZoomCanvas GetOwner()
            {
                return (ZoomCanvas)this.sH();
            }

            /// <summary>
            /// With fewer than two kept points there is no drawing, so nothing is drawn and hit
            /// tests fail.
            /// </summary>
            protected override void RebuildGeometry()
            {
                int[] indices = base.h();
                List<PointD> points = new List<PointD>();
                PointD last = this.GetOwner().@is( indices[0] );
                points.Add( last );
                for( int i = 1; i < indices.Length; i++ )
                {
                    PointD point = this.GetOwner().@is( indices[i] );
                    if( !CanvasBase.uc( last, point ) )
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
                        ctx.BeginFigure( ZoomCanvas.ToWpfPoint( points[0] ), false, false );
                        Point[] rest = new Point[points.Count - 1];
                        for( int i = 0; i < rest.Length; i++ )
                        {
                            rest[i] = ZoomCanvas.ToWpfPoint( points[i + 1] );
                        }
                        ctx.PolyLineTo( rest, true, false );
                    }
                    this.drawing = new GeometryDrawing( null, this.pen, geometry );
                    return;
                }

                this.drawing = null;
            }

            protected override void DrawContent( object context )
            {
                if( this.drawing != null )
                {
                    DrawingContext dc = (DrawingContext)context;
                    dc.DrawDrawing( this.drawing );
                }
            }

            public override void UpdatePen( StrokeStyle stroke, TimeSpan? duration )
            {
                if( this.drawing != null )
                {
                    this.pen = this.GetOwner().AnimatePen( this.drawing, stroke, duration );
                    return;
                }
                this.pen = this.GetOwner().caches[(int)d.CacheMode.Normal].GetPen( stroke, false );
            }

            public bool HitTest( Geometry hitGeometry )
            {
                return this.GetOwner().HitTestDrawing( this.drawing, hitGeometry );
            }

            private Pen pen;
            private GeometryDrawing drawing;
        }

        private sealed class PolygonShape : PolygonElementBase, IHitTestable
        {
            internal PolygonShape( CanvasBase owner, d.CacheMode mode, PolygonData polygon, Brush brush, int firstIndex, int secondIndex )
                : base( owner, mode, polygon, firstIndex, secondIndex )
            {
                this.brush = brush;
            }

            protected override void DrawContent( object context )
            {
                StreamGeometry geometry = new StreamGeometry();
                PointD[] points = base.k();
                using( StreamGeometryContext ctx = geometry.Open() )
                {
                    ctx.BeginFigure( ZoomCanvas.ToWpfPoint( points[0] ), PolygonElementBase.ss( base.h() ), PolygonElementBase.sX( base.h() ) );
                    Point[] rest = new Point[points.Length - 1];
                    for( int i = 0; i < rest.Length; i++ )
                    {
                        rest[i] = ZoomCanvas.ToWpfPoint( points[i + 1] );
                    }
                    ctx.PolyLineTo( rest, true, false );
                }

                DrawingContext dc = (DrawingContext)context;
                dc.DrawGeometry( Brushes.Red, null, geometry );
            }

            public override void UpdatePen( StrokeStyle stroke, TimeSpan? duration )
            {
            }

            public bool HitTest( Geometry hitGeometry )
            {
                return false;
            }

            private Brush brush;
        }

        private sealed class ShapeElement : ShapeElementBase, IHitTestable
        {
            internal ShapeElement( CanvasBase owner, d.CacheMode mode, ShapeKind kind, Pen pen, Brush brush, SizeD size, int positionIndex )
                : base( owner, mode, kind, size, positionIndex )
            {
                this.pen = pen;
                this.brush = brush;
            }

            internal ShapeElement( CanvasBase owner, d.CacheMode mode, ShapeKind kind, Pen pen, Brush brush, int positionIndex, int sizeIndex )
                : base( owner, mode, kind, positionIndex, sizeIndex )
            {
                this.pen = pen;
                this.brush = brush;
            }

            public ZoomCanvas GetOwner()
            {
                return (ZoomCanvas)this.sH();
            }

            /// <summary>
            /// For a hexagon, the left and right points sit at mid height and the others are inset
            /// by a quarter of the height; a 100 by 40 rectangle gives an inset of 10 and x values
            /// 0, 10, 90 and 100. The rounded-rectangle radius of 5 is in model units, so it scales
            /// with zoom. Any other kind throws.
            /// </summary>
            protected override void RebuildGeometry()
            {
                Rect rect = ZoomCanvas.ToWpfRect( base.ss() );
                Geometry geometry;
                switch( base.k() )
                {
                    case ShapeKind.Hexagon:
                        {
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
                    case ShapeKind.Rectangle:
                        geometry = new RectangleGeometry( rect );
                        break;
                    case ShapeKind.RoundedRectangle:
                        double radiusX = 5;
                        double radiusY = 5;
                        geometry = new RectangleGeometry( rect, radiusX, radiusY );
                        break;
                    default:
                        throw new InvalidOperationException( "Invalid shape" );
                }
                this.drawing = new GeometryDrawing( this.brush, this.pen, geometry );
            }

            protected override void DrawContent( object context )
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

            /// <summary>
            /// Before a build, the cached pen is only stored for the next build.
            /// </summary>
            public override void UpdatePen( StrokeStyle stroke, TimeSpan? duration )
            {
                if( this.drawing != null )
                {
                    this.pen = this.GetOwner().AnimatePen( this.drawing, stroke, duration );
                    return;
                }
                this.pen = this.GetOwner().NormalCache.GetPen( stroke, true );
            }

            public override void UpdateFill( FillStyle fill, TimeSpan? duration )
            {
                if( this.drawing != null )
                {
                    this.brush = this.GetOwner().AnimateBrush( this.drawing, fill, duration );
                    return;
                }
                this.brush = this.GetOwner().NormalCache.GetFillBrush( fill, true );
            }

            private GeometryDrawing drawing;
            private Pen pen;
            private Brush brush;
        }

        private sealed class TextElement : TextElementBase, IHitTestable
        {
            internal TextElement( ZoomCanvas owner, d.CacheMode mode, FormattedText text, SizeD size, int index, PointD offset )
                : base( owner, mode, size, index, offset )
            {
                this.text = text;
            }

            public ZoomCanvas GetOwner()
            {
                return (ZoomCanvas)this.sH();
            }

            protected override void DrawContent( object context )
            {
                PointD position = this.GetOwner().@is( base.k() );
                PointD offset = base.h();
                DrawingContext dc = (DrawingContext)context;
                dc.DrawText( this.text, new Point( position.X + offset.X, position.Y - base.rl().Height / 2 + offset.Y ) );
            }

            /// <summary>
            /// Text is never returned by HitTest.
            /// </summary>
            public bool HitTest( Geometry hitGeometry )
            {
                return false;
            }

            private FormattedText text;
        }

        private sealed class LabelElement : LabelElementBase, IHitTestable
        {
            internal LabelElement( ZoomCanvas owner, d.CacheMode mode, FormattedText text, SizeD size, int index, PointD offset )
                : base( owner, mode, size, index, offset )
            {
                this.text = text;
            }

            public ZoomCanvas GetOwner()
            {
                return (ZoomCanvas)this.sH();
            }

            protected override void DrawContent( object context )
            {
                PointD position = this.GetOwner().@is( base.y() );
                PointD offset = base.k();
                DrawingContext dc = (DrawingContext)context;
                dc.DrawText( this.text, new Point( position.X + offset.X, position.Y - base.h().Height / 2 + offset.Y ) );
            }

            public bool HitTest( Geometry hitGeometry )
            {
                return false;
            }

            private FormattedText text;
        }

        private sealed class ImageElement : ImageElementBase, IHitTestable
        {
            /// <summary>
            /// Exactly one of image and imageBrush is set, and DrawContent picks by which one it
            /// is.
            /// </summary>
            internal ImageElement( ZoomCanvas owner, d.CacheMode mode, ImageSource image, int index, PointD offset )
                : base( owner, mode, index, offset )
            {
                ArgumentCheck.h( image, "image" );
                this.image = image;
            }

            internal ImageElement( ZoomCanvas owner, d.CacheMode mode, ImageBrush imageBrush, int index, PointD offset )
                : base( owner, mode, index, offset )
            {
                ArgumentCheck.h( imageBrush, "imageBrush" );
                this.imageBrush = imageBrush;
            }

            public ZoomCanvas GetOwner()
            {
                return (ZoomCanvas)this.sH();
            }

            protected override void DrawContent( object context )
            {
                PointD position = this.GetOwner().@is( base.k() );
                DrawingContext dc = (DrawingContext)context;
                PointD offset = base.y();
                if( this.image != null )
                {
                    dc.DrawImage( this.image, new Rect( position.X + offset.X, position.Y + offset.Y, this.image.Width, this.image.Height ) );
                    return;
                }

                Size size = this.imageBrush.Viewbox.Size;
                dc.DrawRectangle( this.imageBrush, null, new Rect( position.X + offset.X, position.Y + offset.Y, size.Width, size.Height ) );
            }

            public override SizeD GetSize()
            {
                if( this.image != null )
                {
                    return new SizeD( this.image.Width, this.image.Height );
                }

                Size size = this.imageBrush.Viewbox.Size;
                return new SizeD( size.Width, size.Height );
            }

            bool IHitTestable.HitTest( Geometry hitGeometry )
            {
                return false;
            }

            private ImageSource image;
            private ImageBrush imageBrush;
        }

        /// <summary>
        /// Elements that do not implement this are never returned by HitTest.
        /// </summary>
        private interface IHitTestable
        {
            bool HitTest( Geometry hitGeometry );
        }
    }
}
