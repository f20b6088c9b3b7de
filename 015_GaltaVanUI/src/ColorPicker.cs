/*
 * A drop-down color chooser. The closed control paints a swatch of the current color. Opening it
 * builds a popup with an 8-by-5 grid of preset colors, an optional transparent entry, and an
 * "Other..." button that opens a shared color dialog. Picking a grid box or confirming the dialog
 * goes through userSetColor, which stores the color, repaints and raises ColorChanged;
 * setSelectedColor and the Color property store the color without the event. The popup and grid
 * both report lost focus to a tracker given through SetFocusTracker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace GaltaVan.UI {
	public class ColorPicker : DropDownControl {
		private static Color C(int r,int g,int b){
			return Color.FromArgb(r,g,b);
		}

		/// <summary>
		/// Forty preset colors in row-major order, eight per row. createDropDown copies them out by
		/// index = row * 8 + column, so the length must equal COLORBOX_NUMCOLUMNS *
		/// COLORBOX_NUMROWS.
		/// </summary>
		private static Color[] colorValues = {
			C( 0, 0, 0), C(153, 51,  0), C( 51, 51, 0), C( 0,  51, 0), C( 0, 51,102), C( 0, 0,128), C( 51, 51,153), C( 51, 51, 51),
			C(128,  0, 0), C(255,102,  0), C(128,128, 0), C( 0, 128, 0), C( 0,128,128), C( 0, 0,255), C(102,102,153), C(128,128,128),
			C(255,  0, 0), C(255,153,  0), C(153,204, 0), C( 51, 153,102), C( 51,204,204), C(51,102,255), C(128, 0,128), C(153,153,153),
			C(255,  0,255), C(255,204,  0), C(255,255,0), C( 0, 255, 0), C( 0,255,255), C( 0,204,255), C(153, 51,102), C(192,192,192),
			C(255,153,204), C(255,204,153), C(255,255,153), C(204,255,204), C(204,255,255), C(153,204,255), C(204,153,255), C(255,255,255)
		};

		/// <summary>
		/// Builds a fresh popup on each call. With 14-pixel boxes and 2-pixel spacing the grid is
		/// 16*8 = 128 wide and 16*5 = 80 tall, or 96 with the transparent strip. The menu's inner
		/// size is then 132 by 80+4+21 = 105, widened by the 3D border on each side.
		/// </summary>
		protected Control createDropDown(){
			Color[,] colors = new Color[COLORBOX_NUMCOLUMNS, COLORBOX_NUMROWS];
			int index = 0;
			for(int row = 0; row < COLORBOX_NUMROWS; ++row){
				for( int col = 0; col < COLORBOX_NUMCOLUMNS; ++col){
					colors[col,row] = colorValues[index++];
				}
			}
			ColorBoxGrid colorGrid = new ColorBoxGrid(this, colors, m_enableTransparent);
			Size gridSize = colorGrid.Size;
			Rectangle gridBounds = new Rectangle( EDGE_MARGIN, EDGE_MARGIN, gridSize.Width, gridSize.Height);
			colorGrid.Bounds = gridBounds;

			MyMenu menu = new MyMenu(colorGrid);
			Size menuSize = new Size( gridSize.Width + 4, gridSize.Height + 4 + BUTTON_HEIGHT);
			Size border = SystemInformation.Border3DSize;
			menu.Size = new Size( menuSize.Width + 2* border.Width, menuSize.Height + 2*border.Height);

			Button b = new DropDownButton();
			// Places the button just below the grid: for an 80-pixel grid it starts at y = 82 and
			// is 132 - 2 = 130 wide.
			b.SetBounds(0, gridBounds.Height+EDGE_MARGIN, menuSize.Width-EDGE_MARGIN, BUTTON_HEIGHT);
			b.Text = "Other...";
			b.Click += new EventHandler(other_click);
			menu.Controls.Add(b);
			return menu;
		}

		/// <summary>
		/// Closes the popup before the modal dialog opens. Only an OK result applies the color and
		/// raises ColorChanged; Cancel leaves the current color as it was.
		/// </summary>
		private void other_click(object o, EventArgs e){
			dropDownDone();

			DialogResult dr = colorDialog.ShowDialog();
			if( dr == DialogResult.OK){
				Color c = colorDialog.Color;
				userSetColor(c);
			}
		}

		/// <summary>
		/// Popup container that holds the grid and the button and forwards its own focus loss to
		/// the tracker.
		/// </summary>
		private sealed class MyMenu : BorderedControl, ISingleClickDropDown, IFocusedDropDown {
			private ColorBoxGrid colorGrid;

			internal MyMenu( ColorPicker.ColorBoxGrid colorGrid){
				this.colorGrid = colorGrid;
				this.Controls.Add(colorGrid);
				BorderStyle = ControlBorderStyle.Raised;
			}

			/// <summary>
			/// Hands out the grid, not the menu itself, as the capture control.
			/// </summary>
			public Control GetCaptureControl(){
				return colorGrid;
			}
			IFocusTracker tracker = null;
			public void SetFocusTracker(IFocusTracker tracker){
				this.tracker = tracker;
			}

			/// <summary>
			/// The base handler runs first. WParam, the window receiving focus, then goes to the
			/// tracker. Nothing is forwarded until a tracker has been set.
			/// </summary>
			protected override void WndProc(ref System.Windows.Forms.Message msg){
				base.WndProc(ref msg);
				if(tracker != null){
					// WM_KILLFOCUS
					if(msg.Msg == 8){
						tracker.NewFocusWindow(msg.WParam);
					}
				}
			}
		}

		/// <summary>
		/// Owner-drawn grid that flattens the 2D color table into parallel arrays of colors,
		/// brushes and hit rectangles that share one index. indexCurrentBox is the hovered box, or
		/// -1 for none.
		/// </summary>
		private sealed class ColorBoxGrid : Control, IFocusedDropDown {
			ColorPicker outer;
			Color[] streamedColors;
			Brush[] streamedBrushes;
			Rectangle[] streamedRectangles;
			Brush backgroundBrush;
			int indexCurrentBox = -1;

			internal ColorBoxGrid( ColorPicker outer, Color[,] colors, bool includeTransparent){
				this.outer = outer;
				// When the transparent entry is on, it takes slot 0, so every palette index shifts
				// up by one.
				streamedColors = new Color[colors.GetLength(0) * colors.GetLength(1) + (includeTransparent ? 1 : 0)];
				streamedRectangles = new Rectangle[streamedColors.Length];
				int index = 0;
				int y = 0;
				if(includeTransparent){
					// The transparent strip spans a whole grid row: x = 7*16 = 112, so its width
					// is 112 + 14 = 126. The palette rows then start 16 pixels lower.
					int x = (colors.GetLength(0)-1) * (COLORBOX_SIZE + COLORBOX_SPACING);
					streamedColors[index] = Color.Transparent;
					streamedRectangles[index++] = new Rectangle( 0, 0, x + COLORBOX_SIZE, COLORBOX_SIZE);
					y += COLORBOX_SIZE + COLORBOX_SPACING;
				}
				for(int row = 0; row < colors.GetLength(1); ++row){
					for( int col = 0; col < colors.GetLength(0); ++col){
						streamedColors[index] = colors[col, row];
						int x = col * (COLORBOX_SIZE + COLORBOX_SPACING);
						streamedRectangles[index++] = new Rectangle( x, y, COLORBOX_SIZE, COLORBOX_SIZE);
					}
					y += COLORBOX_SIZE + COLORBOX_SPACING;
				}

				streamedBrushes = new Brush[streamedColors.Length];
				for(int i=0; i < streamedBrushes.Length; ++i){
					streamedBrushes[i] = new SolidBrush( streamedColors[i]);
				}
				backgroundBrush = SystemBrushes.Control;

				// Height is the y reached after the last row, trailing spacing included. Opaque
				// together with UserPaint stops the system from erasing the background, so OnPaint
				// fills it itself.
				Size = new Size( (COLORBOX_SIZE + COLORBOX_SPACING) * colors.GetLength(0), y);
				SetStyle( ControlStyles.UserPaint, true);
				SetStyle( ControlStyles.Opaque, true);
			}

			IFocusTracker tracker = null;
			public void SetFocusTracker(IFocusTracker tracker){
				this.tracker = tracker;
			}

			protected override void WndProc(ref System.Windows.Forms.Message msg){
				base.WndProc(ref msg);
				if(tracker != null){
					// WM_KILLFOCUS
					if(msg.Msg == 8){
						tracker.NewFocusWindow(msg.WParam);
					}
				}
			}


			protected override void OnPaint( PaintEventArgs e){
				Graphics g = e.Graphics;

				// Only the clip rectangle is filled with the background color; the boxes are then
				// drawn in full on top.
				Rectangle bounds = e.ClipRectangle;
				g.FillRectangle( backgroundBrush, bounds);

				for( int i = 0; i < streamedRectangles.Length; ++i){
					Rectangle r = streamedRectangles[i];
					Brush b = streamedBrushes[i];
					g.DrawRectangle(Pens.Black, r);
					// Color equality also compares the known-color identity. Only
					// Color.Transparent itself takes this branch, drawn as white with an X.
					if( streamedColors[i] == Color.Transparent){
						g.FillRectangle( Brushes.White, r);
						g.DrawLine( Pens.Black, r.Left, r.Top, r.Right, r.Bottom);
						g.DrawLine( Pens.Black, r.Left, r.Bottom, r.Right, r.Top);
					}
					else {
						g.FillRectangle( b, r);
					}
				}

				if( indexCurrentBox >= 0){
					Rectangle r = streamedRectangles[indexCurrentBox];
					Color c = streamedColors[indexCurrentBox];
					// Picks the highlight pen by brightness. A box of (200,200,200) averages 200
					// and gets a black inner frame; one of (30,30,60) averages 40 and gets white.
					int averageColor = (c.R + c.G + c.B) / 3;
					Pen p = (averageColor < 128) ? Pens.White : Pens.Black;
					g.DrawRectangle( p, r.Left + 1, r.Top + 1, r.Width - 2, r.Height - 2);
				}

			}

			/// <summary>
			/// Returns the first box whose edges contain the point, with Right and Bottom included,
			/// or -1. Each box answers for 15 pixels, e.g. x 0..14 for column 0, so x = 15 lies in
			/// the gap and yields -1.
			/// </summary>
			private int findBox(int xHit, int yHit){
				for(int i = 0; i < streamedRectangles.Length; ++i){
					Rectangle r = streamedRectangles[i];
					if( xHit >= r.Left && xHit <= r.Right && yHit >= r.Top && yHit <= r.Bottom){
						return i;
					}
				}
				return -1;
			}

			protected void invalidateBox(int index){
				Rectangle bounds = streamedRectangles[index];
				Invalidate( bounds);
			}
			/// <summary>
			/// Repaints only the old and the new hovered box. It does nothing while the index is
			/// unchanged, so moves within one box cause no repaint.
			/// </summary>
			protected void setCurrentBox( int indexBox){
				if( indexCurrentBox != indexBox){
					if( indexCurrentBox >= 0){
						invalidateBox(indexCurrentBox);
					}
					indexCurrentBox = indexBox;
					if( indexCurrentBox >= 0){
						invalidateBox(indexCurrentBox);
					}
				}
			}

			protected override void OnMouseMove( MouseEventArgs e){
				base.OnMouseMove(e);
				int index = findBox(e.X, e.Y);
				setCurrentBox(index);
			}

			/// <summary>
			/// A left release over a box applies its color, which is Color.Transparent for the
			/// extra entry, and raises ColorChanged before closing the popup. A release over a gap
			/// leaves the popup open.
			/// </summary>
			protected override void OnMouseUp(MouseEventArgs e){
				base.OnMouseUp(e);
				if(e.Button == MouseButtons.Left){
					int index = findBox(e.X, e.Y);
					if( index >= 0){
						Color c = streamedColors[index];
						outer.userSetColor(c);
						outer.dropDownDone();
					}
				}
			}

			protected override void OnMouseDown(MouseEventArgs e){
				base.OnMouseDown(e);

			}
		}
		private const int COLORBOX_SIZE = 14;
		private const int COLORBOX_SPACING = 2;
		private const int COLORBOX_NUMROWS = 5;
		private const int COLORBOX_NUMCOLUMNS = 8;

		private const int EDGE_MARGIN = 2;

		private const int BUTTON_HEIGHT = 21;

		/// <summary>
		/// One dialog instance is shared by every ColorPicker.
		/// </summary>
		private static ColorDialog colorDialog = new ColorDialog();

		/// <summary>
		/// Starts red. currentBrush is rebuilt from m_color on every change so drawSelected can
		/// paint with it directly.
		/// </summary>
		private Color m_color = Color.Red;
		private Brush currentBrush;

		private bool m_undefined = false;
		private bool m_enableTransparent = false;
		public event EventHandler ColorChanged;

		public ColorPicker(){
			currentBrush = new SolidBrush(m_color);
			Size = new Size( 82, BUTTON_HEIGHT);
			setInnerMargin( 2);
		}

		/// <summary>
		/// Shared path for code and user changes: stores the color, clears the undefined flag and
		/// repaints.
		/// </summary>
		private void doSetColor( System.Drawing.Color color){
			m_color = color;
			m_undefined = false;
			currentBrush = new SolidBrush( m_color);
			Invalidate();
		}

		public void setSelectedColor(System.Drawing.Color color){
			doSetColor(color);
		}

		/// <summary>
		/// Differs from setSelectedColor only by raising ColorChanged.
		/// </summary>
		private void userSetColor(System.Drawing.Color color){
			doSetColor( color);
			OnColorChanged( EventArgs.Empty);
		}
		
		protected override void drawSelected(Graphics g, Rectangle rectangle, Color textColor, Color backColor, bool drawFocused, bool disabled){
			// A disabled control shows a plain control-colored area instead of the swatch.
			if(disabled){
				g.FillRectangle( SystemBrushes.Control, rectangle);
                return;
			}
			
            bool isTransparent = m_color == Color.Transparent;
			if(isTransparent){
				backColor = System.Drawing.Color.White;
			}
			g.FillRectangle(currentBrush, rectangle);

			if(drawFocused){
                g.DrawRectangle(Pens.Black, rectangle);

				// Make average color, draw a contrasting rectangle
				int averageColor = ( m_color.R + m_color.G + m_color.B) / 3;
				// The white inner frame is added only for dark colors. (40,40,40) averages 40 and
				// gets one; (100,100,100) averages 100 and keeps only the black outline.
				if(averageColor < 64){
					g.DrawRectangle( Pens.White, rectangle.X+1, rectangle.Y+1, rectangle.Width-2, rectangle.Height-2);
				}
			}

			// A transparent color is shown as an X across the swatch.
			if(m_color == Color.Transparent){
				g.DrawLine( Pens.Black, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
				g.DrawLine( Pens.Black, rectangle.Left, rectangle.Bottom, rectangle.Right, rectangle.Top);
			}
		}

        /// <summary>
        /// Setting Color goes through setSelectedColor, so it repaints but does not raise
        /// ColorChanged.
        /// </summary>
        public virtual System.Drawing.Color Color{
			get{
				return m_color;
			}
			set{
				lock(this){
					this.setSelectedColor(value);
				}
			}
		}

		[DefaultValue(false)]
		public virtual bool Undefined{
			get{ return m_undefined; }
			set{
				if(m_undefined != value){
					m_undefined = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Only createDropDown reads this, so a change affects the next popup, not one that is
		/// already open.
		/// </summary>
		[DefaultValue(false)]
		public virtual bool EnableTransparent{
			get{ return m_enableTransparent; }
			set{
				if(m_enableTransparent != value){
					m_enableTransparent = value;
					this.Invalidate();
				}
			}
		}

		protected virtual void OnColorChanged(EventArgs e){
			if(ColorChanged != null){
				ColorChanged(this, e);
			}
		}

		/// <summary>
		/// Each call builds a new menu and grid through createDropDown.
		/// </summary>
		protected override Control getDropDownControl(){
			return createDropDown();
		}
	}
}
