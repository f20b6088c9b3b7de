/*
 * Displays RTF text in a scrollable Windows Forms control, handing parsing, measuring and GDI
 * drawing to the RichText instance in richText. Property setters and the font, size and parent
 * events update that instance and then call resetTextSize, which drops the cached measurement and
 * either auto-trims the control or lets the scrolling base adjust its scrollbars.
 * calculateTextSize caches the measured extent and a rotation offset that OnPaint reuses to place
 * the text. When enabled, OnPaint draws straight onto the paint DC. When disabled, it renders into
 * an offscreen GdiBitmap and stamps that twice with system colours to give the text an etched
 * look. Background fills use a GDI brush that is created on first paint and discarded whenever the
 * translucency or back colour changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using GaltaVan;
using GaltaVan.WinInterop.User;
using GaltaVan.WinInterop.Gdi;
using GaltaVan.UI.Ext;
using GaltaVan.UI.RichTexts;
using Constants = GaltaVan.WinInterop.Gdi.Constants;
using UnsafeNativeMethods = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;

namespace GaltaVan.UI {
    /// <summary>
    /// Trim and CalcBestSize size the control from the measured text extent; scrolling comes from
    /// the base class through the getContentsSize and scroll-rectangle overrides.
    /// </summary>
    public class RichTextLabel : ScrollControl, ITrimmableControl
    {
        public RichTextLabel()
        {
            
            // Wrapping and the background clearing in OnPaint both depend on the current width, so
            // the whole control is repainted on every resize.
            base.SetStyle(ControlStyles.ResizeRedraw, true);

            // The Opaque style is recomputed whenever Translucency or BackColor changes; while it
            // is set, WinForms does not paint the background and OnPaint fills it itself.
            SetStyle(ControlStyles.Opaque, IsEffectivelyOpaque);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            base.SetStyle(ControlStyles.UserPaint, true);

            // Seeds richText with the control font; OnFontChanged, OnParentChanged and
            // OnParentFontChanged keep it in step afterwards.
            richText.setDefaultFont(this.Font);
            
            BorderStyle = ControlBorderStyle.None;
            Size = new System.Drawing.Size(100, 23);
            this.TabStop = false;
            // Assigning through the RTF property rather than the field runs setText and
            // resetTextSize, so even empty text gets measured and the scrollbars get set up.
            RTF = "";
        }

        /// <summary>
        /// Transparent gives false and Translucent gives true only when the BackColor alpha is 255.
        /// Any other setting counts as opaque.
        /// </summary>
        private bool IsEffectivelyOpaque
        {
            get
            {
                switch (m_Translucency)
                {
                    case (Translucency.Transparent):
                        return false;
                    case (Translucency.Translucent):
                        return BackColor.A == 255;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// For Translucent, a back colour with alpha between 1 and 254 is neither opaque nor
        /// transparent. OnPaint handles that case by filling the whole clip area and telling
        /// richText to leave its own background unpainted.
        /// </summary>
        private bool IsEffectivelyTransparent
        {
            get
            {
                switch (m_Translucency)
                {
                    case (Translucency.Transparent):
                        return true;
                    case (Translucency.Translucent):
                        return BackColor.A == 0;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Keeps the RGB of BackColor but forces alpha to 0 for Transparent and to 255 for any
        /// setting other than Translucent; Translucent passes BackColor through unchanged.
        /// </summary>
        [Category("Appearance")]
        [Description("Specifies whether the control is opaque")]
        [DefaultValue(true)]
        private Color EffectiveBackColor
        {
            get
            {
                Color c = BackColor;
                switch (m_Translucency)
                {
                    case (Translucency.Transparent):
                        return Color.FromArgb(0, c.R, c.G, c.B);
                    case (Translucency.Translucent):
                        return c;
                    default:
                        return Color.FromArgb(255, c.R, c.G, c.B);
                }
            }
        }

        /// <summary>
        /// CreateGraphics needs the window handle, so the horizontal DPI can only be passed to
        /// richText once the handle exists.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            using (Graphics g = CreateGraphics())
            {
                richText.setResolution((int)g.DpiX);
            }
        }

        protected override void WndProc(ref Message msg)
        {
            base.WndProc (ref msg);
        }

        /// <summary>
        /// Returns the cached extent unless recalculation is forced or nothing has been measured
        /// yet. A fresh measurement also recomputes textOffset, so the size and the offset always
        /// come from the same pass.
        /// </summary>
        protected Size calculateTextSize(Rectangle clientRect, bool forceRecalculation)
        {
            if (forceRecalculation || !hasTextSize)
            {
                int controlWidth = clientRect.Width;
                
                // When wrapping, a negative width (for example, from a collapsed control) is
                // clamped to 0 before it is used as the page width.
                if (controlWidth <= 0 && m_WordWrap)
                    controlWidth = 0;

                int pageWidth;

                // A nonzero PageWidth overrides the available width only while wrapping; unwrapped
                // text gets 0. OnPaint repeats this rule, and both copies must agree or drawing
                // will wrap differently from the measured size.
                if (m_WordWrap)
                    pageWidth = m_PageWidth != 0 ? m_PageWidth : controlWidth;
                else
                    pageWidth = 0;

                Graphics g;

                // Without a handle there is no window DC, so measuring falls back to a Graphics
                // obtained for the null window handle.
                if (IsHandleCreated)
                    g = CreateGraphics();
                else
                    // Use temporary graphics.
                    g = Graphics.FromHwnd(IntPtr.Zero);

                textSize = richText.calculateSize(g, pageWidth);

                hasTextSize = true;

                g.Dispose();

                // The offset is reset first so that unrotated text never reuses an offset left
                // over from an earlier orientation.
                textOffset = new Point(0, 0);
                int Or = richText.getOrientation();
                // Orientation is stored in tenths of a degree, so 900 becomes 90.0. The rotated
                // bounding box can start at negative coordinates, and negating its origin gives
                // the shift OnPaint adds. For example, a box at X = -23 gives textOffset.X = 23,
                // which moves the rotated text back inside the control.
                if (Or != 0)
                {
                    Rectangle resRect = RichText.getRotatedSizeExtent(
                        textSize, (double)Or / 10);
                    textSize.Width = resRect.Width;
                    textSize.Height = resRect.Height;
                    textOffset.X = -resRect.X;
                    textOffset.Y = -resRect.Y;
                }
            }
            
            return textSize;
        }

        /// <summary>
        /// The scrolling base calls this to size its scroll ranges; it always remeasures against
        /// the inset paint rectangle.
        /// </summary>
        protected override Size getContentsSize(Rectangle clientRect)
        {
            clientRect = GetPaintRectangle(clientRect);
            return calculateTextSize(clientRect, true);
        }

        /// <summary>
        /// Both scroll areas use the same inset rectangle as painting, so the scroll ranges line up
        /// with the drawn text.
        /// </summary>
        protected override Rectangle getHorizontalScrollRect(Rectangle clientRect)
        {
            return GetPaintRectangle(clientRect);
        }

        protected override Rectangle getVerticalScrollRect(Rectangle clientRect)
        {
            return GetPaintRectangle(clientRect);
        }

        /// <summary>
        /// Gets the size of the contents text.
        /// </summary>
        public Size getTextSize()
        {
            // Measures against the full client rectangle rather than the inset paint rectangle,
            // and reuses the cache whenever it is valid.
            return calculateTextSize(ClientRectangle, false); 
        }

        /// <summary>
        /// Called after any change that alters text layout. With auto-trim active, the control
        /// resizes itself through Trim, which forces a remeasure; otherwise the base recomputes its
        /// scrollbars. No repaint is requested here, so setters call Invalidate themselves.
        /// </summary>
        protected void resetTextSize()
        {
            hasTextSize = false;
            if (autoTrimDirection != TrimDirection.None)
            {
                Trim(autoTrimDirection);
            }
            else
            {
                adjustScrollbars();
            }
        }

        /// <summary>
        /// Determines whether or not the control should always trim the contents.
        /// </summary>
        [Category("Behavior")]
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        DefaultValue(false),
        Description("Indicates that the control should automatically trim its size.")
        ]
        public bool AutoTrim
        {
            // Still accessible for the designer
            // serialization
            get
            {
                // Any direction other than None reads as true, so a Vertical-only
                // AutoTrimDirection also reports AutoTrim as true.
                return autoTrimDirection != TrimDirection.None;
            }
            set
            {
                // Setting true enables trimming along both axes; setting false turns trimming off
                // completely.
                autoTrimDirection = value ? TrimDirection.Vertical | TrimDirection.Horizontal : TrimDirection.None;
                resetTextSize();
            }
        }

        /// <summary>
        /// Determines whether or not the control should always trim the contents.
        /// </summary>
        [Description("Indicates that the control should automatically trim its size in the specified direction(s).")]
        [Category("Behavior")]
        [DefaultValue(TrimDirection.None)]
        public TrimDirection AutoTrimDirection
        {
            get
            {
                return autoTrimDirection;
            }
            set
            {
                autoTrimDirection = value;
                resetTextSize();
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Repaints so the text switches between the normal rendering and the etched disabled
            // rendering.
            this.Invalidate();
        }

        /// <summary>
        /// Specifies whether the label's backcolor is transparent or not.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(Translucency.Translucent)]
        [Description("Specifies whether the control is opaque")]
        public Translucency Translucency
        {
            get 
            {
                return m_Translucency;
            }
            set 
            {
                m_Translucency = value;

                // The Opaque style has to follow the new setting so that WinForms stops or resumes
                // painting the background.
                SetStyle(ControlStyles.Opaque, IsEffectivelyOpaque);
                // The cached brush was built from the old effective colour; deleting and zeroing
                // it makes the next OnPaint create a fresh one.
                if (hBkBrush != IntPtr.Zero)
                {
                    UnsafeNativeMethods.DeleteObject(hBkBrush);
                    hBkBrush = IntPtr.Zero;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Orientation of the text
        /// </summary>
        /// <remarks>
        /// 0 horizontal, 900 vertical etc.
        /// </remarks>
        [Category("Appearance")]
        [DefaultValue(0)]
        [Description("Orientation of the text.")]
        public int Orientation
        {
            get
            {
                // The value lives in richText, in tenths of a degree (900 is vertical), because
                // calculateTextSize divides it by 10.
                return richText.getOrientation();
            }
            set
            {
                richText.setOrientation(value);
                // Rotation changes both the bounding box and textOffset, so the cached measurement
                // is dropped.
                resetTextSize();
                Invalidate();
            }
        }

        /// <summary>
        /// Page width used by word wrap.
        /// 0 indicates that control width should be used
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(0)]
        [Description("Page width used by word wrap, 0 indicates that control width should be used")]
        public int PageWidth
        {
            get
            {
                return m_PageWidth;
            }
            set
            {
                // A value of 0 makes the wrap width follow the paint rectangle, and it only takes
                // effect while WordWrap is true.
                m_PageWidth = value;
                resetTextSize();
                Invalidate();
            }
        }

        /// <summary>
        /// RTF formatted text
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("")]
        [Description("RTF formatted text in label")]
        public string RTF
        {
            get
            {
                return richText.getText();
            }
            // Each assignment replaces the whole text, then drops the cached size and repaints.
            set
            {
                if (richText == null)
                    richText = new RichText();
                richText.setText(value, true);
                resetTextSize();
                Invalidate();
            }
        }

        public string getFullRTF()
        {
            return richText.getFullRTF();
        }

        /// <summary>
        /// Determines whether the control gets focus, even if TabStop is true. 
        /// Defaults to false : the control will never get focus.
        /// </summary>
        [DefaultValue(false)]
        public bool AllowFocus
        {
            get
            {
                return m_allowFocus;
            }
            set
            {
                // Only a real change touches the Selectable style. GetPaintRectangle insets the
                // text whenever this flag is true, so toggling it also changes the layout area.
                if (m_allowFocus != value)
                {
                    m_allowFocus = value;
                    SetStyle(ControlStyles.Selectable, value);
                }
            }
        }

        /// <summary>
        /// Set state of word wrap.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        [Description("Indicates whether text should word wrap.")]
        public bool WordWrap
        {
            get
            {
                return m_WordWrap;
            }
            set
            {
                // Switching wrapping changes the page width passed to richText, so the cached size
                // is dropped.
                m_WordWrap = value;
                resetTextSize();
                Invalidate();
            }
        }				
        
        /// <summary>
        /// RTF formatted text
        /// </summary>
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("RTF formatted text in label")]
        public string[] RtfLines
        { 
            get
            {
                return null;
            }
            set
            {
            }
        }
        

        /// <summary>
        /// Plain text of the label.
        /// </summary>
        public override string Text
        {
            get
            {
                // Plain text is not stored; it is converted from the current RTF on every read.
                return RichText.convertRTFtoPlainText(richText.getText());
            }
            set
            {
                // Plain text is converted to RTF and routed through the RTF setter, which does the
                // remeasuring and repainting; null clears the label.
                if (value != null)
                    this.RTF = RichText.convertPlainTextToRTF(value);
                else
                    this.RTF = "";
            }
        }

        /// <summary>
        /// Returns whether the Text property should be serialized.
        /// </summary>
        /// <remarks>
        /// Necessary because the just the standard ShouldSerialize method is hidden by the Hidden browsable
        /// </remarks>
        public bool ShouldSerializeText()
        {
            // Returning false makes the designer persist the content only through RTF, never as a
            // second plain-text copy.
            return false;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The wrap width and the auto-trim result both depend on the client size, so every
            // resize drops the cached measurement.
            resetTextSize();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A click takes focus only when AllowFocus is true.
            if (AllowFocus)
                Focus();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Repaints so the focus rectangle drawn at the end of OnPaint appears or disappears.
            this.Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            this.Invalidate();
        }

        /// <summary>
        /// Main paint method.
        /// <para>
        /// This method is mainly implemented using GDI rather than GDI+, since GDI+ had
        /// not obvious method to combine several paint operations in an efficient way
        /// and without flickering.
        /// </para>
        /// 
        /// <para>This method also uses a non-managed buffer bitmap to avoid flickering
        /// and to allow extended features like disabled text and some transparency 
        /// features etc.</para>
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Layout uses the inset paint rectangle. calculateTextSize runs first so that
            // textOffset is current before drawing.
            Rectangle rect = GetPaintRectangle(ClientRectangle);

            calculateTextSize(rect, false);
            const int borders = 0;
            // The display origin from the scrolling base is negated to give the text position. For
            // example, an origin of (0, 40) draws the text from y = -40, which scrolls it up by 40
            // pixels.
            Point actualPos = getDisplayOrigin();
            actualPos.X = -actualPos.X;
            actualPos.Y = -actualPos.Y;
            
            int paintWidth = rect.Width - borders;
            int paintHeight = rect.Height - borders;

            int pageWidth;

            // Must match the page-width rule in calculateTextSize, or the drawn text would wrap
            // differently from its measured size.
            if (m_WordWrap)
                pageWidth = m_PageWidth != 0 ? m_PageWidth : paintWidth;
            else
                pageWidth = 0;
            
            IntPtr hdc;
            GdiBitmap bitmap = null;

            // Disabled text is rendered into an offscreen bitmap at origin 0,0, so actualPos is
            // not shifted by the paint rectangle there. Enabled text goes straight onto the screen
            // DC at the inset position.
            if (!Enabled)
            {
                bitmap = new GdiBitmap(paintWidth, paintHeight, 1, 1, null);
                hdc = bitmap.GetHdc();
            }
            else
            {
                hdc = pe.Graphics.GetHdc();
                actualPos.Offset(rect.X, rect.Y);
            }

            try
            {
                Color backColor = EffectiveBackColor;

                int backColorRef = Constants.RGB(backColor.ToArgb());

                // The brush is created on first use and reused across paints until a Translucency
                // or BackColor change deletes it.
                if (hBkBrush == IntPtr.Zero)
                    hBkBrush = UnsafeNativeMethods.CreateSolidBrush(backColorRef);

                //If control is disabled we want to force the text to a disabled look
                if (Enabled)
                {

                    if (!IsEffectivelyTransparent)
                    {
                        // Selecting the brush makes it the pattern for every PatCopy fill that
                        // follows on this DC.
                        UnsafeNativeMethods.SelectObject(hdc, hBkBrush);

                        // richText gets its own back colour only when that colour is fully opaque;
                        // otherwise it is told to leave its background unpainted.
                        richText.BackColor = (EffectiveBackColor.A == 255) ? EffectiveBackColor : Color.Transparent;
                    }
                    else
                        richText.BackColor =  Color.Transparent; 
                    richText.TextColor = this.ForeColor;
                }
                else
                {
                    // Fixed black-on-white output gives the etching passes below a two-tone mask
                    // that does not depend on ForeColor.
                    richText.TextColor = System.Drawing.Color.Black;
                    richText.BackColor = System.Drawing.Color.White;
                }
                //Make rectangle to cover areas of client rectangle not used by control text

                Rectangle clip = pe.ClipRectangle;

                // Transparent controls skip all clearing, so whatever lies behind them stays
                // visible.
                if (!IsEffectivelyTransparent)
                {
                    // Rotated or partly transparent text gets the whole clip area filled.
                    // Otherwise only the strips around the text are filled, because richText
                    // paints the opaque back colour under the text itself.
                    if ((richText.getOrientation() != 0) || !IsEffectivelyOpaque)
                    {
                        // Clear everything in rotated instances.
                        UnsafeNativeMethods.PatBlt(hdc, clip.X, clip.Y, clip.Right, clip.Bottom, Win32Rop.PatCopy);
                    }
                    else
                    {
                        // Only specific areas are cleared in normal instances.
                        int oldTop = Math.Max(rect.Y, actualPos.Y);
                        // Fills the strip from the top of the clip down to where the text or the
                        // paint rectangle starts. For example, text at y = 10 in a rectangle at y
                        // = 0 gives oldTop = 10.
                        if (oldTop > clip.Y)
                        {
                            UnsafeNativeMethods.PatBlt(hdc, clip.X, clip.Y, clip.Right, oldTop, Win32Rop.PatCopy);
                        }

                        // Fills the strip to the left of where the text or the paint rectangle
                        // starts.
                        int oldLeft = Math.Max(rect.X, actualPos.X);
                        if (oldLeft > clip.X)
                        {
                            UnsafeNativeMethods.PatBlt(hdc, clip.X, clip.Y, oldLeft, clip.Bottom, Win32Rop.PatCopy);
                        }

                        // Fills the strip to the right of the paint width, measured from the
                        // text's start, within the paint rectangle.
                        int oldRight = Math.Min(actualPos.X + paintWidth, rect.Right);
                        if (oldRight < clip.Right)
                        {
                            UnsafeNativeMethods.PatBlt(hdc, oldRight, clip.Y, clip.Right, clip.Bottom, Win32Rop.PatCopy);
                        }

                        // Fills any part of the clip that lies below the paint rectangle.
                        if (rect.Bottom < clip.Bottom)
                        {
                            UnsafeNativeMethods.PatBlt(hdc, clip.X, rect.Bottom, clip.Right, clip.Bottom, Win32Rop.PatCopy);
                        }
                    }
                }

                //Set up a clip rect that includes only the Client Rect.
                //Setting a clip rect is absolutely essential in order to stop output when the 
                //text gets bigger than the client rect.

                UnsafeNativeMethods.IntersectClipRect (hdc, rect.Left, rect.Top, rect.Right, rect.Bottom);

                // The value returned by draw is used below as the y coordinate where the drawn
                // text ends.
                int height = richText.draw(hdc, actualPos.X + textOffset.X, actualPos.Y + textOffset.Y,
                        pageWidth, paintWidth);

                // Clear area below bottom of text when not using any orientation and the control is completely opaque.
                if (IsEffectivelyOpaque && richText.getOrientation() == 0 && height < clip.Bottom)
                {
                    // Only the fully opaque, unrotated case clears this area here; the other
                    // non-transparent cases were filled before drawing.
                    UnsafeNativeMethods.PatBlt(hdc, clip.X, height, clip.Right, clip.Bottom, Win32Rop.PatCopy);
                }

                // Four blits from the offscreen bitmap build the effect, each with text and
                // background colours set just before it. An AND and then an OR with
                // ControlLightLight, shifted one pixel down and right, leave a highlight. The same
                // pair in place, with ControlDark, draws the text on top of it.
                if (!Enabled)
                {
                //This gives the text a characteristic "etched" look that the Office text has. 
                //Looks better even on non-Office displays

                    Graphics g = pe.Graphics;
                    IntPtr dc = g.GetHdc();

                    try
                    {
                        const int winPatBlt = Win32Rop.PatCopy;
                        int left = rect.X;
                        int top = rect.Y;

                        UnsafeNativeMethods.SelectObject(dc, hBkBrush);
                        // Fills the paint area with the back-colour brush before the text passes
                        // are combined onto it.
                        UnsafeNativeMethods.PatBlt(dc, left, top, paintWidth, paintHeight, winPatBlt);

                        //Black text on white blackground
                        UnsafeNativeMethods.SetTextColor(dc, Constants.RGB(Color.Black.ToArgb()));
                        UnsafeNativeMethods.SetBkColor(dc, Constants.RGB(Color.White.ToArgb()));
                        UnsafeNativeMethods.BitBlt(dc, left + 1, top + 1, paintWidth, paintHeight, hdc, 0, 0, Win32Rop.SrcAnd);

                        //White text on black background
                        UnsafeNativeMethods.SetBkColor(dc, Constants.RGB(Color.Black.ToArgb()));
                        UnsafeNativeMethods.SetTextColor(dc, Constants.RGB(SystemColors.ControlLightLight.ToArgb()));
                        UnsafeNativeMethods.BitBlt(dc, left + 1, top + 1, paintWidth, paintHeight, hdc, 0, 0, Win32Rop.SrcPaint);

                        //Black text on white blackground
                        UnsafeNativeMethods.SetTextColor(dc, Constants.RGB(Color.Black.ToArgb()));
                        UnsafeNativeMethods.SetBkColor(dc, Constants.RGB(Color.White.ToArgb()));
                        UnsafeNativeMethods.BitBlt(dc, left, top, paintWidth, paintHeight, hdc, 0, 0, Win32Rop.SrcAnd);

                        //Gray text on black background
                        UnsafeNativeMethods.SetBkColor(dc, Constants.RGB(Color.Black.ToArgb()));
                        UnsafeNativeMethods.SetTextColor(dc, Constants.RGB(SystemColors.ControlDark.ToArgb()));
                        UnsafeNativeMethods.BitBlt(dc, left, top, paintWidth, paintHeight, hdc, 0, 0, Win32Rop.SrcPaint);
                    }
                    finally
                    {
                        // Releasing the HDC in finally lets pe.Graphics be used for GDI+ drawing
                        // again even if a blit throws.
                        g.ReleaseHdc(dc);
                    }
                }
            }
            finally
            {
                // Releases whichever DC was taken at the start; the offscreen bitmap exists only
                // on the disabled path.
                if (!Enabled)
                {
                    bitmap.ReleaseHdc(hdc);
                    bitmap.Dispose();
                }
                else
                {
                    pe.Graphics.ReleaseHdc(hdc);
                }
            }

            // The focus rectangle is drawn with GDI+ only after every HDC has been released,
            // because a Graphics cannot be drawn on while its HDC is held.
            if (Focused)
            {
                ControlPaint.DrawFocusRectangle(pe.Graphics, ClientRectangle, ForeColor, BackColor);
            }
        }

        /// <summary>
        /// When focusable, each side shrinks by twice the system border size. For example, with a
        /// 1x1 border, a 100x23 client becomes 96x19 at (2,2), which leaves room for the focus
        /// rectangle.
        /// </summary>
        private Rectangle GetPaintRectangle(Rectangle clientRectangle)
        {
            // Take borders into account if focusable, so the text layout doesn't change when the
            // control get focus
            if (AllowFocus)
            {
                Size borderSize = SystemInformation.BorderSize;
                clientRectangle.Inflate(-2 * borderSize.Width, -2 * borderSize.Height);
            }
            return clientRectangle;            
        }

        #region Preserved

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // With the Opaque style set, WinForms skips background painting; otherwise the base
            // paints the background before OnPaint.
            base.OnPaintBackground(e);
        }

        protected override void Dispose( bool disposing ) 
        {
            if (disposing) 
            {
                // The flag is set before richText is disposed and before base.Dispose runs, so an
                // OnParentChanged raised while the control leaves its parent does not touch the
                // disposed richText.
                isDisposed = true;
                // Free background brush.
                if (hBkBrush != IntPtr.Zero)
                {
                    // The GDI brush belongs to this control and must be freed explicitly.
                    UnsafeNativeMethods.DeleteObject(hBkBrush);
                }
                
                richText.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Events
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // The new font becomes richText's default before the size is remeasured.
            richText.setDefaultFont(this.Font);
            resetTextSize();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (!this.IsDisposed && !isDisposed)
            {
                richText.setDefaultFont(Font);
                resetTextSize();
            }
        }

        protected override void OnParentFontChanged(EventArgs e)
        {
            base.OnParentFontChanged(e);
            // A font inherited from the parent changes Font as well, so it is pushed to richText
            // the same way.
            richText.setDefaultFont(this.Font);
            resetTextSize();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            // The brush still holds the old RGB, so it is dropped for OnPaint to recreate. The
            // Opaque style is recomputed because, under Translucent, opacity depends on the new
            // alpha.
            if (hBkBrush != IntPtr.Zero)
            {
                UnsafeNativeMethods.DeleteObject(hBkBrush);
                hBkBrush = IntPtr.Zero;
            }

            SetStyle(ControlStyles.Opaque, IsEffectivelyOpaque);
        }
        #endregion

        /// <summary>
        /// Trims empty space from right border of the control.
        /// </summary>
        public void trim()
        {
            // Scrollbars are removed first so their space is not subtracted. The measured extent
            // then becomes the new client size on both axes.
            removeScrollbars();

            Rectangle r = ClientRectangle;

            Size extent = calculateTextSize(r, true);
            
            ClientSize = extent;
        }

        /// <summary>
        /// Trims empty space from the specified rectangle size.
        /// </summary>
        public void Trim(TrimDirection direction)
        {
            // Works like trim but changes only the chosen axis; a value equal to none of Both,
            // Vertical or Horizontal leaves the size unchanged.
            removeScrollbars();

            Rectangle r = ClientRectangle;

            Size extent = calculateTextSize(r, true);
            
            if (direction == TrimDirection.Both)
            {
                ClientSize = extent;
            }
            else if (direction == TrimDirection.Vertical)
            {
                ClientSize = new Size (ClientSize.Width, extent.Height);
            }
            else if (direction == TrimDirection.Horizontal)
            {
                ClientSize = new Size(extent.Width, ClientSize.Height);
            }
        }

        /// <summary>
        /// Gets the size of the control in the specified direction(s).
        /// </summary>
        public Size CalcBestSize(TrimDirection direction)
        {
            // Measures against the inset paint rectangle and returns a window size, without
            // resizing the control.
            Rectangle r = GetPaintRectangle(ClientRectangle);
            if (direction == TrimDirection.Both || direction == TrimDirection.Horizontal)
            {
                // When wrapping follows the control width, an int.MaxValue width prevents wrap
                // breaks, so the measured width is the text's natural width.
                r.Width = int.MaxValue;
            }
            else if (this.HasVerticalScrollbar)
            {
                // The vertical scrollbar must be taken into account.
                r.Width += SystemInformation.VerticalScrollBarWidth;
            }

            // The forced remeasure overwrites the cached size and textOffset with this trial
            // measurement.
            Size extent = calculateTextSize(r, true);

            // Adds back the four-border inset that GetPaintRectangle removed, for example 4 pixels
            // per axis with a 1x1 border.
            if (AllowFocus)
            {
                Size borderSize = SystemInformation.BorderSize;
                extent.Height += 4 * borderSize.Height;
                extent.Width += 4 * borderSize.Width;
            }
            return SizeFromClientSize(extent.Width, extent.Height);
        }

        internal Size SizeFromClientSize(int width, int height)
        {
            // AdjustWindowRectEx grows the client rectangle by the non-client area for the current
            // style and extended style, with no menu. For example, a 100x20 client with a 2-pixel
            // frame on every side returns 104x24.
            GaltaVan.WinInterop.V_RECT rect = new GaltaVan.WinInterop.V_RECT(0, 0, width, height);
            CreateParams cp = CreateParams;
            GaltaVan.WinInterop.User.UnsafeNativeMethods.AdjustWindowRectEx(ref rect, cp.Style, false, cp.ExStyle);
            
            return new Size(rect.right - rect.left, rect.bottom - rect.top);
        }

        #region Fields
        /// <summary>
        /// Translucent by default, matching the DefaultValue declared on Translucency.
        /// </summary>
        private Translucency m_Translucency = Translucency.Translucent;
        private TrimDirection autoTrimDirection = TrimDirection.None;
        /// <summary>
        /// Protected so derived classes can reach the same RichText; this control owns it and
        /// disposes it.
        /// </summary>
        protected RichText richText = new RichText();
        private int m_PageWidth = 0;
        private bool m_WordWrap = false;
        private bool m_allowFocus = false;

        /// <summary>
        /// GDI brush for the effective back colour; zero means it has not been created yet.
        /// </summary>
        private IntPtr hBkBrush = IntPtr.Zero;
        /// <summary>
        /// textSize and textOffset are valid only while hasTextSize is true, and resetTextSize
        /// clears that flag.
        /// </summary>
        private Size textSize;
        private bool hasTextSize;
        private Point textOffset;

        /// <summary>
        /// This control's own disposal flag, set early in Dispose and checked in OnParentChanged.
        /// </summary>
        private bool isDisposed;
        #endregion
    }
}
