/*
 * Lays out ControlToolBarButton children in rows or columns, can resize itself to fit them, tiles
 * an optional background bitmap, and lets buttons be reordered by dragging. Every child is treated
 * as a ControlToolBarButton and cast directly. Positioning runs only once a window handle exists,
 * so handle creation forces a relayout, and most layout-affecting setters call PerformLayout.
 * Buttons report clicks through buttonClicked, which raises ButtonClick. During a drag, OnDragOver
 * stores an insertion slot in moveBarPosition; OnDragDrop then moves the dragged button to that
 * slot and clears it.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

#endregion Using Directives

namespace GaltaVan.UI
{
	/// <summary>
	/// Summary description for ControlToolBar.
	/// </summary>
	public class ControlToolBar : Control, GaltaVan.UI.IScrollableOutlookPageChild
	{
		/// <summary>
		/// Default contents size of a button; used as the toolbar's initial ButtonContentsSize and
		/// by buttons that have no own size and no toolbar parent.
		/// </summary>
		public const int DEFAULT_BUTTON_WIDTH = 128;
		public const int DEFAULT_BUTTON_HEIGHT = 128;

		// bit field
		private AutoResize m_AutoResize = AutoResize.NONE;

		/// <summary>
		/// Backing delegate for ButtonClick; null while nobody is subscribed.
		/// </summary>
		private ControlToolBarButtonClickEventHandler buttonClickHandler;
		[Category("Action"), Description("Occurs whenever the user click a button in the toolbar.")]
		public event ControlToolBarButtonClickEventHandler ButtonClick
		{
			// Lock-free subscribe: combines the handler into a snapshot and publishes it with
			// CompareExchange only if the field still holds that snapshot, otherwise retries with
			// the value found, so concurrent add/remove calls cannot drop a handler.
			add
			{
				ControlToolBarButtonClickEventHandler dAdd = buttonClickHandler;
				ControlToolBarButtonClickEventHandler dCurrent;
				do
				{
					dCurrent = dAdd;
					ControlToolBarButtonClickEventHandler dNew = (ControlToolBarButtonClickEventHandler) System.Delegate.Combine(dCurrent, value);
					dAdd = System.Threading.Interlocked.CompareExchange(ref buttonClickHandler, dNew, dCurrent);
				}
				while (object.ReferenceEquals(dAdd, dCurrent) == false);
			}
			// Same retry loop as add, using Delegate.Remove; removing a handler that was never
			// added leaves the list unchanged.
			remove
			{
				ControlToolBarButtonClickEventHandler dRemove = buttonClickHandler;
				ControlToolBarButtonClickEventHandler dCurrent;
				do
				{
					dCurrent = dRemove;
					ControlToolBarButtonClickEventHandler dNew = (ControlToolBarButtonClickEventHandler) System.Delegate.Remove(dCurrent, value);
					dRemove = System.Threading.Interlocked.CompareExchange(ref buttonClickHandler, dNew, dCurrent);
				}
				while (object.ReferenceEquals(dRemove, dCurrent) == false);
			}
		} //ButtonClick Event

		/// <summary>
		/// Drop slot for a dragged button, or -1 for none; slot N means before the button at index
		/// N, and Controls.Count means after the last one.
		/// </summary>
		private int moveBarPosition = -1;
		private Bitmap m_BackImage = null;

		private ToolBarAppearance m_Appearance = ToolBarAppearance.Flat;
		private FlowDirection m_FlowDirection = FlowDirection.HORIZONTAL;
		private int m_HorizontalMargin = 8;
		private int m_HorizontalSpacing = 0;
		private int m_VerticalMargin = 6;
		private int m_VerticalSpacing = 8;
		private Size m_ButtonContentsSize = new Size(ControlToolBar.DEFAULT_BUTTON_WIDTH, ControlToolBar.DEFAULT_BUTTON_HEIGHT);

		public ControlToolBar()
		{
		}

		/// <summary>
		/// Throws InvalidCastException if a child that is not a ControlToolBarButton has been
		/// added.
		/// </summary>
		private ControlToolBarButton buttonAt(int index)
		{
			return (ControlToolBarButton) Controls[index];
		}

		[DefaultValue(GaltaVan.UI.AutoResize.NONE), Description("Indicates how the toolbar should be resized."), Category("Behavior")]
		public AutoResize AutoResize
		{
			get
			{
				return this.m_AutoResize;
			}

			set
			{
				this.m_AutoResize = value;
				PerformLayout();
			}
		}		
		
		[Category("Appearance"), Description("Bitmap that is used as a backgrounds image"), DefaultValue(null)]
		public Bitmap BackImage
		{
			get
			{
				return this.m_BackImage;
			}

			set
			{
				this.m_BackImage = value;
				// With a bitmap set, OnPaint tiles over the whole client area, so background
				// erasing is switched off; clearing the bitmap turns normal background painting
				// back on.
				SetStyle(ControlStyles.Opaque, m_BackImage != null);
				Invalidate();
			}
		}

		[Category("Appearance"), Description("The buttons in the toolbar"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(null)]
		public ControlToolBarButton[] Buttons
		{
			get
			{
				// Returns a copy in collection order, which is also layout order; editing the
				// array does not change the toolbar.
				ControlToolBarButton[] result = new ControlToolBarButton[Controls.Count];
				Controls.CopyTo(result, 0);

				return result;
			}

			set
			{
				Controls.Clear();
				// Array order becomes collection order and therefore layout order.
				Controls.AddRange(value);
			}
		}

		[DefaultValue(ToolBarAppearance.Flat), Category("Appearance"), Description("Specifies the appearance of the toolbar.")]
		public ToolBarAppearance Appearance
		{
			get
			{
				return this.m_Appearance;
			}

			set
			{
				this.m_Appearance = value;
				// Only a repaint is needed: appearance changes border colours in the buttons, not
				// any size.
				Invalidate();
			}
		}

		[DefaultValue(FlowDirection.HORIZONTAL), Category("Appearance"), Description("Defines the flow direction when layouting buttons.")]
		public FlowDirection FlowDirection
		{
			get
			{
				return this.m_FlowDirection;
			}

			set
			{
				this.m_FlowDirection = value;
				PerformLayout();
			}
		}

		[Category("Appearance"), Description("Margin to the left and right of tool bar buttons"), DefaultValue(8)]
		public int HorizontalMargin
		{
			get
			{
				return this.m_HorizontalMargin;
			}

			set
			{
				this.m_HorizontalMargin = value;
				PerformLayout();
			}
		}
		
		[Category("Appearance"), Description("Horizontal space between the buttons."), DefaultValue(0)]
		public int HorizontalSpacing
		{
			get
			{
				return this.m_HorizontalSpacing;
			}

			set
			{
				this.m_HorizontalSpacing = value;
				PerformLayout();
			}
		}

		[Description("Margin above and below the toolbar buttons."), DefaultValue(6), Category("Appearance")]
		public int VerticalMargin
		{
			get
			{
				return this.m_VerticalMargin;
			}

			set
			{
				this.m_VerticalMargin = value;
				PerformLayout();
			}
		}

		[Category("Appearance"), Description("Vertical space between the buttons."), DefaultValue(8)]
		public int VerticalSpacing
		{
			get
			{
				return this.m_VerticalSpacing;
			}

			set
			{
				this.m_VerticalSpacing = value;
				PerformLayout();
			}
		}

		/// <summary>
		/// Overridable hook; derived classes must call base for ButtonClick handlers to run.
		/// </summary>
		protected virtual void OnButtonClick(ControlToolBarButtonClickEventArgs _event)
		{
			if(buttonClickHandler != null)
				buttonClickHandler(this, _event);
		} //OnButtonClick

		/// <summary>
		/// Called by a button's input overlay when a click completes over it.
		/// </summary>
		internal void buttonClicked(ControlToolBarButton button)
		{
			OnButtonClick(new ControlToolBarButtonClickEventArgs(button));
		}

		protected void drawMoveBar(Graphics g, int position)
		{
		}

		/// <summary>
		/// Accepts only drags carrying a ControlToolBarButton and picks a slot by comparing the
		/// cursor's Y with each button in collection order: the first button whose top is below the
		/// cursor gives the slot, and a cursor inside a button's vertical span gives -1. Example:
		/// buttons spanning Y 6–40 and 48–82; cursor Y 44 gives slot 1, Y 20 gives -1, Y 90 gives
		/// slot 2.
		/// </summary>
		protected override void OnDragOver(DragEventArgs de)
		{
			base.OnDragOver(de);

			int newMoveBarPosition = -1;

			de.Effect = DragDropEffects.None;
			ControlToolBarButton data = (ControlToolBarButton) de.Data.GetData(typeof(ControlToolBarButton));
			if (data != null) 
			{
				// Drag event coordinates are in screen space.
				Point coordinate = PointToClient(new Point(de.X, de.Y));

				newMoveBarPosition = 0;
				for (; newMoveBarPosition < Controls.Count; newMoveBarPosition++) 
				{
					ControlToolBarButton otherButton = buttonAt(newMoveBarPosition);
					if (coordinate.Y < otherButton.Top)
						break;

					if (coordinate.Y < otherButton.Bottom)
					{
						newMoveBarPosition = -1; 
						break;
					}
				}
			}

			// Redraws the marker only when the slot changes: the old marker first, then the new
			// one.
			if (newMoveBarPosition != moveBarPosition) 
			{
				Graphics g = CreateGraphics();
				if (moveBarPosition >= 0)
					drawMoveBar(g, moveBarPosition);
				moveBarPosition = newMoveBarPosition;
				if (moveBarPosition >= 0)
					drawMoveBar(g, moveBarPosition);
				g.Dispose();
			}
			// Move is offered only over a valid slot; otherwise the None set above stays.
			if (moveBarPosition >= 0)
				de.Effect = DragDropEffects.Move;
		}

		protected override void OnDragEnter(DragEventArgs de)
		{
			base.OnDragEnter(de);
		}

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);

			// Removes any marker and forgets the slot so a later drop does nothing.
			if (moveBarPosition >= 0) 
			{
				Graphics g = CreateGraphics();
				drawMoveBar(g, moveBarPosition);
				g.Dispose();
			}
			moveBarPosition = -1;
		}
		protected override void OnDragDrop(DragEventArgs de)
		{
			base.OnDragDrop(de);

			// A drop is honoured only if the last drag-over found a slot.
			if (moveBarPosition >= 0) 
			{
				Graphics g = CreateGraphics();
				drawMoveBar(g, moveBarPosition);
				g.Dispose();

				ControlToolBarButton data = (ControlToolBarButton) de.Data.GetData(typeof(ControlToolBarButton));
				if (data != null) 
				{
					// Layout below walks Controls in collection order, so the button is moved
					// in the collection as well as in TabIndex order; taking it out first shifts
					// the later slots down by one.
					int index = Controls.GetChildIndex(data, false);
					// GetChildIndex returns -1 for a button owned by another parent, in which case
					// only TabIndex changes. Example: the button at index 1 dropped at slot 3 goes
					// to index 2, just ahead of the button that was at index 3.
					if (index >= 0)
						Controls.SetChildIndex(data, index < moveBarPosition ? moveBarPosition - 1 : moveBarPosition);
					data.TabIndex = moveBarPosition;
					PerformLayout();
				}
			}
			moveBarPosition = -1;
		}

		/// <summary>
		/// Horizontal flow places buttons left to right and starts a new row when a button plus
		/// spacing would reach Width minus HorizontalMargin; vertical flow fills columns against
		/// Height minus VerticalMargin. The first button of a row or column is always placed,
		/// however large. Horizontal auto-resize sets Width to the vertical flow's last column x
		/// plus the last button's width and margin, or, for horizontal flow, to the x just past the
		/// last button.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs le)
		{
			base.OnLayout(le);

			if (IsHandleCreated) 
			{
				int x = this.m_HorizontalMargin;
				int y = this.m_VerticalMargin;
				bool firstButton = true;
				int buttonRowMaxHeight = 0;

				if (m_FlowDirection == FlowDirection.VERTICAL) 
				{
					//Flow direction is vertical
					int bottom = Height - this.m_VerticalMargin;
					for (int i = 0; i < Controls.Count; i++) 
					{
						ControlToolBarButton button = buttonAt(i);

						// The value is discarded; the call refreshes the button's cached caption
						// size.
						button.getCaptionHeight();

						// Example: Height 200, margin 6, spacing 8, buttons 90 high: the first
						// sits at y 6; the second would need 104+90+8 = 202 ≥ 194, so it starts a
						// new column.
						if (!(firstButton) && ((y + button.Height + m_VerticalSpacing) >= bottom)) 
						{
							//Not first button, and button exceeds window boundary
							y = m_VerticalMargin;
							// The column step uses this button's width, not the widest button in
							// the previous column.
							x += button.Width + m_HorizontalSpacing;
							firstButton = true;
						} 
						else 
							firstButton = false;
					
						button.Location = new Point(x, y);
						y += button.Height + m_VerticalSpacing;
					}
				} 
				else 
				{
					//Flow direction is horizontal
					int right = Width - this.m_HorizontalMargin;
					for (int i = 0; i < Controls.Count; i++) 
					{
						ControlToolBarButton button = buttonAt(i);

						button.getCaptionHeight();
						// Example: Width 300 with margin 8 gives right 292; buttons 133 wide with
						// spacing 0 sit at x 8 and 141, and the third would need 274+133 = 407 ≥
						// 292, so it starts a new row.
						if ((!(firstButton)) && (x + button.Width + m_HorizontalSpacing >= right)) 
						{
							x = m_HorizontalMargin;
							y += buttonRowMaxHeight + m_VerticalSpacing;
							
							// The new row's height starts from the button that opened it.
							buttonRowMaxHeight = button.Height;
						} 
						else 
						{
                            buttonRowMaxHeight = System.Math.Max(buttonRowMaxHeight, button.Height);
							firstButton = false;
						}

						button.Location = new Point(x, y);

						x += button.Width + m_HorizontalSpacing;
					} //for..
				} //if..
			
				//Now, do we need to do an autosizing? Let's see...
				if ((m_AutoResize & AutoResize.HORIZONTAL) != 0) 
				{
					//We need to change width to match the largest buttonwidth
					if (m_FlowDirection == FlowDirection.VERTICAL && Controls.Count > 0)
						Width = x + buttonAt(Controls.Count - 1).Width + m_HorizontalMargin;
					else
						Width = x;
				}

				// Horizontal flow adds the last row's height and the bottom margin; vertical flow
				// drops the trailing spacing and adds the margin. Example: two 90-pixel buttons in
				// one column leave y 202, giving 202 − 8 + 6 = 200.
				if ((m_AutoResize & AutoResize.VERTICAL) != 0) 
				{
					//Resize to match the entire height of the dock
					if ((int) m_FlowDirection == (int) FlowDirection.HORIZONTAL) //Horizontal flow
						y += buttonRowMaxHeight + m_VerticalMargin;
					else
						y = y - m_VerticalSpacing + m_VerticalMargin;
					
					Height = y;
				}
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);

			PerformLayout(); // Must relayout, since handle didn't exist when layouting was done.
		}

		/// <summary>
		/// Tiles the bitmap from the origin in steps of its size, clipping partial tiles at the
		/// edges; a 200×100 control with a 64×64 image takes 4×2 = 8 draws.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			if(m_BackImage != null)
			{
				// Draw background.
				int maxHeight = Height;
				int maxWidth = Width;

				Graphics g = pe.Graphics;
				Size offsets = m_BackImage.Size;

				// Draw complete rows.
				for(int curHeight = 0;curHeight < maxHeight;curHeight += offsets.Height)
				{
					for(int curWidth = 0;curWidth < maxWidth;curWidth += offsets.Width)
					{
						g.DrawImage(m_BackImage, curWidth, curHeight);
					}	
				}	 
			}
		}

		[Category("Appearance"), Description("Size of the control buttons")]
		public Size ButtonContentsSize
		{
			get { return m_ButtonContentsSize; }
			set 
			{ 
				m_ButtonContentsSize = value;
				// Layout is suspended so the toolbar lays out once at ResumeLayout instead of once
				// per button; buttons with their own size keep it, since their getter prefers it.
				SuspendLayout();

				//Set contents size on controls
				for(int i = 0; i < Controls.Count; i++)
				{
					ControlToolBarButton button = (ControlToolBarButton)Controls[i];
					button.updateControlBounds();
				}
				ResumeLayout();
			}
		}

		/// <summary>
		/// Tells the designer to write the size only when it differs from the 128×128 default.
		/// </summary>
		public bool ShouldSerializeButtonContentsSize()
		{
			return !m_ButtonContentsSize.Equals(new Size(128,128));
		}
	}
}
