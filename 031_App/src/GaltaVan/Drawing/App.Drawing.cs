	/*
	 * Wraps drawing resources so each can be handed out both as a System.Drawing (GDI+) object and
	 * as a GDI-side object (GdiFont, GdiPen, GdiRegion). HybridFont and HybridPen keep only the
	 * describing values and build each form lazily on first request, caching it until Dispose;
	 * HybridPen throws both caches away whenever a setter changes a value. The internal Get
	 * methods return the cached instance, which stays owned by the wrapper, while the public Copy
	 * methods clone it for the caller to own and dispose. ClipRegion holds a Region and a
	 * GdiRegion side by side, applies each set operation to both, and can derive one form from the
	 * other on demand. StandardPens hands out shared pens created on first use.
	 */
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
	using User = GaltaVan.WinInterop.User.UnsafeNativeMethods;
	//---------------------------------- HybridFont ----------------------------------------------
	namespace GaltaVan.Drawing {
		public class HybridFont : IDisposable, ICloneable {
			/// <summary>
			/// GDI-side and GDI+ forms of the same font, built independently by GetGdiFont and
			/// GetFont and both released by Dispose.
			/// </summary>
			GdiFont cachedManagedFont;
			Font cachedFont;
			FontStyle fontStyle;
			FontFamily fontFamily;
			byte charSet;
			float fontSize;
			GraphicsUnit fontUnit;
			internal static char[] Delimiters;
			/// <summary>
			/// gdiCharSet is passed unchanged to both the Font and the GdiFont constructors when
			/// they are first built.
			/// </summary>
			public HybridFont(FontFamily family, float size, FontStyle style, GraphicsUnit unit, byte gdiCharSet) {
				fontFamily = family;
				fontSize = size;
				fontStyle = style;
				fontUnit = unit;
				charSet = gdiCharSet;
			}
			public HybridFont(FontFamily family, float size, FontStyle style, GraphicsUnit unit) : this(family, size, style, unit, 0) {
			}
			public HybridFont(FontFamily family, float size, FontStyle style) : this(family, size, style, GraphicsUnit.Point, 0) {
			}
			/// <summary>
			/// Defaults to a regular style, a size in points and character set 0.
			/// </summary>
			public HybridFont(string familyName, float size) : this(new FontFamily(familyName), size, FontStyle.Regular, GraphicsUnit.Point, 0) {
			}
			/// <summary>
			/// Cached objects are cloned rather than shared, so the copy and the original can each
			/// be disposed without breaking the other.
			/// </summary>
			HybridFont(HybridFont ff) {
				fontFamily = ff.fontFamily;
				fontSize = ff.fontSize;
				fontStyle = ff.fontStyle;
				fontUnit = ff.fontUnit;
				charSet = ff.charSet;
				if(ff.cachedFont!=null) {
					cachedFont = (Font)ff.cachedFont.Clone();
				}
				if(ff.cachedManagedFont!=null) {
					cachedManagedFont = (GdiFont)ff.cachedManagedFont.Clone();
				}
			}
			/// <summary>
			/// Only the caches are released; a later GetFont or GetGdiFont call rebuilds them from
			/// the stored values, so the object stays usable.
			/// </summary>
			public void Dispose() {
				if(cachedFont!=null) {
					cachedFont.Dispose();
					cachedFont = null;
				}
				if(cachedManagedFont!=null) {
					cachedManagedFont.Dispose();
					cachedManagedFont = null;
				}
			}
			public System.Object Clone() {
				return new HybridFont(this);
			}
			/// <summary>
			/// The returned Font belongs to this HybridFont and is disposed by its Dispose, so
			/// callers must not dispose it or keep it past that point.
			/// </summary>
			internal Font GetFont() {
				if(cachedFont==null) {
					cachedFont = new Font(fontFamily, fontSize, fontStyle, fontUnit, charSet);
				}
				return cachedFont;
			}
			/// <summary>
			/// The clone is the caller's to dispose and stays valid after this HybridFont is
			/// disposed.
			/// </summary>
			public Font CopyFont() {
				return (Font)GetFont().Clone();
			}
			internal GdiFont GetGdiFont() {
				if(cachedManagedFont==null) {
					cachedManagedFont = new GdiFont(fontFamily, fontSize, fontStyle, fontUnit, charSet);
				}
				return cachedManagedFont;
			}
			public GdiFont CopyManagedFont() {
				return (GdiFont)GetGdiFont().Clone();
			}
			public FontFamily FontFamily {
				get {
					return fontFamily;
				}
			}
			public float Size {
				get {
					return fontSize;
				}
			}
			public GraphicsUnit Unit {
				get {
					return fontUnit;
				}
			}
			public FontStyle Style {
				get {
					return fontStyle;
				}
			}
			public bool IsBold {
				get {
					return (fontStyle&FontStyle.Bold)!=0;
				}
			}
			public bool IsItalic {
				get {
					return (fontStyle&FontStyle.Italic)!=0;
				}
			}
			public bool IsUnderline {
				get {
					return (fontStyle&FontStyle.Underline)!=0;
				}
			}
			public bool IsStrikeout {
				get {
					return (fontStyle&FontStyle.Strikeout)!=0;
				}
			}
			/// <summary>Get the size of this font in points.</summary>
			public float SizeInPoints {
				get {
					// Point sizes need no conversion and skip the device-context round trip below.
					if(fontUnit==GraphicsUnit.Point) {
						return fontSize;
					}
					GraphicsScale converter;
					if(fontUnit==GraphicsUnit.Pixel) {
						// A zero window handle asks for the whole screen's DC; the finally block
						// releases it even if reading the caps or building the converter throws.
						IntPtr hdc = User.GetDC(IntPtr.Zero);
						try {
							// Get the Logical dpy of this applications primary monitor.
							int lpixelY = Gdi.GetDeviceCaps(hdc, 90);
							converter = GraphicsScale.FromPixel(lpixelY);
						} finally {
							User.ReleaseDC(IntPtr.Zero, hdc);
						}
					} else {
						// Units other than Point and Pixel need no device, so the converter is
						// built from the unit alone.
						converter = GraphicsScale.From(1.0f, fontUnit);
					}
					return converter.ConvertPixelsTo(fontSize, GraphicsUnit.Point);
				}
			}
			public byte GdiCharSet {
				get {
					return charSet;
				}
			}
			/// <summary>Line spacing of this font on the screen, in pixels, as Font.GetHeight gives it.</summary>
			public float GetHeight() {
				// Builds and caches the GDI+ Font first if no earlier call did.
				return GetFont().GetHeight();
			}
		}
		//---------------------------------- HybridPen ----------------------------------------------
		public class HybridPen : IDisposable, ICloneable {
			System.Drawing.Color penColor;
			float penWidth;
			System.Drawing.Drawing2D.LineCap lineCap;
			System.Drawing.Drawing2D.LineJoin lineJoin;
			System.Drawing.Drawing2D.DashStyle dashStyle;
			/// <summary>
			/// Lazily built pen forms; both are invalidated together by ClearCache whenever any
			/// describing value changes.
			/// </summary>
			GdiPen cachedStrokePen;
			Pen cachedPen;
			/// <summary>
			/// Clones the caches so disposing either pen leaves the other's objects intact.
			/// </summary>
			HybridPen(HybridPen p) {
				this.penColor = p.penColor;
				this.penWidth = p.penWidth;
				this.lineCap = p.lineCap;
				this.lineJoin = p.lineJoin;
				this.dashStyle = p.dashStyle;
				if(p.cachedStrokePen != null) {
					this.cachedStrokePen = (GdiPen)p.cachedStrokePen.Clone();
				}
				if(p.cachedPen != null) {
					this.cachedPen = (Pen)p.cachedPen.Clone();
				}
			}
			/// <summary>
			/// Defaults are width 1, flat caps, miter joins and a solid dash style.
			/// </summary>
			public HybridPen(Color color) {
				this.penColor = color;
				this.penWidth = 1.0f;
				this.lineCap = System.Drawing.Drawing2D.LineCap.Flat;
				this.lineJoin = System.Drawing.Drawing2D.LineJoin.Miter;
				this.dashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			}
			public HybridPen(Color color, float weight) {
				this.penColor = color;
				this.penWidth = weight;
				this.lineCap = System.Drawing.Drawing2D.LineCap.Flat;
				this.lineJoin = System.Drawing.Drawing2D.LineJoin.Miter;
				this.dashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			}
			/// <summary>
			/// Any Pen or GdiPen previously returned by GetPen or GetGdiPen is disposed here; the
			/// next Get call rebuilds it with the current values.
			/// </summary>
			void ClearCache() {
				if(cachedStrokePen!=null) {
					cachedStrokePen.Dispose();
					cachedStrokePen = null;
				}
				if(cachedPen!=null) {
					cachedPen.Dispose();
					cachedPen = null;
				}
			}
			/// <summary>
			/// The single stored cap value is applied to both ends of the GDI+ pen.
			/// </summary>
			Pen CreatePen() {
				Pen pen = new Pen(penColor, penWidth);
				pen.DashStyle = dashStyle;
				pen.StartCap = lineCap;
				pen.EndCap = lineCap;
				pen.LineJoin = lineJoin;
				return pen;
			}
			/// <summary>
			/// Copies color, width, dash style, start cap and join onto the GDI-side pen.
			/// </summary>
			GdiPen CreateStrokePen() {
				GdiPen pen = new GdiPen(penColor, penWidth);
				pen.DashStyle = dashStyle;
				pen.StartCap = lineCap;
				pen.LineJoin = lineJoin;
				return pen;
			}
			/// <summary>
			/// Returns the cached instance owned by this pen; it is disposed whenever a setter
			/// changes a value or Dispose runs.
			/// </summary>
			internal Pen GetPen() {
				if(cachedPen==null) {
					cachedPen = CreatePen();
				}
				return cachedPen;
			}
			public Pen CopyPen() {
				return (Pen)GetPen().Clone();
			}
			internal GdiPen GetGdiPen() {
				if(cachedStrokePen==null) {
					cachedStrokePen = CreateStrokePen();
				}
				return cachedStrokePen;
			}
			public GdiPen CopyStrokePen() {
				return (GdiPen)GetGdiPen().Clone();
			}
			public System.Drawing.Color Color {
				get {
					return penColor;
				}
				set {
					// Assigning the current value leaves the caches alone, so repeated identical
					// sets cost nothing.
					if(penColor != value) {
						penColor = value;
						ClearCache();
					}
				}
			}
			public float Width {
				get {
					return penWidth;
				}
				set {
					if(penWidth != value) {
						penWidth = value;
						ClearCache();
					}
				}
			}
			public LineCap StartCap {
				get {
					return lineCap;
				}
				set {
					// StartCap and EndCap share one field, so setting either one changes the cap
					// returned by both.
					if(lineCap != value) {
						lineCap = value;
						ClearCache();
					}
				}
			}
			public LineCap EndCap {
				get {
					return lineCap;
				}
				set {
					if(lineCap != value) {
						lineCap = value;
						ClearCache();
					}
				}
			}
			public LineJoin LineJoin {
				get {
					return lineJoin;
				}
				set {
					if(lineJoin != value) {
						lineJoin = value;
						ClearCache();
					}
				}
			}
			public DashStyle DashStyle {
				get {
					return dashStyle;
				}
				set {
					if(dashStyle != value) {
						dashStyle = value;
						ClearCache();
					}
				}
			}
			/// <summary>
			/// Releases both cached forms; the pen can still be used and will rebuild them on
			/// demand.
			/// </summary>
			public void Dispose() {
				ClearCache();
			}
			public object Clone() {
				return new HybridPen(this);
			}
		}
		//---------------------------------- StandardPens ----------------------------------------------
		public sealed class StandardPens {
			/// <summary>
			/// Each pen is created on first access and then shared by every caller, so changing one
			/// of its properties affects all users of it.
			/// </summary>
			static HybridPen black;
			static HybridPen white;
			static HybridPen cyan;
			static HybridPen red;
			/// <summary>
			/// The private constructor leaves only the static properties usable.
			/// </summary>
			StandardPens() {
			}
			public static HybridPen Black {
				get {
					if(black == null) {
						black = new HybridPen(Color.Black);
					}
					return black;
				}
			}
			public static HybridPen White {
				get {
					if(white == null) {
						white = new HybridPen(Color.White);
					}
					return white;
				}
			}
			public static HybridPen Cyan {
				get {
					if(cyan == null) {
						cyan = new HybridPen(Color.Cyan);
					}
					return cyan;
				}
			}
			public static HybridPen Red {
				get {
					if(red == null) {
						red = new HybridPen(Color.Red);
					}
					return red;
				}
			}
		}
		//---------------------------------- ClipRegion ----------------------------------------------
		public class ClipRegion : System.IDisposable {
			/// <summary>
			/// Two parallel forms of the same area; the public constructors build both so every set
			/// operation can be applied to each in step.
			/// </summary>
			Region region;
			GdiRegion nativeRegion;
			/// <summary>
			/// Weak, so caching a GdiRegion for a Graphics does not keep that Graphics alive; it
			/// records which Graphics cachedNativeRegion was built for.
			/// </summary>
			WeakReference cachedGraphics;
			GdiRegion cachedNativeRegion;
			public ClipRegion() {
				region = new Region();
				nativeRegion = new GdiRegion();
			}
			public ClipRegion(Rectangle rectangle) {
				region = new Region(rectangle);
				nativeRegion = new GdiRegion(rectangle);
			}
			public ClipRegion(RectangleF rectangle) {
				region = new Region(rectangle);
				nativeRegion = new GdiRegion(rectangle);
			}
			/// <summary>
			/// Starts with only the native form; GetRegion builds the GDI+ form from it when
			/// needed.
			/// </summary>
			internal ClipRegion(GdiRegion rgn) {
				this.nativeRegion = rgn;
			}
			/// <summary>
			/// Starts with only the GDI+ form; GetNativeRegion then converts it against a Graphics
			/// on request.
			/// </summary>
			internal ClipRegion(Region rgn) {
				this.region = rgn;
			}
			public static ClipRegion FromHandle(IntPtr hRrgn) {
				ClipRegion result = new ClipRegion(GdiRegion.FromHrgn(hRrgn));
				// Converts the native region straight away so the result carries both forms before
				// any set operation is applied.
				result.GetRegion();
				return result;
			}
			public void IntersectWith(RectangleF rect) {
				region.Intersect(rect);
				nativeRegion.Intersect(rect);
			}
			public void IntersectWith(Rectangle rect) {
				region.Intersect(rect);
				nativeRegion.Intersect(rect);
			}
			public void IntersectWith(ClipRegion region) {
				// The parameter hides the field: this.region is this object's Region and
				// region.region is the other ClipRegion's.
				this.region.Intersect(region.region);
				nativeRegion.Intersect(region.nativeRegion);
			}
			public void UnionWith(RectangleF rect) {
				region.Union(rect);
				nativeRegion.Union(rect);
			}
			public void UnionWith(Rectangle rect) {
				region.Union(rect);
				nativeRegion.Union(rect);
			}
			public void UnionWith(ClipRegion region) {
				this.region.Union(region.region);
				nativeRegion.Union(region.nativeRegion);
			}
			public void ExcludeFrom(RectangleF rect) {
				// Keeps only the parts of this region that lie outside the rectangle.
				region.Exclude(rect);
				nativeRegion.Exclude(rect);
			}
			public void ExcludeFrom(Rectangle rect) {
				region.Exclude(rect);
				nativeRegion.Exclude(rect);
			}
			public void ExcludeFrom(ClipRegion region) {
				this.region.Exclude(region.region);
				nativeRegion.Exclude(region.nativeRegion);
			}
			public void ComplementWith(RectangleF rect) {
				// As with Region.Complement, the result is the part of the rectangle not already
				// covered by this region.
				region.Complement(rect);
				nativeRegion.Complement(rect);
			}
			public void ComplementWith(Rectangle rect) {
				region.Complement(rect);
				nativeRegion.Complement(rect);
			}
			public void ComplementWith(ClipRegion region) {
				this.region.Complement(region.region);
				nativeRegion.Complement(region.nativeRegion);
			}
			public void XorWith(RectangleF rect) {
				// Keeps the areas covered by exactly one of the two shapes.
				region.Xor(rect);
				nativeRegion.Xor(rect);
			}
			public void XorWith(Rectangle rect) {
				region.Xor(rect);
				nativeRegion.Xor(rect);
			}
			public void XorWith(ClipRegion region) {
				this.region.Xor(region.region);
				nativeRegion.Xor(region.nativeRegion);
			}
			internal bool HasNativeRegion() {
				return nativeRegion!=null;
			}
			/// <summary>
			/// A native region held directly is returned as is; otherwise the GDI+ region is
			/// converted for the given Graphics and the result cached.
			/// </summary>
			internal GdiRegion GetNativeRegion(System.Drawing.Graphics graphics) {
				if(nativeRegion!=null) {
					return nativeRegion;
				}
				if(graphics==null) {
					throw new ArgumentNullException("Cannot supply a null Graphics when retrieving GdiRegion from Region");
				}
				// Identity comparison against the weak target: if that Graphics has been collected
				// the target is null and the region is rebuilt.
				if(cachedGraphics!=null && cachedGraphics.Target == graphics) {
					return cachedNativeRegion;
				}
				// If the region is used in more than one graphics object,
				// we will only cache the one last created...
				if(cachedNativeRegion!=null) {
					cachedNativeRegion.Dispose();
				}
				// Region.GetHrgn yields a new region handle based on the given Graphics, which is
				// why the cache is tied to that Graphics.
				GdiHandle gdiRgn = new GdiHandle(region.GetHrgn(graphics));
				cachedNativeRegion = new GdiRegion(gdiRgn);
				cachedGraphics = new WeakReference(graphics);
				// The GdiRegion is built on the counted handle and this releases the local
				// reference to it, so the handle's lifetime is left to the builder.
				gdiRgn.RemoveReference();
				return cachedNativeRegion;
			}
			/// <summary>
			/// Lazily converts the native region on first request and keeps the result for later
			/// calls.
			/// </summary>
			internal Region GetRegion() {
				if(region == null) {
					region = nativeRegion.ToRegion();
				}
				return region;
			}
			/// <summary>
			/// Also releases the handle behind the native region. Any GdiRegion obtained
			/// earlier from GetNativeRegion becomes unusable.
			/// </summary>
			public void Dispose() {
				if(region!=null) {
					region.Dispose();
					region = null;
				}
				if(nativeRegion!=null) {
					nativeRegion.Dispose();
					nativeRegion = null;
				}
				// The cached conversion and its Graphics link are dropped together so no stale
				// pairing remains.
				if(cachedNativeRegion!=null) {
					cachedNativeRegion.Dispose();
					cachedNativeRegion = null;
					cachedGraphics = null;
				}
			}
		}
	}
