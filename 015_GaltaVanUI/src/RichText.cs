using System;
using System.Runtime.InteropServices;
using System.Drawing;
using GaltaVan.WinInterop.Gdi;

namespace GaltaVan.UI
{
	#region Dependent structures

	/// <summary>
	/// This is a blittable copy of ScaleXY, passed by value to the native engine. Its four ints
	/// must stay in this order to match the native layout.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	internal struct TScaleXY
	{
		public int numeratorX;
		public int denominatorX;
		public int numeratorY;
		public int denominatorY;

		public TScaleXY (ScaleXY other)
		{
			this.numeratorX = other.numeratorX;
			this.denominatorX = other.denominatorX;
			this.numeratorY = other.numeratorY;
			this.denominatorY = other.denominatorY;
		}
	}
	#endregion

	/// <summary>
	///	Utility class for using the RichText Picture object.
	/// </summary>
	public sealed class RichText : IDisposable
	{
		#region External API

		[DllImport("NativeGaltaVanUI.dll")]
		static extern IntPtr RichText_CreateInstanceTwips (TScaleXY resolution);

		[DllImport("NativeGaltaVanUI.dll")]
		static extern void RichText_Release (IntPtr hInstance);

		[DllImport("NativeGaltaVanUI.dll")]
		static extern void RichText_SetDefaultFont (IntPtr hInstance, GaltaVan.WinInterop.V_LOGFONT font);

		[DllImport("NativeGaltaVanUI.dll")]
		static extern void RichText_Clear (IntPtr hInstance);

		[DllImport("NativeGaltaVanUI.dll")]
		static extern void RichText_SetOrientation (IntPtr hInstance, int orientation);

		[DllImport("NativeGaltaVanUI.dll")]
		static extern void RichText_SetTwipsResolution (IntPtr hInstance, TScaleXY resolution);

		[DllImport("NativeGaltaVanUI.dll")]
		static extern void RichText_SetText (IntPtr hInstance, [MarshalAs (UnmanagedType.LPTStr)] string str, [MarshalAs (UnmanagedType.Bool)] bool useDefaultTables);

		[DllImport("NativeGaltaVanUI.dll")]
		static extern SIZE RichText_CalculateSize (IntPtr hInstance, IntPtr hDC, int width);

		[DllImport("NativeGaltaVanUI.dll")]
		static extern int RichText_Draw (IntPtr hInstance, IntPtr hDC, int x, int y, int pageWidth, int deviceWidth);

		[DllImport("NativeGaltaVanUI.dll")]
		static extern int RichText_DrawRichText (IntPtr hDC, [MarshalAs (UnmanagedType.LPTStr)] string text, int x, int y, int width);

		[DllImport("NativeGaltaVanUI.dll")]
		[return: MarshalAs (UnmanagedType.BStr)]
		static extern string RichText_convertSimpleRTFtoFullRTF ([MarshalAs (UnmanagedType.LPTStr)] string simpleRTF, GaltaVan.WinInterop.V_LOGFONT defaultFont);

		[DllImport("NativeGaltaVanUI.dll")]
		[return: MarshalAs (UnmanagedType.BStr)]
		static extern string RichText_convertFullRTFtoSimpleRTF ([MarshalAs (UnmanagedType.LPTStr)] string simpleRTF, GaltaVan.WinInterop.V_LOGFONT defaultFont);

		[DllImport("NativeGaltaVanUI.dll")]
		[return: MarshalAs (UnmanagedType.BStr)]
		public static extern string convertRTFtoPlainText ([MarshalAs (UnmanagedType.LPTStr)] string rtf);

		[DllImport("NativeGaltaVanUI.dll")]
		[return: MarshalAs (UnmanagedType.BStr)]
		public static extern string convertPlainTextToRTF ([MarshalAs (UnmanagedType.LPTStr)] string text);
		#endregion

		#region Converstion methods
		/// <summary>
		/// This builds the LOGFONT that the native engine expects. The height is in twips, weight
		/// is 700 for bold and 400 otherwise, and italic, strikeout and underline are 0 or 1 bytes.
		/// </summary>
		static GaltaVan.WinInterop.V_LOGFONT ToLogFont (FontDescr font)
		{
			GaltaVan.WinInterop.V_LOGFONT logFont = new GaltaVan.WinInterop.V_LOGFONT ();

			// GetSize is asked for the size in units of 0.05 pt, which is one twip (1/20 point),
			// so a 12 pt font gives an lfHeight of 240. Rounding rather than truncating keeps
			// fractional sizes such as 10.5 pt at their nearest twip (210).
			logFont.lfHeight = (int) Math.Round ((double) font.GetSize (GaltaVan.Drawing.GraphicsScale.From (0.05f, GraphicsUnit.Point)));
			logFont.lfItalic = (byte) (((font.Style & FontStyle.Italic) != 0) ? 1 : 0);
			logFont.lfStrikeOut = (byte) (((font.Style & FontStyle.Strikeout) != 0) ? 1 : 0);
			logFont.lfUnderline = (byte) (((font.Style & FontStyle.Underline) != 0) ? 1 : 0);
			logFont.lfWeight = ((font.Style & FontStyle.Bold) != 0) ? 700 : 400;

			
			logFont.lfCharSet = font.getCharSet ();
			logFont.lfFaceName = font.Name;
			logFont.lfPitchAndFamily = (byte) font.getPitchAndFamily ();
			return logFont;
		}

		public static string convertSimpleRTFtoFullRTF (string simpleRTF, FontDescr defaultFont)
		{
			return RichText_convertSimpleRTFtoFullRTF (simpleRTF, ToLogFont (defaultFont));
		}

		public static string convertSimpleRTFtoFullRTF (string simpleRTF, Font font)
		{
			return RichText_convertSimpleRTFtoFullRTF (simpleRTF, ToLogFont (new FontDescr (font)));
		}

		public static string convertFullRTFtoSimpleRTF (string simpleRTF, FontDescr defaultFont)
		{
			return RichText_convertFullRTFtoSimpleRTF (simpleRTF, ToLogFont (defaultFont));
		}

		public static string convertFullRTFtoSimpleRTF (string simpleRTF, Font font)
		{
			return RichText_convertFullRTFtoSimpleRTF (simpleRTF, ToLogFont (new FontDescr (font)));
		}
		#endregion

		#region Variables and Properties

		/// <summary>
		/// This is a shared descriptor refilled by the Font overload of setDefaultFont.
		/// </summary>
		FontDescr fontDescr = new FontDescr ();
		IntPtr hRichTextInstance;
		Font defaultFont;
		FontDescr defaultFontDescr;
		string text;
		bool textUsesDefaultTables = true;
		ScaleXY currentResolution;
		/// <summary>
		/// The orientation is cached because the native engine offers no getter for it.
		/// </summary>
		int orientation;
		Color textColor = Color.Black;
		Color backColor = Color.White;



		///<summary>
		///	Specify the text color.
		///</summary>
		///<remarks>
		///	This is the color used for rendering <b>plain</b> text.
		///</remarks>
		public Color TextColor
		{
			get 
			{ 
				return textColor; 
			}
			set 
			{ 
				textColor = value; 
			}
		}


		///<summary>
		///	Specify the background color. 
		///</summary>
		///<remarks>
		///	This is the color used for rendering <b>plain</b> text.
		///</remarks>
		public Color BackColor
		{
			get 
			{ 
				return backColor; 
			}
			set 
			{ 
				backColor = value; 
			}
		}
		#endregion

		#region functions


		///<summary>
		///Return the latest complete RTF document including all necessary RTF headers
		///</summary>
		public string getFullRTF ()
		{
			// The Font default wins when it is set. Otherwise the FontDescr default is used, or the
			// system default font if no default font was ever set.
			if (defaultFont != null) {
				return convertSimpleRTFtoFullRTF (this.text, new FontDescr (defaultFont));
			}
			else {
				return convertSimpleRTFtoFullRTF (this.text, defaultFontDescr ?? new FontDescr (SystemFonts.DefaultFont));
			}
		}

		///<summary>
		///	Draw a string of RTF text.
		///</summary>
		///<param name="hDC">The HDC into which the text will be drawn</param>
		///<param name="text">The RTF formatted text to draw</param>
		///<param name="x">The x position to draw the text</param>
		///<param name="y">The y position to draw the text</param>
		///<param name="width">The line width (used for justification)</param>
		///<returns>The actual vertical extent of the drawn text</returns>
		public static int draw (IntPtr hDC, string text, int x, int y, int width)
		{
			return RichText_DrawRichText (hDC, text, x, y, width);
		}

		///<summary>
		///	Draw a string of RTF text.
		///</summary>
		///<param name="g">The graphics device into which the text will be drawn.</param>
		///<param name="text">The RTF formatted text to draw</param>
		///<param name="x">The x position to draw the text</param>
		///<param name="y">The y position to draw the text</param>
		///<param name="width">The line width (used for justification)</param>
		///<returns>The actual vertical extent of the drawn text</returns>
		public static int draw (Graphics g, string text, int x, int y, int width) 
		{
			// The HDC from GetHdc must be released before the Graphics object can be used again,
			// so the finally block releases it even if the native draw throws.
			IntPtr hDC = g.GetHdc ();

			try {
				return draw (hDC, text, x, y, width);
			}
			finally {
				g.ReleaseHdc (hDC);
			}
		}

		///<summary>
		///	Rotate a point around the origin using a standard 2D transformation matrix.
		///</summary>
		///<param name="pt">The point</param> 
		///<param name="angle">The angle</param> 
		public static void rotate (ref Point pt, double angle)
		{
			double rad = (angle * Math.PI) / 180;
			double cosVal = Math.Cos (rad);
			double sinVal = Math.Sin (rad);
			
			// This is a clockwise rotation in y-up terms, which matches a counter-clockwise turn
			// on a y-down screen. The 0.5 makes Floor round to the nearest value, so a point at 90
			// degrees comes out exact instead of as 0.99999.
			int x = (int) Math.Floor (pt.X * cosVal + pt.Y* sinVal + 0.5 /* round off error */);
			pt.Y = (int) Math.Floor (-pt.X * sinVal + pt.Y * cosVal + 0.5 /* round off error */);
			// X is assigned last because the new Y must be computed from the original X.
			pt.X = x;
		}

		///<summary>
		///	Rotate a point around the origin using a standard 2D transformation matrix.
		///</summary>
		///<param name="pt">The point</param> 
		///<param name="angle">The angle</param> 
		public static void Rotate (ref PointF pt, double angle)
		{
			// Convert to Radians
			double rad = (angle * Math.PI) / 180;

			double cosVal = Math.Cos (rad);
			double sinVal = Math.Sin (rad);
			
			float x = (float) (pt.X * cosVal + pt.Y* sinVal);
			// The new X is held in a local variable so that the new Y is computed from the
			// original X.
			pt.Y = (float) (-pt.X * sinVal + pt.Y * cosVal);
			pt.X = x;
		}

		///<summary>
		///	Get the size of a rotated block of text.
		///</summary>
		///<param name="size">The size of the block before rotation.</param>
		///<param name="angle">The angle to rotate (in degrees).</param>
		///<returns>The the bounding rectangle enclosing the rotated block.</returns>
		public static Rectangle getRotatedSizeExtent (Size size, double angle)
		{
			double rad = (angle * Math.PI) / 180;
			double cosVal = Math.Cos (rad);
			double sinVal = Math.Sin (rad);


			int x1 = 0;
			int y1 = 0;
			// These are the rotated corners of a rectangle anchored at the origin: 1 is the
			// origin, 2 is (width, 0), 3 is (width, height) and 4 is (0, height). They use the
			// same matrix as rotate. Adding 0.5 before Floor rounds to the nearest integer.
			int x2 = (int) Math.Floor (size.Width  * cosVal + 0.5 /* round off error */);
			int y2 = (int) Math.Floor (-size.Width * sinVal + 0.5 /* round off error */);
			int x3 = (int) Math.Floor (size.Width *cosVal + size.Height* sinVal + 0.5 /* round off error */);
			int y3 = (int) Math.Floor (-size.Width*sinVal + size.Height*cosVal + 0.5 /* round off error */);
			int x4 = (int) Math.Floor (size.Height*sinVal + 0.5 /* round off error */);
			int y4 = (int) Math.Floor (size.Height*cosVal + 0.5 /* round off error */);

			// In each 90 degree band, a different corner becomes the leftmost, topmost, rightmost
			// or bottommost point. For example, at 90 degrees a 100 by 20 block becomes x from 0
			// to 20 and y from -100 to 0, which gives the rectangle (0, -100, 20, 100). The bands
			// assume an angle from 0 to 360; other angles fall into the first or last branch.
			if (angle <= 90) {
				return new Rectangle (x1, y2, x3 - x1, y4 - y2);
			}
			else if (angle <= 180) {
				return new Rectangle (x2, y3, x4 - x2, y1 - y3);
			}
			else if (angle <= 270) {
				return new Rectangle (x3, y4, x1 - x3, y2 - y4);
			}
			else return new Rectangle (x4, y1, x2 - x4, y3 - y1);
		}

		///<summary>
		///	Get the size of a rotated block of text.
		///</summary>
		///<param name="size">The size of the block before rotation.</param>
		///<param name="angle">The angle to rotate (in degrees).</param>
		///<returns>The the bounding rectangle enclosing the rotated block.</returns>
		public static RectangleF GetRotatedSizeExtent (SizeF size, double angle)
		{
			double rad = (angle * Math.PI) / 180;
			double cosVal = Math.Cos (rad);
			double sinVal = Math.Sin (rad);


			float x1 = 0;
			float y1 = 0;
			// The values are stored as float, but the casts to int after Floor round each corner
			// to a whole number, the same as in the integer overload.
			float x2 = (int) Math.Floor (size.Width  * cosVal + 0.5 /* round off error */);
			float y2 = (int) Math.Floor (-size.Width  * sinVal + 0.5 /* round off error */);
			float x3 = (int) Math.Floor (size.Width  * cosVal + size.Height * sinVal + 0.5 /* round off error */);
			float y3 = (int) Math.Floor (-size.Width  * sinVal + size.Height * cosVal + 0.5 /* round off error */);
			float x4 = (int) Math.Floor (size.Height * sinVal + 0.5 /* round off error */);
			float y4 = (int) Math.Floor (size.Height * cosVal + 0.5 /* round off error */);

			if (angle <= 90) {
				// FromLTRB takes the same corners as the integer overload, but as edges rather
				// than as an origin and a size.
				return RectangleF.FromLTRB (x1, y2, x3, y4);
			}
			else if (angle <= 180) {
				return RectangleF.FromLTRB (x2, y3, x4, y1);
			}
			else if (angle <= 270) {
				return RectangleF.FromLTRB (x3, y4, x1, y2);
			}
			else return RectangleF.FromLTRB (x4, y1, x2, y3);
		}
		#endregion

		#region Instance Methods
		/// <summary>
		/// Every instance method that reaches native code guards with this first, because the
		/// native functions are passed the instance handle.
		/// </summary>
		private void CheckDisposed ()
		{
			if (hRichTextInstance == IntPtr.Zero) {
				throw new ObjectDisposedException ("RichText", "The RichText instance has already been disposed");
			}
		}

		///<summary>
		///	Clear the text from a picture object.
		///</summary>
		public void clear ()
		{
			CheckDisposed ();
			RichText_Clear (this.hRichTextInstance);
			// After clear, the cached text is an empty string rather than null, so getFullRTF and
			// later font or resolution changes send empty text again.
			this.text = "";
		}

		///<summary>
		///	Set the default font used for formatting the text.
		///</summary>
		///<param name="font">The Font object to use as the default font.</param>
		///<remarks>
		///	<para>
		///	You must call this function BEFORE setting the text, otherwise you are
		///	guaranteed undefined results. If you must set the default font after
		///	specifying the text string then you must explicitly re-specify the
		///	text string again using the same text value as before.
		///	</para>
		///	<para>As an alternative you can use the FontDescr structure to specify the default font.</para>
		///</remarks>
		public void setDefaultFont (Font font)
		{
			CheckDisposed ();
			// Fonts are compared by reference, so passing the same Font object again does nothing,
			// while an equal but different Font object pushes the font and lays out the text
			// again.
			if (font != defaultFont) {
				fontDescr.fillDescriptor (font);
				GaltaVan.WinInterop.V_LOGFONT logFont = ToLogFont (fontDescr);
				RichText_SetDefaultFont (hRichTextInstance, logFont);
				defaultFont = font;
				defaultFontDescr = null;
				// The stored text is set again after the font changes, so text that was already
				// set picks up the new default font. The remarks above ask callers to do this
				// themselves, but this method does it too. It keeps the table choice of the last setText.
				RichText_SetText (hRichTextInstance, text, textUsesDefaultTables);
			}
		}

		///<summary>
		///	Set the default font used for formatting the text.
		///</summary>
		///<param name="font">The FontDescr object to use as the default font.</param>
		///<remarks>
		///	<para>
		///	You must call this function BEFORE setting the text, otherwise you are
		///	guaranteed undefined results. If you must set the default font after
		///	specifying the text string then you must explicitly re-specify the
		///	text string again using the same text value as before.
		///	</para>
		///	<para>As an alternative you can use the Font object to specify the default font.</para>
		///</remarks>
		public void setDefaultFont (FontDescr fontDescr)
		{
			CheckDisposed ();
			if (fontDescr != defaultFontDescr) {
				// fontDescr is converted directly, unlike the Font overload, which copies into the
				// shared fontDescr field. Only a Font default is kept in that field, which is why
				// setTwipsResolution reads fontDescr only when defaultFont is set.
				RichText_SetDefaultFont (hRichTextInstance, ToLogFont (fontDescr));
				defaultFontDescr = fontDescr;
				defaultFont = null;
				RichText_SetText (hRichTextInstance, text, textUsesDefaultTables);
			}
		}

		///<summary>
		///	Set the orientation of the text.
		///</summary>
		///<param name="orientation">The orientation in degrees (counter-clockwise).</param>
		///<remarks>
		///	Use this function to rotate the text. The rotation is targetting only
		///	simple TrueType fonts. Arbitrary angles of rotation are supported.
		///</remarks>
		public void setOrientation (int orientation)
		{
			CheckDisposed ();
			this.orientation = orientation;
			RichText_SetOrientation (this.hRichTextInstance, orientation);
		}

		///<summary>
		///	Return the text orientation.
		///</summary>
		///<returns>The orientation in degrees (counter-clockwise).</returns>
		public int getOrientation ()
		{
			return orientation;
		}

		///<summary>
		///	Set the text to format and render.
		///</summary>
		///<param name="str">The text as a text or RTF string.</param>
		///<param name="useDefaultTables">True to use the default overrides</param>
		///<remarks>
		///	<para>
		///	An RTF processor is used to render standard RTF formatted text to
		///	any device context. However we provide some special overriding
		///	controls that support <b>simple</b> RTF tex. You can specify the
		///	text as a standard RTF formatted text string as follows:
		///	</para>
		///	<list type="dot">
		///	<item><description><b><code>\b</code></b> Turn bold on</description></item>
		///	<item><description><b><code>b0</code></b> Turn bold off</description></item>
		///	<item><description><b><code>\i</code></b> Turn italic on</description></item>
		///	<item><description><b><code>\i0</code></b> Turn italic off</description></item>
		///	<item><description><b><code>\cf3</code></b> Set color to the standard palette</description></item>
		///	</list>
		///	<para>
		///	Any unrecognized symbol will be output as plain text.
		///	</para>
		///	<para>
		///	The default overriding tables support these formats:
		///	</para>
		///	<list type="dot">
		///	<item><description>Standard Windows palette color specifications.</description></item>
		///	<item><description>\ql,\qr,\qj alignment overrides</description></item>
		///	<item><description>\b, \i, \ul font face overrides.</description></item>
		///	</list>
		///	<para>
		///	To turn off the default RTF overrides, you should set the
		///	<b><code>useDefaultTables</code></b> flag to false.
		///	</para>
		///</remarks>
		public void setText (string str, bool useDefaultTables)
		{
			CheckDisposed ();
			this.text = str;
			this.textUsesDefaultTables = useDefaultTables;
			RichText_SetText (hRichTextInstance, str, useDefaultTables);
		}

		///<summary>
		///	Set the text to format and render.
		///</summary>
		///<param name="str">The text as a text or RTF string.</param>
		///<remarks>
		///	<para>
		///	An RTF processor is used to render standard RTF formatted text to
		///	any device context. However we provide some special overriding
		///	controls that support <b>simple</b> RTF tex. You can specify the
		///	text as a standard RTF formatted text string as follows:
		///	</para>
		///	<list type="dot">
		///	<item><description><b><code>\b</code></b> Turn bold on</description></item>
		///	<item><description><b><code>b0</code></b> Turn bold off</description></item>
		///	<item><description><b><code>\i</code></b> Turn italic on</description></item>
		///	<item><description><b><code>\i0</code></b> Turn italic off</description></item>
		///	<item><description><b><code>\cf3</code></b> Set color to the standard palette</description></item>
		///	</list>
		///	<para>
		///	Any unrecognized symbol will be output as plain text.
		///	</para>
		///	<para>
		///	The default overriding tables support these formats:
		///	<list type="dot">
		///	<item><description>Standard Windows palette color specifications.</description></item>
		///	<item><description>\ql,\qr,\qj alignment overrides</description></item>
		///	<item><description>\b, \i, \ul font face overrides.</description></item>
		///	</list>
		///	</para>
		///	<para>
		///	To turn off the default RTF overrides, you should set the
		///	<b><code>useDefaultTables</code></b> flag to false.
		///	</para>
		///</remarks>
		public void setText (string str)
		{
			CheckDisposed ();
			this.text = str;
			this.textUsesDefaultTables = true;
			RichText_SetText (hRichTextInstance, str, true);
		}

		///<summary>
		///	Return the text string from a picture object.
		///</summary>
		///<returns>The currently set RTF text string.</returns>
		public string getText ()
		{
			return this.text;
		}

		///<summary>
		///	Set the resolution of the display device.
		///</summary>
		///<param name="resolution">The display device resolution</param>
		///<remarks>
		///	This routine must be called before formatting the RTF text for the
		///	first time, and must be set to the same setting as your output
		///	device if you want the output to look correct.
		///</remarks>
		public void setTwipsResolution (ScaleXY resolution)
		{
			CheckDisposed ();
			// The native calls run only when the ratio really changes; repeating the same
			// resolution keeps the current layout and skips re-sending the font and text. A null
			// currentResolution always counts as a change.
			if (	currentResolution == null
				||  resolution.numeratorX != currentResolution.numeratorX
				||	resolution.denominatorX != currentResolution.denominatorX
				||	resolution.numeratorY != currentResolution.numeratorY
				||	resolution.denominatorY != currentResolution.denominatorY) {
					this.currentResolution = new ScaleXY (resolution);
				// After the resolution changes, the default font is sent again and the text is set
				// again. The font height is in twips, so it has to be re-applied for the new
				// scale, and the text has to be laid out again with it.
				RichText_SetTwipsResolution (this.hRichTextInstance, new TScaleXY (this.currentResolution));
				// The FontDescr overload clears defaultFont and the Font overload clears
				// defaultFontDescr, so at most one of them is set. The font that was set last is
				// the one restored here.
				if (defaultFontDescr != null) {
					RichText_SetDefaultFont (hRichTextInstance, ToLogFont (defaultFontDescr));
				}
				else if (defaultFont != null && fontDescr != null) {
					RichText_SetDefaultFont (hRichTextInstance, ToLogFont (fontDescr));
				}
				// This passes the useDefaultTables choice of the last setText, so the text keeps
				// its table mode after a resolution change.
				RichText_SetText (hRichTextInstance, text, textUsesDefaultTables);
			}
		}

		///<summary>
		///	Set the resolution of the display device.
		///</summary>
		///<param name="resolution">The display device resolution</param>
		///<remarks>
		///	This routine must be called before formatting the RTF text for the
		///	first time, and must be set to the same setting as your output
		///	device if you want the output to look correct.
		///</remarks>
		public void setResolution (ScaleXY resolution)
		{
			// The incoming ratio is pixels per inch, so multiplying each denominator by 1440
			// (twips per inch) turns it into pixels per twip. For 96 dpi this gives 96/1440, so 15
			// twips map to one device pixel.
			setTwipsResolution (new ScaleXY (
				resolution.numeratorX, resolution.denominatorX * 1440,
				resolution.numeratorY, resolution.denominatorY * 1440) );
		}

		///<summary>
		///	Set the resolution of the display device.
		///</summary>
		///<param name="resolution">The display device resolution</param>
		///<remarks>
		///	This routine must be called before formatting the RTF text for the
		///	first time, and must be set to the same setting as your output
		///	device if you want the output to look correct.
		///</remarks>
		public void setResolution (Point resolution)
		{
			setTwipsResolution (new ScaleXY (resolution.X, 1440, resolution.Y, 1440));
		}

		///<summary>
		///	Set the resolution of the display device.
		///</summary>
		///<param name="resolution">The display device resolution</param>
		///<remarks>
		///	This routine must be called before formatting the RTF text for the
		///	first time, and must be set to the same setting as your output
		///	device if you want the output to look correct.
		///</remarks>
		public void setResolution (PointF resolution)
		{
			setTwipsResolution (new ScaleXY ((int) resolution.X, 1440, (int) resolution.Y, 1440));
		}

		///<summary>
		///	Set the resolution of the display device.
		///</summary>
		///<param name="resolution">The display device resolution</param>
		///<remarks>
		///	This routine sets the x and y resolution of the device to be the same.
		///	This routine must be called before formatting the RTF text for the
		///	first time, and must be set to the same setting as your output
		///	device if you want the output to look correct.
		///</remarks>
		public void setResolution (int res)
		{
			setTwipsResolution (new ScaleXY (res, 1440, res, 1440));
		}

		///<summary>
		///	Calculate the size of the text.
		///</summary>
		///<param name="g">The graphics device (or NULL for the current DC).</param>
		///<param name="width">The line width (used for justification)</param>
		///<returns></returns>
		///<remarks>
		///	This routine returns the cxPage and cyPage members the PICTURE object,
		///	that is the actual size the formatted page would be if rendered to the
		///	specified device context with the specified line width.
		///</remarks>
		public Size calculateSize (Graphics g, int width) 
		{
			CheckDisposed ();
			// A null graphics object gives Size.Empty instead of measuring against the screen DC.
			if (g == null) {
				return Size.Empty;
			}
			IntPtr hDC = g.GetHdc ();
			try {
				SIZE sizel = RichText_CalculateSize (this.hRichTextInstance, hDC, width); 
				return new Size (sizel.cx, sizel.cy);
			}
			finally {
				g.ReleaseHdc (hDC);
			}
		}

		public Size calculateSize (GaltaVan.Drawing.HybridGraphics g, int width)
		{
			CheckDisposed ();
			if (g == null) {
				return Size.Empty;
			}
			IntPtr hDC = g.GetHdc ();

			try {
				SIZE sizel = RichText_CalculateSize (this.hRichTextInstance, hDC, width);
				return new Size (sizel.cx, sizel.cy);
			}
			finally {
				g.ReleaseHdc (hDC);
			}
		}

		///<summary>
		///	Calculate the size of the text.
		///</summary>
		///<param name="hDC">The HDC (or IntPtr.Zeor for the screen DC).</param>
		///<param name="width">The line width (used for justification)</param>
		///<returns></returns>
		///<remarks>
		///	This routine returns the cxPage and cyPage members the PICTURE object,
		///	that is the actual size the formatted page would be if rendered to the
		///	specified device context with the specified line width.
		///</remarks>
		public Size CalculateSize (IntPtr hDC, int width)
		{
			CheckDisposed ();
			// A zero HDC returns Size.Empty here, even though the parameter documentation mentions
			// the screen DC.
			if (hDC == IntPtr.Zero) {
				return Size.Empty;
			}
			// CheckDisposed has already thrown for a zero handle, so this branch is never reached.
			if (hRichTextInstance == IntPtr.Zero) {
				return Size.Empty;
			}
			SIZE sizel = RichText_CalculateSize (this.hRichTextInstance, hDC, width);
			return new Size (sizel.cx, sizel.cy);
		}

		///<summary>
		///	Draw the RTF text to the device context.
		///</summary>
		///<param name="g">The graphics device.</param>
		///<param name="x">The x position of the origin of the text.</param>
		///<param name="y">The y position of the origin of the text.</param>
		///<param name="pageWidth">The width of the page to draw within.</param>
		///<param name="deviceWidth">The actual device width.</param>
		///<returns>The actual vertical extent of the drawn text</returns>
		///<remarks>
		///	This function automatically word wraps the text within the specified
		///	bounding box to fit within the width and adjust the height accordingly.
		///	This function also ensures that a block of RTF text is kept together
		///	on a single page, so there will always be at least one page per
		///	block of RTF text.
		///</remarks>
		public int draw (Graphics g, int x, int y, int pageWidth, int deviceWidth)
		{
			CheckDisposed ();
			IntPtr hDC = g.GetHdc ();
			try {
				// The text and background colors are applied to the HDC before native drawing.
				// This affects plain text only, as the property remarks say. Constants.RGB takes
				// the ARGB value.
				UnsafeNativeMethods.SetTextColor (hDC, Constants.RGB(textColor.ToArgb()));
				// Color equality compares name and value, so only Color.Transparent itself selects
				// the TRANSPARENT mode. Other colors with zero alpha fall through to SetBkColor.
				if (backColor == Color.Transparent) {
					UnsafeNativeMethods.SetBkMode (hDC, Constants.TRANSPARENT);
				}
				else {
					UnsafeNativeMethods.SetBkColor (hDC, Constants.RGB (backColor.ToArgb()));
				}
				return RichText_Draw (this.hRichTextInstance, hDC, x, y, pageWidth, deviceWidth);
			}
			finally {
				g.ReleaseHdc (hDC);
			}
		}

		///<summary>
		///	Draw the RTF text to the device context.
		///</summary>
		///<param name="g">The graphics device.</param>
		///<param name="pt">The point of the origin of the text.</param>
		///<param name="pageWidth">The width of the page to draw within.</param>
		///<param name="deviceWidth">The actual device width.</param>
		///<returns>The actual vertical extent of the drawn text</returns>
		///<remarks>
		///	This function automatically word wraps the text within the specified
		///	bounding box to fit within the width and adjust the height accordingly.
		///	This function also ensures that a block of RTF text is kept together
		///	on a single page, so there will always be at least one page per
		///	block of RTF text.
		///</remarks>
		public int draw (Graphics g, Point pt, int pageWidth, int deviceWidth)
		{
			return draw (g, pt.X, pt.Y, pageWidth, deviceWidth);
		}

		///<summary>
		///	Draw the RTF text to the device context.
		///</summary>
		///<param name="hDC">The HDC to render with.</param>
		///<param name="x">The x position of the origin of the text.</param>
		///<param name="y">The y position of the origin of the text.</param>
		///<param name="pageWidth">The width of the page to draw within.</param>
		///<param name="deviceWidth">The actual device width.</param>
		///<returns>The actual vertical extent of the drawn text</returns>
		///<remarks>
		///	This function automatically word wraps the text within the specified
		///	bounding box to fit within the width and adjust the height accordingly.
		///	This function also ensures that a block of RTF text is kept together
		///	on a single page, so there will always be at least one page per
		///	block of RTF text.
		///</remarks>
		public int draw (IntPtr hDC, int x, int y, int pageWidth, int deviceWidth)
		{
			CheckDisposed ();
			UnsafeNativeMethods.SetTextColor (hDC, Constants.RGB(textColor.ToArgb()));
			if (backColor == Color.Transparent) {
				UnsafeNativeMethods.SetBkMode (hDC, Constants.TRANSPARENT);
			}
			else {
				UnsafeNativeMethods.SetBkColor (hDC, Constants.RGB (backColor.ToArgb()));
			}
			return RichText_Draw (this.hRichTextInstance, hDC, x, y, pageWidth, deviceWidth);
		}

		///<summary>
		///	Draw the RTF text to the device context.
		///</summary>
		///<param name="hDC">The HDC to render with.</param>
		///<param name="pt">The point of the origin of the text.</param>
		///<param name="pageWidth">The width of the page to draw within.</param>
		///<param name="deviceWidth">The actual device width.</param>
		///<returns>The actual vertical extent of the drawn text</returns>
		///<remarks>
		///	This function automatically word wraps the text within the specified
		///	bounding box to fit within the width and adjust the height accordingly.
		///	This function also ensures that a block of RTF text is kept together
		///	on a single page, so there will always be at least one page per
		///	block of RTF text.
		///</remarks>
		public int draw (IntPtr hDC, Point pt, int pageWidth, int deviceWidth)
		{
			CheckDisposed ();
			UnsafeNativeMethods.SetTextColor (hDC, Constants.RGB(textColor.ToArgb()));
			if (backColor == Color.Transparent) {
				UnsafeNativeMethods.SetBkMode (hDC, Constants.TRANSPARENT);
			}
			else {
				UnsafeNativeMethods.SetBkColor (hDC, Constants.RGB (backColor.ToArgb()));
			}
			return RichText_Draw (this.hRichTextInstance, hDC, pt.X, pt.Y, pageWidth, deviceWidth);
		}
		#endregion

		#region Construction and Disposal
		///<summary>
		///	Default constructor for RichText object.
		///</summary>
		///<remarks>
		///	This constructor sets the default resolution to 96 dpi.
		///</remarks>
		public RichText () 
		{
			this.currentResolution = new ScaleXY (96, 1440, 96, 1440);
			// The default resolution is 96 pixels per inch on both axes, given as pixels per twip.
			this.hRichTextInstance = RichText_CreateInstanceTwips (new TScaleXY(currentResolution));
		}

		///<summary>
		///	Constructor for RichText object.
		///</summary>
		///<param name="resolution">The resolution of the device to format for.</param>
		public RichText (int resolution) 
		{
			this.currentResolution = new ScaleXY (resolution, 1440, resolution, 1440);
			this.hRichTextInstance = RichText_CreateInstanceTwips (new TScaleXY(currentResolution));
		}

		///<summary>
		///	Constructor for RichText object.
		///</summary>
		///<param name="resolution">The resolution of the device to format for.</param>
		public RichText (Point resolution) 
		{
			this.currentResolution = new ScaleXY (resolution.X, 1440, resolution.Y, 1440);
			this.hRichTextInstance = RichText_CreateInstanceTwips (new TScaleXY(currentResolution));
		}

		///<summary>
		///	Constructor for RichText object.
		///</summary>
		///<param name="resolution">The resolution of the device to format for.</param>
		///<param name="twipsResolution">Flag indicating if the resolution is in twips.</param>
		public RichText (ScaleXY resolution, bool twipsResolution) 
		{
			if (twipsResolution) {
				// A twips resolution is stored as given, not copied, so later changes the caller
				// makes to this ScaleXY object are seen by this instance until setTwipsResolution
				// replaces it.
				currentResolution = resolution;
			}
			else {
				// The same inch-to-twip conversion as setResolution: a non-twips ratio is scaled
				// by 1440 so the native engine always receives pixels per twip.
				currentResolution = new ScaleXY (resolution.numeratorX, resolution.denominatorX * 1440, resolution.numeratorY, resolution.denominatorY * 1440);
			}
			this.hRichTextInstance = RichText_CreateInstanceTwips (new TScaleXY(currentResolution));
		}

		///<summary>
		///	Destructor for RichText object.
		///</summary>
		~RichText() 
		{
			// The finalizer calls the same Dispose as callers. Dispose does not suppress
			// finalization, so the handle check is what stops the native instance from being
			// released twice.
			Dispose();
		}
		#endregion

		#region IDisposable Members
	
		///<summary>
		///	Dispose of unmanaged resources.
		///</summary>
		public void Dispose ()
		{
			// The handle is cleared after release, so repeated Dispose calls do nothing, and later
			// instance calls go through CheckDisposed and throw ObjectDisposedException.
			if (hRichTextInstance != IntPtr.Zero) {
				RichText_Release (this.hRichTextInstance);
			}
			this.hRichTextInstance = IntPtr.Zero;
		}
		#endregion
	}

}
