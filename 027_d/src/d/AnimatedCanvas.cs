/*
 * Holds an animatable drawing surface whose elements refer to layout points by integer index
 * rather than storing coordinates. A point is either fixed, with a non-negative index into
 * fixedPoints, or animated, with a negative index into the parallel lists animatedPoints (from/to
 * pairs) and currentPoints (where it is drawn now). A layout pass must run in order: BeginLayout
 * clears all points, elements and bounds; AddPoint and the Add* element methods fill them while
 * growing the source and target bounds; EndLayout adds the two bound-corner points and then either
 * snaps to the target or schedules an animation whose steps interpolate currentPoints and redraw.
 * Around this sit view helpers (scroll, zoom, mapping through the magnifier) and mouse dispatch,
 * which goes to an interactive layer or along the feature chain.
 */
namespace d {
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	using GaltaVan.Collections;
	using GaltaVan.Diagnostics;
	using GaltaVan.UI;

	public abstract partial class AnimatedCanvas
	{
		/// <summary>
		/// The default border color.
		/// </summary>
		public static readonly Color DefaultBorderColor = Color.Black;

		/// <summary>
		/// The default font name.
		/// </summary>
		public static readonly String DefaultFontName = SystemFonts.DialogFont.FontFamily.Name;

		/// <summary>
		/// The default font size in points.
		/// </summary>
		public static readonly float DefaultFontSizeInPoints = SystemFonts.DialogFont.SizeInPoints / 72 * 96 * 0.9f;

		/// <summary>
		/// Public layout constants; nothing in this class reads them.
		/// </summary>
		public static readonly SizeD DefaultWindowExpansionSize = new SizeD( 4, 0 );

		/// <summary>
		/// The default outline color.
		/// </summary>
		public static readonly Color DefaultOutlineColor = Color.Black;

		/// <summary>
		/// The default font color.
		/// </summary>
		public static readonly Color DefaultFontColor = Color.Black;

		public const double MinWindowOverlapTolerance = 4;

		/// <summary>
		/// The default orthogonal line algorithm.
		/// </summary>
		public const CanvasArrowType DefaultOrthoLineAlgorithm = CanvasArrowType.Q;

		/// <summary>
		/// Public tolerance constant; nothing in this class reads it.
		/// </summary>
		public const double DefaultWindowExtensionTolerance = 4;

		/// <summary>
		/// The default font style.
		/// </summary>
		public const FontStyle DefaultFontStyle = FontStyle.Regular;

		public const float LayoutOrientationPortrait = 90;

		public const double DefaultLayoutScale = 1.0;

		public const double LayoutCleaningParticipationTolerance = 0.5;

		/// <summary>
		/// Matches the four slots of drawObjects, which are indexed by the integer value of a
		/// CanvasLayer.
		/// </summary>
		protected const int DrawModeCount = 4;

		/// <summary>
		/// Created elsewhere; ApplyAnimationStep disposes it on the first animation step after
		/// expandAnimWatchActive is set, then clears the flag so it is disposed only once.
		/// </summary>
		public static StopwatchEx.ActiveStopwatch expandAnimWatch;

		/// <summary>
		/// Static bool indicating whether the expand animation stopwatch is active.
		/// </summary>
		public static bool expandAnimWatchActive;
		/// <summary>
		/// Start and end position of each animated point; the entry at list index i belongs to
		/// point index -(i + 1), and currentPoints[i] always holds its drawn position.
		/// </summary>
		private List<AnimatedPoint> animatedPoints = new List<AnimatedPoint>();
		/// <summary>
		/// When true, redraws paint only elements that intersect the visible region; when false,
		/// EndLayout paints every element.
		/// </summary>
		private bool animated = true;
		private RectangleD? layoutRect;
		private CanvasMagnifier layout;
		public static readonly StopwatchEx expandAnimStopwatch = new StopwatchEx( "ExpandAnim" );
		/// <summary>
		/// Kept the same length as animatedPoints, since AddPoint appends to both together, so
		/// Interpolate can write by the same list index.
		/// </summary>
		private List<PointD> currentPoints = new List<PointD>();
		/// <summary>
		/// Point indexes that OffsetSourcePoints moves; filled by AddPoint with option b and
		/// cleared by BeginLayout and EndLayout, so offsets apply only between those two calls.
		/// </summary>
		private List<int> sourceOffsetIndexes = new List<int>();
		/// <summary>
		/// Point indexes that OffsetTargetPoints moves; filled by AddPoint with option H and
		/// cleared the same way as sourceOffsetIndexes.
		/// </summary>
		private List<int> targetOffsetIndexes = new List<int>();
		/// <summary>
		/// One element list per draw layer; the fourth slot is null and BeginLayout skips it when
		/// clearing.
		/// </summary>
		private List<CanvasElement>[] drawObjects = new List<CanvasElement>[] {
			new List<CanvasElement>(),
			new List<CanvasElement>(),
			new List<CanvasElement>(),
			null
		};
		/// <summary>
		/// Union of the start positions of everything added during the current layout pass;
		/// RectangleD.Empty means nothing has been added yet.
		/// </summary>
		private RectangleD sourceBounds;
		private AnimationController animationController;
		/// <summary>
		/// Animated or fixed point indexes created by EndLayout for the corners of the layout
		/// bounds; LayoutBounds reads them.
		/// </summary>
		private int bottomRightIndex;
		private int topLeftIndex;
		private ICanvasMouseHandler interactiveLayer;
		private ICanvasContainer container;
		private FillProperties extendedBorderBrush;
		private FillProperties borderBrush;
		private PenProperties outlinePen;
		private TextProperties labelFont;
		private HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center;
		/// <summary>
		/// Ordered chain of features that receive mouse events; SetFeatures replaces it.
		/// </summary>
		private Dvl[] features = ArrayUtilities<Dvl>.Empty;
		private SizeD gridSize = new SizeD( 30, 30 );
		private double maximumScale = 1;
		private double minimumScale = 0;
		private ICoordinateTransform options;
		private TimeSpan? animationDuration;
		/// <summary>
		/// Target bounds of the previous pass, saved by BeginLayout so EndLayout raises
		/// TargetBoundsChanged only when they differ.
		/// </summary>
		private RectangleD previousTargetBounds;
		private RectangleD targetBounds;
		private VerticalAlignment verticalAlignment;
		private List<PointD> fixedPoints = new List<PointD>();
		/// <summary>
		/// Replaced by a new object at the end of each layout and on each animation step, so a
		/// token read earlier differs by reference from the current one.
		/// </summary>
		private object layoutToken = new object();

		protected AnimatedCanvas( ICanvasContainer container, AnimationController animationController )
		{
			// The container is required because the view and render helpers read its rectangles
			// and draw through it; the animation controller may be null and is then created
			// lazily.
			ArgumentChecker.CheckNotNull( container, "container" );
			this.container = container;
			this.animationController = animationController;
		}

		/// <summary>
		/// Event corresponding to <see cref="LayoutRect"/> property being changed.
		/// </summary>
		public event EventHandler LayoutRectChanged;

		public event EventHandler LayoutUpdated;

		/// <summary>
		/// Event corresponding to <see cref="TargetBounds"/> property being changed.
		/// </summary>
		public event EventHandler TargetBoundsChanged;

		public event EventHandler ViewChanged;

		public event EventHandler ViewportChanged;

		public event EventHandler ContentChanged;

		public abstract DHe LayoutSource { get; }

		public abstract PointD Location { get; }

		public abstract double BaseScale { get; }

		public abstract double Scale { get; set; }

		public abstract CanvasMagnifier CreateLayout( DHe source );

		public abstract ICanvasTimer CreateTimer( TimeSpan interval, EventHandler handler );

		public abstract CanvasElement HitTest( PointD point );

		public abstract SizeD MeasureImage( CanvasImage bitmap );

		public abstract PointD ToLayout( PointD point );

		public abstract RectangleD ToLayout( RectangleD rect );

		public abstract void Refresh( bool immediate );

		public abstract PointD FromLayout( PointD point );

		public abstract RectangleD FromLayout( RectangleD rect );

		protected abstract ArrowElement CreateAreaObject( PathProperties style, FillProperties brush, int startIndex, int endIndex, ElementAnimation animation );

		protected abstract ArrowPolylineElement CreateCurveObject( LineAppearance style, int[] indexes, ElementAnimation animation );

		protected abstract DvZ CreateTextObject( string text, TextProperties font, int index, PointD alignment, ElementAnimation animation );

		protected abstract ImageElement CreateImageObject( CanvasImage bitmap, int index, PointD alignment, ElementAnimation animation );

		protected abstract PolylineElement CreatePolylineObject( PenProperties pen, int[] indexes, ElementAnimation animation );

		protected abstract ShapeElement CreateShapeObject( CanvasShapeType shape, PenProperties pen, FillProperties brush, SizeD size, int index, ElementAnimation animation );

		protected abstract ShapeElement CreateShapeObject( CanvasShapeType shape, PenProperties pen, FillProperties brush, int startIndex, int endIndex, ElementAnimation animation );

		protected abstract Dvt CreateLabelObject( string text, TextProperties font, int index, PointD alignment, ElementAnimation animation );

		protected abstract AnimationController CreateAnimationController();

		/// <summary>
		/// The layout point shown at the view's top left corner.
		/// </summary>
		public abstract PointD ViewOrigin { get; set; }

		/// <summary>
		/// Moves the view to the scale and origin, animated over the duration.
		/// </summary>
		public abstract void SetView( double scale, PointD origin, bool animate, TimeSpan duration );

		/// <summary>
		/// Changes scale and origin as little as needed for the view at that scale to show validRect.
		/// </summary>
		protected abstract void ConstrainToRect( ref double scale, RectangleD validRect, ref PointD origin );

		/// <summary>
		/// The current view transform. Draw objects compare it by reference to know when their cached
		/// bounds and resources are stale, so a new object is returned after each change.
		/// </summary>
		public abstract object CanvasTransform { get; }

		/// <summary>
		/// The area of the canvas on the screen.
		/// </summary>
		public abstract RectangleD CanvasRegion { get; }

		/// <summary>
		/// Get or set the rectangle, in virtual coordinates, from which the graph should be layouted.
		/// </summary>
		public RectangleD? LayoutRect
		{
			get
			{
				return this.layoutRect;
			}
			set
			{
				var prevValue = this.layoutRect;
				var newValue = value;

				// Raises LayoutRectChanged only on a real change: null to value, value to null, or
				// two unequal values. Assigning the same rectangle again does nothing.
				if( prevValue == null && value != null
					|| prevValue != null && value == null
					|| prevValue != null && value != null && !prevValue.Equals( newValue.Value ) )
				{
					this.layoutRect = value;
					OnLayoutRectChanged();
				}
			}
		}

		public CanvasMagnifier Layout
		{
			get { return this.layout; }
			set { this.layout = value; }
		}

		public AnimationController AnimationController
		{
			get
			{
				// Created lazily on first use through the derived class's factory, so every access
				// after that returns the same controller.
				if( this.animationController == null )
					this.animationController = CreateAnimationController();
				return this.animationController;
			}
			protected set
			{
				// May be set once, or set again to the same instance; replacing an existing
				// controller throws.
				if( this.animationController != null && this.animationController != value )
					throw new InvalidOperationException( "AnimationController can only be initially assigned, not changed." );

				this.animationController = value;
			}
		}

		public RectangleD LayoutBounds
		{
			get
			{
				// Both corners are read from currentPoints when EndLayout made them animated, so
				// during an animation the rectangle moves from the source bounds to the target
				// bounds.
				PointD minPoint = GetCurrentPoint( this.topLeftIndex );
				PointD maxPoint = GetCurrentPoint( this.bottomRightIndex );
				return new RectangleD( minPoint, maxPoint );
			}
		}

		/// <summary>
		/// Whether the layout should be animated.
		/// </summary>
		public bool Animated
		{
			get
			{
				return this.animated;
			}
			set
			{
				this.animated = value;
			}
		}

		/// <summary>
		/// Get the container managed by this controller.
		/// </summary>
		public ICanvasContainer Container
		{
			get { return container; }
		}

		public FillProperties ExtendedBorderBrush
		{
			get
			{
				if( extendedBorderBrush == null )
				{
					// The default font color at alpha 64 out of 255, so the border fill is a
					// light, translucent version of it.
					Color color = DefaultFontColor;
					extendedBorderBrush = new FillProperties( Color.FromArgb( 64, color.R, color.G, color.B ) );
				}
				return extendedBorderBrush;
			}
		}

		public FillProperties BorderBrush
		{
			get
			{
				if( borderBrush == null )
					borderBrush = new FillProperties( DefaultBorderColor );
				return borderBrush;
			}
		}

		public PenProperties OutlinePen
		{
			get
			{
				if( outlinePen == null )
					outlinePen = new PenProperties()
					 {
						 Color = DefaultOutlineColor,
						 Width = 1.0
					 };
				return outlinePen;
			}
		}

		public TextProperties LabelFont
		{
			get
			{
				if( labelFont == null )
					labelFont = new TextProperties( DefaultFontName, DefaultFontSizeInPoints, DefaultFontStyle, DefaultFontColor );
				return labelFont;
			}
		}

		/// <summary>
		/// Gets or sets HorizontalAlignment.
		/// </summary>
		public HorizontalAlignment HorizontalAlignment
		{
			get
			{
				return horizontalAlignment;
			}
			set
			{
				horizontalAlignment = value;
			}
		}

		public SizeD MouseHoverTolerance
		{
			get
			{
				Size mouseHoverSize = System.Windows.Forms.SystemInformation.MouseHoverSize;
				// The system hover area is multiplied by Scale, so the tolerance changes with the
				// zoom level.
				return new SizeD( mouseHoverSize.Width * Scale, mouseHoverSize.Height * Scale );
			}
		}

		public TimeSpan ZoomAnimationDuration
		{
			get
			{
				return TimeSpan.FromMilliseconds( 200 );
			}
		}

		public bool HasAnimation
		{
			get
			{
				// True while the controller still holds scheduled groups, as after EndLayout has
				// started an animation.
				return AnimationController.HasPendingGroups;
			}
		}

		public SizeD GridSize
		{
			get
			{
				return gridSize;
			}
			set
			{
				gridSize = value;
			}
		}

		public double MaximumScale
		{
			get { return this.maximumScale; }
			set { this.maximumScale = value; }
		}

		public double MinimumScale
		{
			get { return this.minimumScale; }
			set { this.minimumScale = value; }
		}

		public TimeSpan ExpandCollapseDuration
		{
			get
			{
				return TimeSpan.FromMilliseconds( 100 );
			}
		}

		public ICoordinateTransform Options
		{
			get
			{
				return this.options;
			}
			set
			{
				this.options = value;
			}
		}

		public TimeSpan RelayoutDuration
		{
			get
			{
				return TimeSpan.FromMilliseconds( 120 );
			}
		}

		public TimeSpan? AnimationDuration
		{
			get { return animationDuration; }
		}

		public RectangleD TargetBounds
		{
			get { return targetBounds; }
		}

		public RectangleD ViewBounds
		{
			get
			{
				// Width and height come from the container's b rectangle converted to layout
				// coordinates; the location is the view origin, not the converted rectangle's
				// location.
				RectangleD bounds = ToLayout( container.b );
				PointD location = ViewOrigin;
				var rectD = new RectangleD( location.X, location.Y, bounds.Width, bounds.Height );
				return rectD;
			}
		}

		/// <summary>
		/// Gets or sets the vertical alignment in the container
		/// </summary>
		public VerticalAlignment VerticalAlignment
		{
			get
			{
				return verticalAlignment;
			}
			set
			{
				verticalAlignment = value;
			}
		}

		public RectangleD ViewRect
		{
			get
			{
				RectangleD bounds = ToLayout( container.l );
				PointD location = ViewOrigin;
				var rectD = new RectangleD( location.X, location.Y, bounds.Width, bounds.Height );
				return rectD;
			}
			set
			{
				// Only a move is applied: the value is used when its size equals that of
				// ViewBounds, and any other size is ignored. Scale never changes here.
				RectangleD viewBounds = ViewBounds;
				if( viewBounds != value && viewBounds.Size == value.Size )
				{
					ViewOrigin = value.Location;
				}
			}
		}

		internal object LayoutToken
		{
			get { return layoutToken; }
		}

		/// <summary>
		/// Combines two brushes.
		/// </summary>
		/// <param name="a">The brush to take if value specified.</param>
		/// <param name="b">The brush to default to.</param>
		/// <returns>The combined brush.</returns>
		public static FillProperties OverrideLayout( FillProperties a, FillProperties b )
		{
			if( a == null )
				return b;

			// A brush with neither fill set takes both of b's fills as a new object. When a lacks
			// both fills, b must not be null.
			if( a.FillStart == null && a.FillEnd == null )
				return new FillProperties( b.FillStart, b.FillEnd );
			return a;
		}

		/// <summary>
		/// Combines two pens.
		/// </summary>
		/// <param name="a">The pen to take if value specified.</param>
		/// <param name="b">The pen to default to.</param>
		/// <returns>The combined pen.</returns>
		public static PenProperties OverrideLayout( PenProperties a, PenProperties b )
		{
			if( a == null )
				return b;

			// Each missing field is taken from b into a new pen, so a is never modified. For
			// example, a pen with Color set and no Width gets b's Width and keeps its own Color.
			if( a.Color == null || a.Width == null )
			{
				var newPen = new PenProperties();

				newPen.Color = a.Color ?? b.Color;
				newPen.Width = a.Width ?? b.Width;

				return newPen;
			}

			return a;
		}

		/// <summary>
		/// Combines two fonts.
		/// </summary>
		/// <param name="a">The font to take if value specified.</param>
		/// <param name="b">The font to default to.</param>
		/// <returns>The combined font.</returns>
		public static TextProperties OverrideLayout( TextProperties a, TextProperties b )
		{
			if( a == null )
				return b;

			// Each missing font field is filled from b into a new TextProperties, leaving a
			// unchanged; a font with all four fields set is returned as it is.
			if( a.FontColor == null || a.FontName == null || a.FontStyle == null || a.FontSize == null )
				return new TextProperties( a.FontName ?? b.FontName, a.FontSize ?? b.FontSize, a.FontStyle ?? b.FontStyle, a.FontColor ?? b.FontColor );

			return a;
		}

		/// <summary>
		/// Returns the line segment direction based on the start and end points
		/// </summary>
		/// <param name="start">Line segment start point</param>
		/// <param name="end">Line segment end point</param>
		/// <returns>The calculated line segment direction</returns>
		public static LineDirection GetLineSegmentDirection( PointD start, PointD end )
		{
			// Equal X and equal Y gives N (a zero-length segment); equal X alone gives A; equal Y
			// alone gives s; otherwise Q. Equality uses EqualsDelta's 0.1 tolerance.
			if( EqualsDelta( start.X, end.X ) )
				return EqualsDelta( start.Y, end.Y ) ? LineDirection.N : LineDirection.A;
			return EqualsDelta( start.Y, end.Y ) ? LineDirection.s : LineDirection.Q;
		}

		/// <summary>
		/// Returns true if at least one of the indexes is less than zero.
		/// </summary>
		public static bool HasAnimatedIndex( int[] indexes )
		{
			// An empty array returns false.
			for( int index = 0; index < indexes.Length; ++index )
			{
				if( indexes[ index ] < 0 )
					return true;
			}

			return false;
		}

		public static bool IsAnimatedIndex( int pointIndex )
		{
			// Negative indexes refer to animatedPoints and non-negative ones to fixedPoints.
			return pointIndex < 0;
		}

		/// <summary>
		/// Compares two doubles, and determines whether the doubles are equal.
		/// </summary>
		/// <param name="d1">The first <see cref="Double"/> to compare.</param>
		/// <param name="d2">The second <see cref="Double"/> to compare.</param>
		/// <returns>True if <paramref name="d1"/> equals <paramref name="d2"/>; false otherwise.</returns>
		public static bool EqualsDelta( double d1, double d2 )
		{
			// Strict tolerance of 0.1: values 0.05 apart count as equal, values 0.2 apart do not.
			return ( Math.Abs( d1 - d2 ) < 0.1 );
		}

		/// <summary>
		/// Compares two points, and determines whether the points are equal.
		/// </summary>
		/// <param name="p1">The first <see cref="PointD"/> to compare.</param>
		/// <param name="p2">The second <see cref="PointD"/> to compare.</param>
		/// <returns>True if <paramref name="p1"/> equals <paramref name="p2"/>; false otherwise.</returns>
		public static bool EqualsDelta( PointD p1, PointD p2 )
		{
			return ( Math.Abs( p1.X - p2.X ) < 0.1 &&
				Math.Abs( p1.Y - p2.Y ) < 0.1 );
		}

		public int AddPoint( PointD from, PointD to, PointOptions options )
		{
			// A point that does not move and takes no source or target offset is stored as a fixed
			// point, which keeps animatedPoints small. With b or H set it stays animated even when
			// from equals to, so its two ends can be offset separately later.
			if( from == to &&
				( options & ( PointOptions.b | PointOptions.H ) ) == 0 )
			{
				return AddPoint( from, options );
			}

			// Both ends are checked for NaN and infinity before anything is stored, so a failed
			// call leaves the lists unchanged.
			if( double.IsNaN( from.X ) || double.IsInfinity( from.X ) )
				throw new ArgumentException();
			if( double.IsNaN( from.Y ) || double.IsInfinity( from.Y ) )
				throw new ArgumentException();
			if( double.IsNaN( to.X ) || double.IsInfinity( to.X ) )
				throw new ArgumentException();
			if( double.IsNaN( to.Y ) || double.IsInfinity( to.Y ) )
				throw new ArgumentException();

			int index = animatedPoints.Count;

			animatedPoints.Add( new AnimatedPoint( from, to ) );
			currentPoints.Add( from );

			// Encodes the list position as a negative index: the first animated point (position 0)
			// becomes -1, the third (position 2) becomes -3. ToListIndex reverses this.
			int pointIndex = -index - 1;
			// Option b takes precedence over H; a point is never put in both offset lists.
			if( ( options & PointOptions.b ) != 0 )
				sourceOffsetIndexes.Add( pointIndex );
			else if( ( options & PointOptions.H ) != 0 )
				targetOffsetIndexes.Add( pointIndex );

			// With option R the source bounds grow by the start position (currentPoints holds it
			// until the next Interpolate) and the target bounds by the end position.
			if( ( options & PointOptions.R ) != 0 )
			{
				IncludeInTargetBounds( pointIndex );
				IncludeInSourceBounds( pointIndex );
			}
			return pointIndex;
		}

		public int AddPoint( PointD location, PointOptions options )
		{
			if( double.IsNaN( location.X ) || double.IsInfinity( location.X ) )
				throw new ArgumentException();
			if( double.IsNaN( location.Y ) || double.IsInfinity( location.Y ) )
				throw new ArgumentException();

			// Fixed indexes are the plain list position, starting at 0.
			int index = fixedPoints.Count;

			fixedPoints.Add( location );

			if( ( options & PointOptions.R ) != 0 )
			{
				IncludeInTargetBounds( index );
				IncludeInSourceBounds( index );
			}
			if( ( options & PointOptions.b ) != 0 )
				sourceOffsetIndexes.Add( index );
			else if( ( options & PointOptions.H ) != 0 )
				targetOffsetIndexes.Add( index );

			return index;
		}

		public ArrowElement AddArea( CanvasLayer drawMode, PathProperties style, FillProperties brush, int startIndex, int endIndex, ElementAnimation animation )
		{
			ArrowElement areaObject = CreateAreaObject( style, brush, startIndex, endIndex, animation );
			GetDrawObjects( drawMode ).Add( areaObject );
			return areaObject;
		}

		public ArrowElement AddArea( CanvasLayer drawMode, PathProperties style, FillProperties brush, int startIndex, int endIndex )
		{
			return AddArea( drawMode, style, brush, startIndex, endIndex, ElementAnimation.d );
		}

		public ArrowPolylineElement AddCurve( CanvasLayer drawMode, LineAppearance style, int[] indexes, ElementAnimation animation )
		{
			ArrowPolylineElement curveObject = CreateCurveObject( style, indexes, animation );
			GetDrawObjects( drawMode ).Add( curveObject );
			return curveObject;
		}

		public ArrowPolylineElement AddCurve( CanvasLayer drawMode, LineAppearance style, int[] indexes )
		{
			return AddCurve( drawMode, style, indexes, ElementAnimation.d );
		}

		public DvZ AddText( CanvasLayer drawMode, string text, TextProperties font, int index, PointD alignment, ElementAnimation animation )
		{
			DvZ textObject = CreateTextObject( text, font, index, alignment, animation );
			GetDrawObjects( drawMode ).Add( textObject );
			return textObject;
		}

		public DvZ AddText( CanvasLayer drawMode, string text, TextProperties font, int index, PointD alignment )
		{
			return AddText( drawMode, text, font, index, alignment, ElementAnimation.d );
		}

		public ImageElement AddImage( CanvasLayer drawMode, CanvasImage bitmap, int index, PointD alignment, ElementAnimation animation )
		{
			ImageElement imageObject = CreateImageObject( bitmap, index, alignment, animation );
			GetDrawObjects( drawMode ).Add( imageObject );
			return imageObject;
		}

		public ImageElement AddImage( CanvasLayer drawMode, CanvasImage bitmap, int index, PointD alignment )
		{
			return AddImage( drawMode, bitmap, index, alignment, ElementAnimation.d );
		}

		public PolylineElement AddPolyline( CanvasLayer drawMode, PenProperties pen, int[] indexes, ElementAnimation animation )
		{
			PolylineElement polylineObject = CreatePolylineObject( pen, indexes, animation );
			GetDrawObjects( drawMode ).Add( polylineObject );
			return polylineObject;
		}

		public PolylineElement AddPolyline( CanvasLayer drawMode, PenProperties pen, int[] indexes )
		{
			return AddPolyline( drawMode, pen, indexes, ElementAnimation.d );
		}

		public ShapeElement AddShape( CanvasLayer drawMode, CanvasShapeType shape, PenProperties pen, FillProperties brush, SizeD size, int index, ElementAnimation animation )
		{
			ShapeElement shapeObject = CreateShapeObject( shape, pen, brush, size, index, animation );
			GetDrawObjects( drawMode ).Add( shapeObject );
			// Unless the animation is N, a box of the given size centred on the point is added to
			// both bounds. For example, size (20, 10) at (100, 100) adds the box from (90, 95) to
			// (110, 105).
			if( animation != ElementAnimation.N )
			{
				IncludeInTargetBounds( index, size );
				IncludeInSourceBounds( index, size );
			}
			return shapeObject;
		}

		public ShapeElement AddShape( CanvasLayer drawMode, CanvasShapeType shape, PenProperties pen, FillProperties brush, SizeD size, int index )
		{
			return AddShape( drawMode, shape, pen, brush, size, index, ElementAnimation.d );
		}

		public ShapeElement AddShape( CanvasLayer drawMode, CanvasShapeType shape, PenProperties pen, FillProperties brush, int startIndex, int endIndex, ElementAnimation animation )
		{
			ShapeElement shapeObject = CreateShapeObject( shape, pen, brush, startIndex, endIndex, animation );
			GetDrawObjects( drawMode ).Add( shapeObject );
			if( animation != ElementAnimation.N )
			{
				// The start point is taken as the left-top corner and the end point as the
				// right-bottom corner of the area added to both bounds.
				IncludeInTargetBounds( startIndex, endIndex );
				IncludeInSourceBounds( startIndex, endIndex );
			}
			return shapeObject;
		}

		public ShapeElement AddShape( CanvasLayer drawMode, CanvasShapeType shape, PenProperties pen, FillProperties brush, int startIndex, int endIndex )
		{
			return AddShape( drawMode, shape, pen, brush, startIndex, endIndex, ElementAnimation.d );
		}

		public Dvt AddLabel( CanvasLayer drawMode, string text, TextProperties font, int index, PointD alignment, ElementAnimation animation )
		{
			Dvt labelObject = CreateLabelObject( text, font, index, alignment, animation );
			GetDrawObjects( drawMode ).Add( labelObject );
			return labelObject;
		}

		public Dvt AddLabel( CanvasLayer drawMode, string text, TextProperties font, int index, PointD alignment )
		{
			return AddLabel( drawMode, text, font, index, alignment, ElementAnimation.d );
		}

		public void OffsetSourcePoints( PointD offset )
		{
			// Uses the indexes recorded since BeginLayout; after EndLayout clears them this moves
			// nothing.
			foreach( int index in sourceOffsetIndexes )
				OffsetSourcePoint( index, offset );
		}

		public void OffsetTargetPoints( PointD offset )
		{
			foreach( int index in targetOffsetIndexes )
				OffsetTargetPoint( index, offset );
		}

		private void OffsetSourcePoint( int index, PointD offset )
		{
			// Only animated points move their start; a fixed point has one position shared by
			// source and target, so it is left unchanged here.
			if( index < 0 )
			{
				int i = ToListIndex( index );
				AnimatedPoint point = animatedPoints[ i ];
				// AnimatedPoint is immutable, so the list entry is replaced with a new value
				// rather than edited.
				animatedPoints[ i ] = new AnimatedPoint( new PointD( point.From.X + offset.X, point.From.Y + offset.Y ),
					point.To );
			}
		}

		private void OffsetTargetPoint( int index, PointD offset )
		{
			if( index < 0 )
			{
				int i = ToListIndex( index );
				AnimatedPoint point = animatedPoints[ i ];
				animatedPoints[ i ] = new AnimatedPoint( point.From, new PointD( point.To.X + offset.X, point.To.Y + offset.Y ) );
			}
			else
			{
				// A fixed point has no separate start, so its single position is moved.
				var fixedPoint = fixedPoints[ index ];
				fixedPoints[ index ] = new PointD( fixedPoint.X + offset.X, fixedPoint.Y + offset.Y );
			}
		}

		public void ConstrainViewOrigin( RectangleD validRect, ref PointD origin )
		{
			// A local copy of Scale is passed, so any scale change made by ConstrainToRect is
			// discarded and only the origin comes back to the caller.
			double scaleToUse = this.Scale;
			ConstrainToRect( ref scaleToUse, validRect, ref origin );
		}

		public void InvalidateCache()
		{
			// Opens a batch on the controller; EndLayout closes it through InvalidateCache(null).
			AnimationController.BeginBatch();
		}

		public virtual void BeginLayout( TimeSpan? duration )
		{
			// Saves the old target bounds for EndLayout's change test, then empties both bounds so
			// the coming Add* calls rebuild them from nothing.
			previousTargetBounds = targetBounds;
			targetBounds = RectangleD.Empty;
			sourceBounds = RectangleD.Empty;

			foreach( var list in drawObjects )
			{
				if( list != null )
					list.Clear();
			}
			this.animatedPoints.Clear();
			this.currentPoints.Clear();
			this.fixedPoints.Clear();
			// A null duration makes EndLayout snap straight to the target positions without an
			// animation.
			this.animationDuration = duration;
			this.sourceOffsetIndexes.Clear();
			this.targetOffsetIndexes.Clear();
			InvalidateCache();
		}

		public void BeginInteractive( ICanvasMouseHandler interactive )
		{
			// Ending the previous layer releases its mouse capture before capture is taken again
			// for the new one.
			if( this.interactiveLayer != null )
				EndInteractive();

			this.interactiveLayer = interactive;
			container.CaptureMouse();
		}

		public void InvalidateCache( DHH image )
		{
			AnimationController.EndBatch( image );
		}

		public virtual void EndLayout()
		{
			if( !sourceBounds.IsEmpty && !targetBounds.IsEmpty )
			{
				// The corners run from the source bounds to the target bounds, so LayoutBounds
				// animates with the content. When either bounds is still empty, both corners
				// become fixed points at the default location.
				topLeftIndex = AddPoint( sourceBounds.Location, targetBounds.Location, PointOptions.O );
				bottomRightIndex = AddPoint( new PointD( sourceBounds.Right, sourceBounds.Bottom ), new PointD( targetBounds.Right, targetBounds.Bottom ), PointOptions.O );
			}
			else
			{
				topLeftIndex = AddPoint( default( PointD ), PointOptions.O );
				bottomRightIndex = AddPoint( default( PointD ), PointOptions.O );
			}
			// Offsets apply only during a layout pass, so they stop here, after the corner points
			// have been added.
			sourceOffsetIndexes.Clear();
			targetOffsetIndexes.Clear();

			// The token is renewed after the final points exist and before anything is drawn or
			// any event is raised.
			RenewLayoutToken();
			if( animationDuration != null )
				StartAnimation( animationDuration.Value );
			else
			{
				// Without a duration, every animated point jumps to its end position before
				// painting.
				Interpolate( 1.0 );

				if( animated )
					RenderVisible();
				else
					RenderAll();
			}
			// Closes the batch opened by BeginLayout, then raises the events, and finally clears
			// the duration so the next pass starts without one.
			this.InvalidateCache( null );
			if( previousTargetBounds != targetBounds )
				this.OnTargetBoundsChanged( EventArgs.Empty );
			this.OnLayoutUpdated( EventArgs.Empty );
			animationDuration = null;
		}

		public PointD GetTargetPoint( int index )
		{
			if( index < 0 )
				return animatedPoints[ -( index + 1 ) ].To;
			return fixedPoints[ index ];
		}

		public PenProperties GetEffectiveOutlinePen( PenProperties pen )
		{
			return OverrideLayout( pen, OutlinePen );
		}

		public IList<Dvl> GetFeatures()
		{
			return features;
		}

		public PointD GetCurrentPoint( int index )
		{
			if( index < 0 )
				return currentPoints[ -( index + 1 ) ];
			return fixedPoints[ index ];
		}

		public PointD GetInterpolatedPoint( int index, double time )
		{
			if( index < 0 )
			{
				AnimatedPoint point = animatedPoints[ -( index + 1 ) ];
				// Linear blend with no clamping, unlike Interpolate: time 0.5 from (0, 0) to (10,
				// 20) gives (5, 10), and a time above 1 lands beyond the end point.
				return new PointD( point.From.X + ( point.To.X - point.From.X ) * time,
					point.From.Y + ( point.To.Y - point.From.Y ) * time );
			}
			return fixedPoints[ index ];
		}

		public PointD GetSourcePoint( int index )
		{
			if( index < 0 )
				return animatedPoints[ -( index + 1 ) ].From;
			return fixedPoints[ index ];
		}

		public void EndInteractive()
		{
			// Does nothing when no layer is active, so repeated calls release capture only once.
			if( interactiveLayer != null )
			{
				interactiveLayer = null;
				container.ReleaseCapture();
			}
		}

		public void RenderVisible()
		{
			RenderVisible( Container );
		}

		public void Render( CanvasLayer drawMode, object context, RectangleD bounds )
		{
			foreach( CanvasElement drawObject in GetDrawObjects( drawMode ) )
			{
				// Only elements that intersect the given bounds are painted, in the order they
				// were added.
				if( drawObject.Intersects( bounds ) )
					drawObject.Paint( context );
			}
		}

		public void SetFeatures( ICollection<Dvl> newFeatures )
		{
			// Old features are stopped before the new ones start, and each new feature is started
			// with this canvas.
			foreach( Dvl feature in features )
				feature.Stop();

			// A null result from the conversion becomes the empty array, so the mouse handlers can
			// always loop over features.
			features = global::f.rH.ToArray<Dvl>( newFeatures ) ?? ArrayUtilities<Dvl>.Empty;

			foreach( Dvl feature in features )
				feature.Start( this );
		}

		public void Update()
		{
		}

		public void BeginAnimation()
		{
			AnimationController.FlushPending();
		}

		public RectangleD? MapRect( RectangleD rect )
		{
			// Points and rectangles pass through unchanged unless a magnifier is set and selected.
			if( layout != null && layout.Selected )
			{
				return layout.MapRectangle( rect );
			}
			return new RectangleD?( rect );
		}

		public PointD? MapPoint( PointD point )
		{
			if( layout != null && layout.Selected )
			{
				return layout.MapPoint( point );
			}
			return new PointD?( point );
		}

		public void ScrollIntoView( RectangleD rect, TimeSpan duration )
		{
			var origin = ViewOrigin;
			ConstrainViewOrigin( rect, ref origin );
			// SetView is called only when constraining actually moved the origin, so a rectangle
			// already in view causes no view change.
			if( origin != ViewOrigin )
			{
				SetView( Scale, origin, true, duration );
			}
		}

		public void ScrollIntoView( RectangleD rect )
		{
			ScrollIntoView( rect, TimeSpan.Zero );
		}

		public void ZoomAt( double factor, PointD location )
		{
			double updatedScale = Scale * factor;

			// apply min/max constraints
			if( updatedScale > MaximumScale )
				updatedScale = MaximumScale;
			if( updatedScale < MinimumScale )
				updatedScale = MinimumScale;

			if( updatedScale == Scale )
				return;

			var origin = ViewOrigin;

			// Compute the new view origin
			var newOrigin = new PointD(
				location.X - ( location.X - origin.X ) / factor,
				location.Y - ( location.Y - origin.Y ) / factor
				);

			SetView( updatedScale, newOrigin, true, TimeSpan.Zero );
		}

		protected IList<CanvasElement> GetDrawObjects( CanvasLayer drawMode )
		{
			// The CanvasLayer value is used directly as the array position.
			return drawObjects[ ( int )drawMode ];
		}

		protected void IncludeInSourceBounds( int startIndex, int endIndex )
		{
			var startPoint = GetCurrentPoint( startIndex );
			var endPoint = GetCurrentPoint( endIndex );
			// The start point is taken as left-top and the end point as right-bottom of the added
			// area; current positions are used, which until the next Interpolate are the start
			// positions.
			Union( startPoint, endPoint, ref sourceBounds );
		}

		protected void IncludeInSourceBounds( int index )
		{
			var point = GetCurrentPoint( index );
			Union( point, ref sourceBounds );
		}

		protected void IncludeInTargetBounds( int startIndex, int endIndex )
		{
			// Target points are used so targetBounds describes where everything ends up after the
			// animation.
			PointD startPoint = GetTargetPoint( startIndex );
			PointD endPoint = GetTargetPoint( endIndex );
			Union( startPoint, endPoint, ref targetBounds );
		}

		protected void IncludeInTargetBounds( int index )
		{
			var point = GetTargetPoint( index );
			Union( point, ref targetBounds );
		}

		protected virtual void OnLayoutRectChanged()
		{
			if( this.LayoutRectChanged != null )
				this.LayoutRectChanged( this, EventArgs.Empty );
		}

		protected virtual void OnLayoutUpdated( EventArgs e )
		{
			if( LayoutUpdated != null )
				LayoutUpdated( this, e );
		}

		protected virtual void OnTargetBoundsChanged( EventArgs e )
		{
			if( TargetBoundsChanged != null )
				TargetBoundsChanged( this, e );
		}

		protected virtual void OnViewChanged( EventArgs e )
		{
			if( ViewChanged != null )
				ViewChanged( this, e );
		}

		protected virtual void OnViewportChanged( EventArgs e )
		{
			if( ViewportChanged != null )
				ViewportChanged( this, e );
		}

		protected virtual void OnContentChanged( EventArgs e )
		{
			if( ContentChanged != null )
				ContentChanged( this, e );
			// Visible content is redrawn only when animated is true.
			if( animated )
				RenderVisible();
		}

		/// <summary>
		/// An active interactive layer receives events exclusively. Otherwise features run in order
		/// until one sets Finished to stop the chain. The handlers below follow the same rule.
		/// </summary>
		protected void OnMouseDown( CanvasMouseButtonEventArgs args )
		{
			if( interactiveLayer != null )
			{
				interactiveLayer.MouseDown( args );
				return;
			}

			foreach( Dvl feature in features )
			{
				ICanvasMouseHandler mouseHandler = feature.MouseHandler;
				if( mouseHandler != null )
					mouseHandler.MouseDown( args );

				// Finished is checked after every feature, including those without a handler, so a
				// feature earlier in the chain can stop those after it.
				if( args.Finished )
					return;
			}
		}

		protected void OnMouseEnter( CanvasMouseEventArgs args )
		{
			if( interactiveLayer != null )
			{
				interactiveLayer.MouseEnter( args );
				return;
			}

			foreach( Dvl feature in features )
			{
				ICanvasMouseHandler mouseHandler = feature.MouseHandler;
				if( mouseHandler != null )
					mouseHandler.MouseEnter( args );

				if( args.Finished )
					return;
			}
		}

		protected void OnMouseLeave( CanvasMouseEventArgs args )
		{
			if( interactiveLayer != null )
			{
				interactiveLayer.MouseLeave( args );
				return;
			}

			foreach( Dvl feature in features )
			{
				ICanvasMouseHandler mouseHandler = feature.MouseHandler;
				if( mouseHandler != null )
					mouseHandler.MouseLeave( args );

				if( args.Finished )
					return;
			}
		}

		protected void OnMouseMove( CanvasMouseEventArgs args )
		{
			if( interactiveLayer != null )
			{
				interactiveLayer.MouseMove( args );
				return;
			}

			foreach( Dvl feature in features )
			{
				ICanvasMouseHandler mouseHandler = feature.MouseHandler;
				if( mouseHandler != null )
					mouseHandler.MouseMove( args );

				if( args.Finished )
					return;
			}
		}

		protected void OnMouseUp( CanvasMouseButtonEventArgs args )
		{
			if( interactiveLayer != null )
			{
				interactiveLayer.MouseUp( args );
				return;
			}

			foreach( Dvl feature in features )
			{
				ICanvasMouseHandler mouseHandler = feature.MouseHandler;
				if( mouseHandler != null )
					mouseHandler.MouseUp( args );

				if( args.Finished )
					return;
			}
		}

		protected void OnMouseWheel( CanvasMouseWheelEventArgs args )
		{
			if( interactiveLayer != null )
			{
				interactiveLayer.MouseWheel( args );
				return;
			}

			foreach( Dvl feature in features )
			{
				ICanvasMouseHandler mouseHandler = feature.MouseHandler;
				if( mouseHandler != null )
					mouseHandler.MouseWheel( args );

				if( args.Finished )
					return;
			}
		}

		protected void RenderAll( ICanvasLayerProvider target )
		{
			// Both layers are painted in full, with layer h before X so X is drawn over it.
			RenderLayer( target, CanvasLayer.h );
			RenderLayer( target, CanvasLayer.X );
		}

		protected void RenderVisible( ICanvasLayerProvider target )
		{
			// Only elements inside the container's U rectangle, converted to layout coordinates,
			// are painted.
			RectangleD bounds = ToLayout( Container.U );
			RenderLayer( target, CanvasLayer.h, bounds );
			RenderLayer( target, CanvasLayer.X, bounds );
		}

		private static int ToListIndex( int index )
		{
			return -( index + 1 );
		}

		private static void Union( double left, double top, double right, double bottom, ref RectangleD rect )
		{
			// An empty rectangle is treated as "no area yet", so the first call sets the rectangle
			// to exactly the given edges and later calls widen it to cover both.
			if( rect != RectangleD.Empty )
			{
				left = Math.Min( left, rect.Left );
				right = Math.Max( right, rect.Right );
				top = Math.Min( top, rect.Top );
				bottom = Math.Max( bottom, rect.Bottom );
			}

			rect = RectangleD.FromLTRB( left, top, right, bottom );
		}

		private static void Union( PointD point, SizeD size, ref RectangleD box )
		{
			// Adds a box of the given size centred on the point.
			Union( point.X - size.Width / 2, point.Y - size.Height / 2, point.X + size.Width / 2, point.Y + size.Height / 2, ref box );
		}

		private static void Union( PointD point, ref RectangleD box )
		{
			Union( point.X, point.Y, point.X, point.Y, ref box );
		}

		private static void Union( PointD startPoint, PointD endPoint, ref RectangleD box )
		{
			Union( startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, ref box );
		}

		private void IncludeInSourceBounds( int index, SizeD size )
		{
			PointD point = GetCurrentPoint( index );
			Union( point, size, ref sourceBounds );
		}

		private void IncludeInTargetBounds( int index, SizeD size )
		{
			var point = GetTargetPoint( index );
			Union( point, size, ref targetBounds );
		}

		private void RenewLayoutToken()
		{
			this.layoutToken = new object();
		}

		private void RenderAll()
		{
			RenderAll( container );
		}

		private void RenderLayer( CanvasLayer drawMode, RectangleD bounds )
		{
			// When animated is false every element is painted, whatever the bounds; the finally
			// block makes sure EndLayerDrawing runs even if a Paint call throws.
			object context = Container.BeginLayerDrawing( drawMode, CanvasRenderContents.b, true );
			try
			{
				foreach( CanvasElement drawObject in GetDrawObjects( drawMode ) )
				{
					if( !animated || drawObject.Intersects( bounds ) )
						drawObject.Paint( context );
				}
			}
			finally
			{
				Container.EndLayerDrawing( drawMode, context );
			}
		}

		private void RenderLayer( ICanvasLayerProvider target, CanvasLayer drawMode )
		{
			// Paints every element without testing its bounds; the finally block always pairs
			// BeginLayerDrawing with EndLayerDrawing.
			object context = target.BeginLayerDrawing( drawMode, CanvasRenderContents.b, true );
			try
			{
				foreach( CanvasElement drawObject in GetDrawObjects( drawMode ) )
				{
					drawObject.Paint( context );
				}
			}
			finally
			{
				target.EndLayerDrawing( drawMode, context );
			}
		}

		private void RenderLayer( ICanvasLayerProvider target, CanvasLayer drawMode, RectangleD bounds )
		{
			object context = target.BeginLayerDrawing( drawMode, CanvasRenderContents.b, true );
			try
			{
				Render( drawMode, context, bounds );
			}
			finally
			{
				target.EndLayerDrawing( drawMode, context );
			}
		}

		private void StartAnimation( TimeSpan duration )
		{
			IGraphAnimationClock animation = AnimationController.Schedule( duration );
			// Each progress report drives one animation step; a null progress is treated as 0,
			// which places every animated point at its start.
			animation.ProgressChanged += ( sender, e ) => ApplyAnimationStep( animation.CurrentProgress ?? 0.0 );
		}

		private void Interpolate( double time )
		{
			for( int index = 0; index < this.animatedPoints.Count; index++ )
			{
				AnimatedPoint point = animatedPoints[ index ];

				// Time is clamped, so values outside 0 to 1 use the exact end positions. For
				// example, time 0.25 from (0, 0) to (100, 40) gives (25, 10).
				if( time <= 0.0 )
					currentPoints[ index ] = point.From;
				else if( time >= 1.0 )
					currentPoints[ index ] = point.To;
				else
				{
					currentPoints[ index ] = new PointD(
						point.From.X + ( point.To.X - point.From.X ) * time,
						point.From.Y + ( point.To.Y - point.From.Y ) * time );
				}
			}
		}

		private void ApplyAnimationStep( double time )
		{
			// Positions are updated before the token is renewed and the visible layers are
			// redrawn, so both the drawing and LayoutUpdated see the positions for this step.
			Interpolate( time );
			RenewLayoutToken();
			RectangleD bounds = ToLayout( Container.U );
			RenderLayer( CanvasLayer.h, bounds );
			RenderLayer( CanvasLayer.X, bounds );

			this.OnLayoutUpdated( EventArgs.Empty );
			if( expandAnimWatchActive )
			{
				expandAnimWatch.Dispose();
				expandAnimWatchActive = false;
			}
		}

		/// <summary>
		/// Immutable pair of start and end positions; offsets replace the whole value in the list.
		/// </summary>
		private struct AnimatedPoint
		{
			internal readonly PointD To;

			internal readonly PointD From;

			internal AnimatedPoint( PointD from, PointD to )
			{
				this.From = from;
				this.To = to;
			}
		}
	}
}
