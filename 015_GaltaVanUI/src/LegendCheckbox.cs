/*
 * Paints a legend strip of one or more coloured line segments on its left, hosts a child CheckBox
 * to the right of it, and can show a drop-down arrow at its right edge that opens a context menu.
 * The child's Click and CheckedChanged are raised again as this control's own events, and Text and
 * Checked pass straight through to the child. updateCheckBoxSize places the child whenever the
 * size, legend width or menu changes, while trim works the other way and sizes the outer control
 * around the child. The mouse handlers and OnPaint share two flags that decide when the arrow gets
 * a 3D border.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using GaltaVan.Diagnostics;

#endregion

namespace GaltaVan.UI
{
	
	
	/// <summary>
	/// Summary description for LegendCheckbox.
	/// </summary>
	public class LegendCheckbox : System.Windows.Forms.Control, GaltaVan.UI.ITrimmableControl
	{
		/// <summary>
		/// Shared by every instance and made transparent once, in the static constructor.
		/// </summary>
		static readonly Bitmap dnArrowBitmap = global::GaltaVan.UI.Properties.Resources.dnarrow;

		/// <summary>
		/// The arrow's size reserves space in the layout, sets the hit-test zone and places the
		/// bitmap when painting.
		/// </summary>
		static readonly Size dnArrowSize = dnArrowBitmap.Size;
		
		private System.Windows.Forms.ContextMenu
			m_DropDownMenu = null;
		
		/// <summary>
		/// Starts as one red colour. The LegendColors setter can replace it with an empty array,
		/// and then the paint loop draws nothing.
		/// </summary>
		private Color[]
			m_legendColors = new Color[] { Color.Red };
		private int
			m_legendWidth = 16;

		protected System.Windows.Forms.CheckBox
			checkbox = new CheckBox();

		static LegendCheckbox() 
		{
			dnArrowBitmap.MakeTransparent();
		}
		
		
		
		public LegendCheckbox()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			
			checkbox.FlatStyle = FlatStyle.Standard;
			Size = new Size(100,20);

			
			checkbox.Click += new EventHandler(checkbox_click);
			checkbox.CheckedChanged += new EventHandler(checkbox_CheckedChanged);
			
			Controls.Add(checkbox);
		}

		protected void updateCheckBoxSize()
		{
			if(m_DropDownMenu == null)
			{
				// Without a menu, the checkbox fills everything right of the legend. For example,
				// a control 100 wide with a legend width of 16 places the child at (16,0) with a
				// width of 84.
				checkbox.Location = new Point(m_legendWidth,0);
				checkbox.Size = new Size(Width-m_legendWidth,Height);
			}
			else
			{
				// With a menu, the child is inset 1 px on every side for the 3D border and also
				// leaves room for the arrow. For a width of 100, a legend of 16 and an arrow width
				// a, the child starts at x 17 and is 82 - a wide.
				checkbox.Bounds = new Rectangle(
					1+m_legendWidth, 1, Width-2-dnArrowSize.Width - m_legendWidth, Height-2);
			}
		}

		#region Event Handling
		private System.EventHandler
			m_EventLegendChange;

		/// <include file='doc_Legend.xml' path='//Category[@name="Action"]/Event[@name="LegendChange"]/*'/>
		[Category("Action") ]
		public event EventHandler LegendChange
		{ 
			// Handlers are kept in a private delegate field, which OnLegendChange invokes.
			add { m_EventLegendChange = (System.EventHandler) Delegate.Combine(m_EventLegendChange, value); } 
			remove { m_EventLegendChange = (System.EventHandler) Delegate.Remove(m_EventLegendChange, value); } 
		}

		private System.EventHandler
			m_EventCheckedChanged;

		/// <include file='doc_Legend.xml' path='//Category[@name="Action"]/Event[@name="CheckedChanged"]/*'/>
		[Category("Action") ]
		public event EventHandler CheckedChanged
		{ 
			add { m_EventCheckedChanged = (System.EventHandler) Delegate.Combine(m_EventCheckedChanged, value); } 
			remove { m_EventCheckedChanged = (System.EventHandler) Delegate.Remove(m_EventCheckedChanged, value); } 
		}
		#endregion
		#region Properties

		[Description("Indicates whether checkbox is checked"), Category("Data")]
		public bool Checked
		{
			get
			{
				return checkbox.Checked;
			}
			set
			{
				checkbox.Checked = value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Raised by both colour setters before they repaint.
		/// </summary>
		protected void OnLegendChange(EventArgs _event)
		{ 
			if (this.m_EventLegendChange != null)
				m_EventLegendChange(this, _event);
		}

		protected override void OnClick(EventArgs _event)
		{
			base.OnClick(_event);
		}

		protected virtual void OnCheckedChanged(EventArgs e)
		{
			if (this.m_EventCheckedChanged != null)
				m_EventCheckedChanged(this, e);
		}

		/// <include file='doc_Legend.xml' path='//Category[@name="Appearance"]/Property[@name="LegendColor"]/*'/>
		[Category("Appearance") ]
		[Description("The legend color.")]
		[ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
		public Color LegendColor
		{
			// Returns only the first colour. If LegendColors was set to null or to an empty array,
			// there is no element to index.
			get { return m_legendColors[0]; }
			set 
			{
				// Replaces the whole array, so any extra colours set through LegendColors are
				// lost.
				this.m_legendColors = new Color[] { value };
				OnLegendChange(EventArgs.Empty);
				Invalidate();
			}
		}
		
		
		/// <include file='doc_Legend.xml' path='//Category[@name="Appearance"]/Property[@name="LegendColors"]/*'/>
		[Category("Appearance") ]
		[Description("The legend colors.")]
		public Color[] LegendColors
		{
			get { return m_legendColors; }
			set 
			{
				// A null value is stored as an empty array.
				if(value == null)
					m_legendColors = new Color[0];
				else
					m_legendColors = value;

				OnLegendChange(EventArgs.Empty);

				Invalidate();
			}
		}

		
		/// <include file='doc_Legend.xml' path='//Category[@name="Behavior"]/Property[@name="DropDownMenu"]/*'/>
		[ DefaultValue(null) ]
		[Category("Behavior")]
		public ContextMenu DropDownMenu 
		{
			get { return m_DropDownMenu; }
			set 
			{
				// Setting or clearing the menu reserves or releases the arrow space, so the child
				// is laid out again.
				m_DropDownMenu = value;
				updateCheckBoxSize();
				Invalidate();
			}
		}
		

		
		[Category("Appearance"), ]
		[Description("Width of the legend symbol in pixels")]
		[DefaultValue(16)]
		public int LegendWidth
		{
			get { return m_legendWidth; }
			set 
			{
				m_legendWidth = value;
				updateCheckBoxSize();
				Invalidate();
			}
		}
		


		/// <summary>
		/// Set by OnMouseMove and cleared by OnMouseLeave. It decides whether the raised border is
		/// drawn and whether a left click opens the menu.
		/// </summary>
		bool mouseOverDropArrow = false;

		/// <summary>
		/// True only for the duration of the Show call in OnMouseDown, so a repaint in that window
		/// draws a sunken border.
		/// </summary>
		bool showingMenu = false;

		
		public override string Text
		{
			get
			{
				return checkbox.Text;
			}
			set
			{
				checkbox.Text = value;
			}
		}


		/// <summary>
		/// Once ControlTrimmer has resized the child, the outer size is built back up from it using
		/// the same insets as updateCheckBoxSize. For example, a 60×17 child with a legend of 16
		/// and no menu gives 76×17. Size is assigned only when it differs, and the resulting
		/// OnResize lays out the child again.
		/// </summary>
		public void trim()
		{
			ControlTrimmer.trim(checkbox);
			Size oldSize = checkbox.Size;
			oldSize.Width += m_legendWidth;
			if(m_DropDownMenu != null)
			{
				oldSize.Width += 2 + dnArrowSize.Width;
				oldSize.Height += 2;
			}

			Size thisSize = this.Size;
			if(!thisSize.Equals(oldSize))
				this.Size = oldSize;
		}


		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if( mouseOverDropArrow )
			{
				mouseOverDropArrow = false;
				Invalidate();
			}
		}

		protected override void OnMouseMove(MouseEventArgs me)
		{
			base.OnMouseMove(me);
			if(m_DropDownMenu!=null)
			{
				int width = Width;
				// The zone starts at the same x where OnPaint draws the bitmap. Invalidate runs
				// only when the state flips, not on every move.
				bool overDropArrow =
					me.X >= width - 1 - dnArrowSize.Width;
				if( overDropArrow != mouseOverDropArrow )
				{
					mouseOverDropArrow = overDropArrow;
					Invalidate();
				}
			}

		}


		protected override void OnMouseDown(MouseEventArgs me)
		{
			base.OnMouseDown(me);

			if( me.Button == MouseButtons.Left && mouseOverDropArrow )
			{
				showingMenu = true;
				Invalidate();
				// The menu opens below the control at its left edge. Invalidate is called before
				// and after Show so the border is shown sunken and then restored.
				m_DropDownMenu.Show(this, new Point(0,Height));
				showingMenu = false;
				Invalidate();
			}

		}


		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			// Focus is passed to the child, since it is the part that handles checking.
			checkbox.Focus();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			Graphics g = e.Graphics;
			int width = Width;
			int height = Height;

			if(m_legendColors!=null)
			{
				float relPos = 0;
				// Each colour gets an equal share of the legend width. With a width of 16 and 3
				// colours, relDiff is about 5.33 and the rounded segments run 0–5, 5–11 and 11–16,
				// each a 3 px line just above the vertical middle.
				float relDiff = (float)m_legendWidth/(float)m_legendColors.Length;

				for(int i=0;i<m_legendColors.Length;i++)
				{
					using(Pen p = new Pen(m_legendColors[i],3))
					{
						g.DrawLine(p, 
							(float)Math.Round(relPos), height/2 - 1, (float)Math.Round(relPos+relDiff),height/2 - 1);
					}
					
					relPos += relDiff;
				}
			}
			if(m_DropDownMenu!=null)
			{
				if( mouseOverDropArrow || showingMenu)
				{	
					// The border covers the whole control, but only while the pointer is over the
					// arrow or the menu is showing.
					ControlPaint.DrawBorder3D(g,0,0,width,height,
						showingMenu ? Border3DStyle.SunkenOuter : Border3DStyle.RaisedInner );
				}

				// Drawn 1 px from the right edge and centred vertically.
				g.DrawImage(dnArrowBitmap, width-dnArrowSize.Width-1, (height-dnArrowSize.Height)/2);
			}
		}


		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Keeps the child's bounds in step with the new size.
			updateCheckBoxSize();
		}

		#endregion
		#region Event handlers and dispatchers
		private void checkbox_click(object sender, EventArgs e)
		{
			// The child's click is routed through this control's OnClick, so subscribers to this
			// control's Click see it.
			OnClick(e);
		}
		
		private void checkbox_CheckedChanged(object sender, EventArgs e)
		{
			OnCheckedChanged( e );
		}
		#endregion

	}
}
