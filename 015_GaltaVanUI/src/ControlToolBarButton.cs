/*
 * Each ControlToolBarButton is built from layers: a ButtonPanel draws border, images and caption
 * and hosts a contents panel, and a transparent control on top takes the mouse, keeping the outer
 * button's mousePressed and mouseOver flags, forwarding clicks to a parent ControlToolBar and
 * starting a drag of the whole button. A button is either open, with a caption band above a
 * contents area, or minimized, showing only caption and image. updateControlBounds sizes the
 * button and places its layers from cached caption height, contents size and minimized image size;
 * setters clear the matching cache and call it. ButtonContentsSize falls back from the button's
 * own value to the toolbar's, then to the default constants.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GaltaVan.UI
{
	/// <summary>
	/// Summary description for ControlToolBarButton.
	/// </summary>
	public class ControlToolBarButton : System.Windows.Forms.Control
	{
		/// <summary>
		/// Invisible control covering the button (only the caption band when open) that catches the mouse; the ButtonPanel
		/// below it does the drawing.
		/// </summary>
		private sealed class TransparentButton : System.Windows.Forms.Control
		{
			private ControlToolBarButton outer;

			private int lastMouseClickX;
			private int lastMouseClickY;

			internal TransparentButton(ControlToolBarButton outer)
			{
				this.outer = outer;
				// No background erase; together with the transparent window style, the panel
				// beneath shows through.
				SetStyle(ControlStyles.Opaque, true);
				// The base class will not raise Click by itself; OnMouseUp raises it only when the
				// release ends a press that is still over the control.
				SetStyle(ControlStyles.StandardClick, false);
			}

			protected override void OnMouseDown(MouseEventArgs me)
			{
				base.OnMouseDown (me);
				if(me.Button == MouseButtons.Left)
				{
					// Only the left button starts a press; other buttons just trigger a repaint.
					outer.mousePressed = true;
					outer.mouseOver = true;
					lastMouseClickX = me.X;
					lastMouseClickY = me.Y;
				}

				outer.buttonPanel.Invalidate(); // draw the button the new way
			}

			protected override void OnMouseUp(MouseEventArgs me)
			{
				base.OnMouseUp (me);
				bool doClick = false;
				if(me.Button == MouseButtons.Left)
				{
					// Releasing after dragging off the control clears the press without clicking.
					doClick = outer.mousePressed && outer.mouseOver;
					outer.mousePressed = false;
				}

				outer.buttonPanel.Invalidate(); // draw the button the new way

				if(doClick)
				{
					OnClick(EventArgs.Empty);
				}
			}

			protected override void OnClick(EventArgs e)
			{
				base.OnClick (e);
				// Base OnClick also raises this control's Click, which button_click forwards to
				// the outer button's Click; the toolbar event fires only when the parent is a
				// ControlToolBar.
				Control parent = outer.Parent;
				if(parent is ControlToolBar)
					((ControlToolBar) parent).buttonClicked(outer);
			}

			protected override void OnMouseMove(MouseEventArgs me)
			{
				base.OnMouseMove (me);
				// Hover is recomputed from the client rectangle because moves keep arriving while
				// the mouse is captured after a press, even outside the control.
				bool p = this.ClientRectangle.Contains(me.X, me.Y);
				if(p != outer.mouseOver)
				{
					outer.mouseOver = p;
					outer.buttonPanel.Invalidate(); // draw the button the new way
				}

				// Drag threshold is a Manhattan distance over 2 pixels from the press point:
				// moving 2 right and 1 down gives 3 and starts a drag. DoDragDrop returns only
				// when the drag ends, and the press is then cleared so the later mouse-up does not
				// click.
				if(outer.mousePressed && System.Math.Abs(me.X - lastMouseClickX) +
					System.Math.Abs(me.Y - lastMouseClickY) > 2)
				{
					// Start a drag drop.
					outer.DoDragDrop(outer, DragDropEffects.Move);
					outer.mousePressed = false;
					outer.buttonPanel.Invalidate(); // draw the button the new way
				}
			}

			protected override void OnMouseEnter(EventArgs e)
			{
				base.OnMouseEnter (e);

				outer.mouseOver = true;
				outer.buttonPanel.Invalidate(); // draw the button the new way
			}

			protected override void OnMouseLeave(EventArgs e)
			{
				base.OnMouseLeave (e);

				outer.mouseOver = false;
				outer.buttonPanel.Invalidate(); // draw the button the new way
			}

			protected override void OnPaint(PaintEventArgs pe)
			{
				// Do nothing, since the button panel is drawn instead
			}

			protected override void OnGiveFeedback(GiveFeedbackEventArgs gfe)
			{
				base.OnGiveFeedback (gfe);
				gfe.UseDefaultCursors = true;
			}

			protected override CreateParams CreateParams 
			{
				get 
				{
					CreateParams cp = base.CreateParams;
					cp.ExStyle |= 0x20; // WS_EX_TRANSPARENT
					return cp;
				}
			}
		}

		private sealed class OverlayImageControl : System.Windows.Forms.Control
		{
			private System.Drawing.Image image;

			protected override void OnPaint(PaintEventArgs pe)
			{
				if(image != null)
				{
					// Drawn at (1,1) to stay inside the one-pixel border.
					pe.Graphics.DrawImage(image, 1, 1);
				}
			}

			protected override CreateParams CreateParams 
			{
				get 
				{
					CreateParams cp = base.CreateParams;
					cp.Style |= 0x00800000; // WS_BORDER
					return cp;
				}
			}

			protected override void OnHandleCreated(EventArgs e)
			{
				base.OnHandleCreated (e);
			}
		}

		/// <summary>
		/// Painting surface of the button; it never handles input itself.
		/// </summary>
		internal sealed class ButtonPanel : System.Windows.Forms.Control
		{
			private ControlToolBarButton outer;

			internal ButtonPanel(ControlToolBarButton outer)
			{
				this.outer = outer;
			}

			protected override CreateParams CreateParams 
			{
				get 
				{
					return base.CreateParams;
				}
			}

			protected override void OnPaint(PaintEventArgs pe)
			{
				int captionHeight = outer.getCaptionHeight();

				Graphics g = pe.Graphics;


				// When open, a separator line is drawn just below the caption band at 2 +
				// captionHeight + 1.
				if(!(outer.Minimized))
				{	// Draw ButtonPanel
					//Draw caption area
					int captionAreaTop = 2 + captionHeight + 1;

					g.DrawLine(new Pen(SystemColors.Control),
						0,captionAreaTop, Width,captionAreaTop);
				}

				// Draw border
				outer.drawBorder(g);
				
				// Now, draw glyphs!
				int minimizedImageHeight = 0;
				int minimizedImageWidth = 0;
				if(outer.getMinimizedImage() != null)
				{
					Size minimizedImageSize = outer.getMinimizedImage().Size;
					minimizedImageWidth = minimizedImageSize.Width;
					minimizedImageHeight = minimizedImageSize.Height;
				}

				// Draw overlay image
				int overlayImageHeight = 0;
				if(outer.getSmallOverlayImage() != null)
				{
					Size smallOverlayImageSize = outer.getSmallOverlayImage().Size;
					int smallOverlayImageWidth = smallOverlayImageSize.Width;
					overlayImageHeight = smallOverlayImageSize.Height;
				}

				// Centres the image vertically in the caption band: caption 16 and image 12 give 2
				// + 2 = 4. The small overlay is drawn at the same x with its bottom aligned to the
				// image's bottom.
				int imageTopOffset = 2 + (captionHeight - minimizedImageHeight) / 2;

				// Draw the logo
				if(outer.getMinimizedImage() != null)
					g.DrawImage(outer.getMinimizedImage(), 4, imageTopOffset);

				// Draw the overlay image
				if(outer.getSmallOverlayImage() != null)
					g.DrawImage(outer.getSmallOverlayImage(),
						4,
						imageTopOffset +  System.Math.Max(0, minimizedImageHeight - overlayImageHeight)
						);

				
				// Now, draw caption to the right of, and centered with respect to, the image!
				int textWidth = Width - (4 + 6) - minimizedImageWidth;
				// Text gets the panel width minus 10 pixels of padding minus the image width and
				// starts 6 pixels right of the image's width; a 133-pixel panel with a 16-pixel
				// image leaves 107 pixels starting at x 22, trimmed with an ellipsis.
				Size textSize = pe.Graphics.MeasureString(outer.Text, outer.getCaptionFont(), textWidth).ToSize();
				// Centred in the caption band, clamped so text taller than the band starts at its
				// top.
				int textTopOffset = 2 + System.Math.Max(0, (captionHeight - textSize.Height) / 2);
				StringFormat stringFormat = new StringFormat();
				stringFormat.Trimming = StringTrimming.EllipsisCharacter;

				RectangleF bounds = new RectangleF(
					(float)(6) + minimizedImageWidth,
					(float)textTopOffset,
					(float)textWidth,
					(float)(captionHeight));

				if(outer.Enabled)
					g.DrawString(outer.Text, outer.getCaptionFont(), new SolidBrush(outer.ForeColor), bounds, stringFormat);
				else
					ControlPaint.DrawStringDisabled(g, outer.Text, outer.getCaptionFont(), outer.ForeColor, bounds, stringFormat);


			}
		} // ButtonPanel

		private TransparentButton button;
		internal ButtonPanel buttonPanel; // basically it should be private, but that makes no sense.
        /// <summary>
        /// Panel inside ButtonPanel that holds the hosted contents control; updateControlBounds
        /// shows, hides and places it.
        /// </summary>
        public System.Windows.Forms.Control contents;

		/// <summary>
		/// Bold copy of Font, created on first use and reused afterwards.
		/// </summary>
		private System.Drawing.Font captionFont = null;

		private Size m_ButtonContentsSize;
		/// <summary>
		/// Set once ButtonContentsSize is assigned; until then the size is inherited.
		/// </summary>
		private bool hasButtonContentsSize = false;

		private bool m_Minimized = false;

		private Image minimizedImage = null;
		private System.Windows.Forms.Control contentsControl = null;
		private Size minimizedImageSize = new Size(0,0);
		/// <summary>
		/// Cache flag for minimizedImageSize, cleared whenever the image or the minimized state
		/// changes.
		/// </summary>
		private bool hasMinimizedImageSize = false;
		private OverlayImageControl overlayImageControl = null;
		private Image smallOverlayImage = null;
		/// <summary>
		/// Caller-supplied object held for setData/getData; the button never reads it.
		/// </summary>
		private object data = null;
		private bool m_Pushed = false;
		/// <summary>
		/// Written by the transparent overlay and read by drawBorder to choose border colours and
		/// the pressed offset.
		/// </summary>
		internal bool mousePressed = false;
		internal bool mouseOver = false;
		private Size captionSize = new Size(0,0);
		/// <summary>
		/// Cache flag for captionSize, cleared by text changes and by updateControlBounds.
		/// </summary>
		private bool hasCaptionSize = false;

		/// <summary>
		/// Offset in click rendering
		/// </summary>
		int currOffset;

		/// <summary>
		/// The overlay is added before the panel so it sits on top in z-order and receives mouse
		/// input first.
		/// </summary>
		public ControlToolBarButton()
		{
			button = new TransparentButton(this);
			buttonPanel = new ButtonPanel(this);

			contents = new Panel();
			buttonPanel.Controls.Add(contents);

			button.Click += new EventHandler(button_click);
			Controls.Add(button);
			Controls.Add(buttonPanel);

			// The parenting control, i.e. ControlToolBar must be seen as a container.
			SetStyle(ControlStyles.ContainerControl, true);
		}

		/// <summary>
		/// Minimizing disposes the hosted contents through ContentsControl = null; that setter sets
		/// Minimized to true again, which does nothing because the value already matches.
		/// </summary>
		[Category("Appearance"), Description("Indicates whether this button is minized"), DefaultValue(false)]
		public bool Minimized
		{
			get { return m_Minimized; }
			set 
			{
				if(m_Minimized != value)
				{
					this.m_Minimized = value;
					this.hasMinimizedImageSize = false;

					if(m_Minimized)
					{
						ContentsControl = null;
					}
					updateControlBounds();
				}
			}
		}

		public System.Windows.Forms.Control ContentsControl
		{ 
			get 
			{
				return contentsControl;
			} 
			// The button owns the hosted control: a replaced control is unhooked and disposed.
			// Assigning a control un-minimizes the button and null minimizes it, and either path
			// ends in updateControlBounds; assigning the current control does nothing.
			set 
			{
				if(contentsControl != value)
				{
					SetFilledContentsControl(value);

					if(contentsControl != null)
					{
						contentsControl.SizeChanged -= new EventHandler(contentsControl_SizeChanged);
						contentsControl.Dispose();
					}

					contentsControl = value;

					if(contentsControl != null)
						contentsControl.SizeChanged += new EventHandler(contentsControl_SizeChanged);
					Minimized = (value == null);
				}
			}
		}

		[Category("Appearance")]
		public Size ButtonContentsSize 
		{
			// An own size wins, then the toolbar's shared size, then the default constants.
			get
			{
				if(hasButtonContentsSize)
					return m_ButtonContentsSize;

				if(Parent is ControlToolBar)
				{
					return ((ControlToolBar) Parent).ButtonContentsSize;
				}
				else
					return new Size(ControlToolBar.DEFAULT_BUTTON_WIDTH, ControlToolBar.DEFAULT_BUTTON_HEIGHT);
			}

			set 
			{	
				// Once set, the size stays pinned; nothing in the class clears
				// hasButtonContentsSize, so later toolbar size changes no longer apply.
				m_ButtonContentsSize = value;
				hasButtonContentsSize = true;
				updateControlBounds();
			}
		}

		public bool ShouldSerializeButtonContentsSize()
		{
            return this.hasButtonContentsSize;
		}

		/// <summary>
		/// Children are disposed from the last index down because disposing a child removes it from
		/// the collection, which would shift forward indexes.
		/// </summary>
		private void SetFilledContentsControl(System.Windows.Forms.Control control)
		{
			// Delete previous contents controls
			for(int i = contents.Controls.Count; --i >= 0;)
			{
				Control control2 = contents.Controls[i];
				control2.Dispose();
			}

			if(control != null)
			{
				// A Form can be parented only with TopLevel off; the client size is saved and
				// restored so removing the border does not shrink the content.
				if(control is Form)
				{
					Form form = (Form) control;
					form.TopLevel = false;
					System.Drawing.Size oldSize = form.ClientSize;
					form.FormBorderStyle = FormBorderStyle.None;
					form.ClientSize = oldSize;
				}

				control.BackColor = SystemColors.ControlDark;
				control.Dock = DockStyle.Fill;
				ButtonContentsSize = control.Size; //Updates control bounds as well

				contents.Controls.Add(control);

				// Forms start hidden, so the hosted control is shown explicitly.
				control.Visible = true;
			}
		}

		public void setSmallOverlayImage(Image image)
		{
			// Acts only when a different image reference is given; it then refreshes the bounds
			// and repaints.
			if(smallOverlayImage != image)
			{
				smallOverlayImage = image;
				this.hasMinimizedImageSize = false;
				updateControlBounds();
				buttonPanel.Invalidate();
			}
		}

		public Image getSmallOverlayImage()
		{
			return smallOverlayImage;
		}

		public void setLargeOverlayImage(Image image)
		{
			overlayImageControl = null;
		}

		/// <summary>
		/// Always recomputes bounds, even when the same image is passed again.
		/// </summary>
		public void setMinimizedImage(Image image)
		{
			this.minimizedImage = image;
			this.hasMinimizedImageSize = false;
			this.updateControlBounds();
		}

		public Image getMinimizedImage()
		{
			return minimizedImage;
		}

		public void setData(object data)
		{
			this.data = data;
		}

		public object getData()
		{
			return data;
		}

		[Category("Appearance"), Description("Indicates whether this button is pushed"), DefaultValue(false)]
		public bool Pushed
		{
			get 
			{
				return m_Pushed;
			}
			set 
			{
				// A pushed button draws sunken and its contents shift one pixel, through
				// drawBorder.
				if(m_Pushed != value)
				{
					m_Pushed = value;
					contents.BackColor = BackColor;
					contents.ForeColor = ForeColor;
					buttonPanel.Invalidate();
				}
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged (e);
			// Only the cache is cleared; relayout of the parent refetches the caption height while
			// placing buttons.
			hasCaptionSize = false;

			Control tl = Parent;
			// Skipped before the handle exists, since the toolbar lays out again when its handle
			// is created.
			if(IsHandleCreated && tl is ControlToolBar)
			{
				Parent.PerformLayout();
				buttonPanel.Invalidate();
			}
		}

		private Size getMinimizedImageSize()
		{
            if (!this.hasMinimizedImageSize)
			{
				if(minimizedImage != null)
					minimizedImageSize = minimizedImage.Size;
                else
					minimizedImageSize = new Size(0,0);
				
				hasMinimizedImageSize = true;
			}
			return minimizedImageSize;
		}

		private Font getCaptionFont()
		{
			if(captionFont == null)
			{
				captionFont = new Font(this.Font, FontStyle.Bold);
			}

			return captionFont;
		}

		/// <summary>
		/// Calculate the size of the caption. Uses lots of caching
		/// </summary>
		/// <returns>Caption size</returns>
		internal Size getCaptionSize()
		{
			// Measures on the screen's device context. Width comes from wrapping Text to the
			// button width, less the image width when minimized, but height is replaced by a fixed
			// measured value so it cannot depend on wrapping; otherwise width and height changes
			// could keep triggering each other's recalculation.
			if(!hasCaptionSize)
			{
				Graphics tempG = Graphics.FromHwnd(((IntPtr) 0));

				int maxWidth = this.Width;
				if(this.m_Minimized)
					maxWidth -= getMinimizedImageSize().Width;

				// To calc correct with of a single line text, use the same amount of free space
				// in the calculation
				int textHeight;
				SizeF dummySizeF = tempG.MeasureString("1\n2", getCaptionFont(), 1000);
				textHeight = (int) dummySizeF.Height;//Single line height

				captionSize = tempG.MeasureString(this.Text, getCaptionFont(), maxWidth).ToSize();

				// To avoid infinite loop, use the singel line text height as a max.
				captionSize.Height = textHeight;
				hasCaptionSize = true;
				tempG.Dispose();
			}
			return captionSize;
		}

		internal int getCaptionHeight()
		{			
			return getCaptionSize().Height;
		}

		/// <summary>
		/// Pressed-over or pushed draws sunken; Normal appearance, hover, or a press dragged
		/// outside draws raised; a flat idle button draws faint lines, or none when minimized. The
		/// inner ring is drawn only when open. It also updates currOffset and, when that changes,
		/// recomputes bounds, so contents move one pixel during a paint.
		/// </summary>
		private void drawBorder(Graphics g)
		{
			Color color;
			Color light;
			Color dark;
			Color lightlight;

			ToolBarAppearance appearance = 
				ToolBarAppearance.Flat; //Default ControlToolBarButton border

			Control parent = this.Parent;
			if(parent is ControlToolBar)
				appearance =
					((ControlToolBar)parent).Appearance; //Parent specifes different border

			Color actualControlDarkDark = System.Drawing.SystemColors.ControlDarkDark;
			Color actualControlLightLight = System.Drawing.SystemColors.ControlLightLight;
			Color actualControlDark = System.Drawing.SystemColors.ControlDark;
			Color actualControlLight = System.Drawing.SystemColors.ControlLight;
			
			// When the contents background is ControlDark, darker shades are used so the inner
			// border stays visible against it.
			if(this.contents.BackColor == System.Drawing.SystemColors.ControlDark)
			{
				//Invert colors for inner region:
				actualControlDark = System.Drawing.SystemColors.ControlDarkDark;
				actualControlDarkDark = System.Drawing.SystemColors.ControlDarkDark;
			}

			if(this.mouseOver && this.mousePressed || this.Pushed)
			{
				color = actualControlDarkDark;
				lightlight = actualControlLightLight;
				dark = actualControlDark;
				light = actualControlLight;
			}
			else if(appearance == ToolBarAppearance.Normal
				|| this.mousePressed && !this.mouseOver
				|| this.mouseOver && !this.mousePressed
				)
			{
				color = actualControlLightLight;
				lightlight = actualControlDarkDark;
				dark = actualControlLight;
				light = actualControlDark;
			}
			else  // Flat and not pressed
			{
				if(!Minimized)
				{
					color = actualControlLight;
					lightlight = actualControlDark;
				}
				else
				{
					//Hide borders on left, top, right and bottom in flat, minimized state
					color = lightlight = this.BackColor;
				}
				dark = light = this.BackColor;
			}


			int width = buttonPanel.Width;
			int height = buttonPanel.Height;

			// draw outer border lines along left and top edge
			using(Pen penColor = new Pen(color))
			{
				g.DrawLine(penColor, 0, 0, width - 1, 0);
				g.DrawLine(penColor, 0, 1, 0, height - 1);
			}

			// draw bottom line
			using(Pen penLightLight = new Pen(lightlight))
			{
				g.DrawLine(penLightLight, 0, height - 1, width, height - 1);
				// draw right line
				g.DrawLine(penLightLight, width - 1, 0, width - 1, height);
			}
    
			if(!Minimized)
			{
				// draw inner border lines along left and top edge
				using(Pen pen3 = new Pen(dark))
				{
					g.DrawLine(pen3, 1, 1, width - 2, 1);
					g.DrawLine(pen3, 1, 2, 1, height - 2);
				}

				// draw bottom line
				using(Pen pen4 = new Pen(light))
				{
					g.DrawLine(pen4, 1, height - 2, width - 1, height - 2);
					// draw right line
					g.DrawLine(pen4, width - 2, 1, width - 2,  height - 1);
				}
			}

			int newCurrOffset;

			if((Pushed || (mouseOver && mousePressed)))
			{
				newCurrOffset = 1;
			}
			else
			{
				newCurrOffset = 0;
			}

			// Bounds are recomputed only on a change, so a repaint without a state change does no
			// layout work.
			if(newCurrOffset != currOffset)
			{
				currOffset = newCurrOffset;
				updateControlBounds();
			}
		}

		/// <summary>
		/// Example with 128×128 contents and caption 16: width 128+4+1 = 133; open height
		/// 128+16+4+2+1 = 151, contents at (2,20), or (3,21) while pressed; minimized with a
		/// 16-pixel image, height is max(16,16)+4 = 20. Width is set before the caption is measured
		/// because measuring uses the current width.
		/// </summary>
		internal void updateControlBounds()
		{
			SuspendLayout();
			hasCaptionSize = false; //use new caption size if necessary
			Size contentsBounds = ButtonContentsSize;


			int width = contentsBounds.Width + 4
				+ 1; //Tweak 1 for borders
			Width = width; //DO NOT USE SetBounds WITH SPECIFIED WIDTH(may break layouting)
			int height;
			int captionHeight = getCaptionHeight();
			
			if(!m_Minimized)
			{
				height = contentsBounds.Height + captionHeight + 4 + 2
					+ 1; //Tweak 1 for borders
				contents.Visible = true;
				contents.SetBounds(2 + currOffset, 2 + currOffset + captionHeight + 2,
					contentsBounds.Width, contentsBounds.Height);
				if(overlayImageControl != null)
				{
					overlayImageControl.Visible = true;
					System.Drawing.Point o = new Point(2, height - captionHeight - overlayImageControl.Height - 2);
					overlayImageControl.Location = o;
					overlayImageControl.BringToFront();
				}
			}
			else
			{
				height = System.Math.Max(getMinimizedImageSize().Height,
					captionHeight) + 4;
				if(overlayImageControl != null)
					overlayImageControl.Visible = false;
				contents.Visible = false;
			}

			buttonPanel.SetBounds(0, 0, width, height);
			// The covering button spans the panel when minimized and only the caption band when
			// open, so the hosted contents receive their own mouse input.
			button.SetBounds(0, 0, width, m_Minimized ? height : 2 + captionHeight + 2);
			// The outer height is set last, after the children have their final bounds.
			Height = height;

			ResumeLayout();
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
		}

		/// <summary>
		/// Receives the overlay's Click so that the button's own Click event fires.
		/// </summary>
		void button_click(object source, EventArgs e)
		{
			OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			Graphics g = pe.Graphics;
			int captionHeight = this.getCaptionHeight();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed (e);
		}
		
		
		protected override CreateParams CreateParams 
		{
			get 
			{
				return base.CreateParams;
			}
		}
		
		/// <summary>
		/// Keeps standard drag cursors while this button is the drag source.
		/// </summary>
		protected override void OnGiveFeedback(GiveFeedbackEventArgs gfe)
		{
			base.OnGiveFeedback (gfe);
			gfe.UseDefaultCursors = true;
		}

		/// <summary>
		/// A resize of the hosted control becomes this button's own contents size, pinning it and
		/// recomputing bounds.
		/// </summary>
		private void contentsControl_SizeChanged(object sender, EventArgs e)
		{
			Size s = ((Control)sender).Size;
			this.ButtonContentsSize = s;
		}
	}
}
