/*
 * Scrolling text log that keeps the last HistoryLength lines in a ring buffer and paints them one
 * font height apart. printLine always stores the line. It adjusts the view, invalidates and
 * follows new output only once the handle exists and OnShow has been called. OnPaint starts at the
 * first line under the display origin and walks the ring forward.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace GaltaVan.UI
{
	public class TextOutControl : ScrollControl, IDisplayStateListener
	{
		/// <summary>
		/// Ring buffer: indexHead is the next slot to write, and the oldest stored line sits nLines
		/// slots before it, wrapping around the end of the array.
		/// </summary>
		private string[] lines = new String[500];
		private int nLines = 0;
		private int indexHead = 0;
		/// <summary>
		/// Measured once when the handle is created; it stays 0 until then.
		/// </summary>
		private int fontHeight = 0;

		private bool started = false;

		public TextOutControl() : base()
		{
		}

		[DefaultValue(500)]
		[Category("Appearance")]
		public int HistoryLength
		{
			get { return lines.Length; }
			set
			{
				lines = new string[value];
				nLines = 0;
				indexHead = 0;
				if (IsHandleCreated)
					Invalidate();
			}
		}

		#region IDisplayStateListener members

		public void OnShow()
		{
			started = true;
		}

		public void OnHide()
		{
			started = false;
		}

		#endregion

		public void printLine(string line)
		{
			// -----------------------------------------------------------------
			// set up vars
			// -----------------------------------------------------------------
			Point orgTextOrigin = new Point(0, 0);
			int orgY = 0;

			if (IsHandleCreated && started)
			{
				orgTextOrigin = getDisplayOrigin();
				orgY = nLines * fontHeight - orgTextOrigin.Y;
			}

			// -----------------------------------------------------------------
			// put text in
			// -----------------------------------------------------------------
			lines[indexHead++] = line;
			if (indexHead >= lines.Length)
				indexHead -= lines.Length;
			bool wasFull = (nLines >= lines.Length);
			if (!wasFull)
				nLines++;

			if (IsHandleCreated && started)
			{
				// -----------------------------------------------------------------
				// update scroll region display if necessary
				// -----------------------------------------------------------------
				if (wasFull)
				{
					// A full buffer drops its oldest line, so the content moves up one line. The
					// origin moves up with it so the visible lines stay put. If the origin would
					// go negative, the screen is scrolled instead and the origin is clamped at 0.
					orgTextOrigin.Y -= fontHeight;
					setDisplayOrigin(orgTextOrigin);
					if (orgTextOrigin.Y < 0)
					{
						scrollBy(0, orgTextOrigin.Y);
						orgTextOrigin.Y = 0;
					}
				}

				// -----------------------------------------------------------------
				// Update implicit invalid area
				// -----------------------------------------------------------------
				Size sz = ClientSize;
				// Example with fontHeight 16 and client height 100: six lines at origin 0 give
				// orgY 96, and the seventh line gives newY 112, so the view scrolls by -16 to
				// follow it. If orgY was already below the client area, no scroll happens.
				int newY = nLines * fontHeight - orgTextOrigin.Y;
				int newPrevY = newY - fontHeight;
				Invalidate(new Rectangle(0, newPrevY - 2, sz.Width, fontHeight + 4));

				// -----------------------------------------------------------------
				// scroll freely
				// -----------------------------------------------------------------
				// scroll freely while in visible area
				if (orgY <= sz.Height && newY > sz.Height)
					// scroll just enough to make new text line visible
					scrollBy(0, orgY - newY);

				adjustScrollbars();
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			using (Graphics g = this.CreateGraphics())
			{
				fontHeight = (int)Font.GetHeight(g);
			}
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			Graphics g = pe.Graphics;
			Size sz = ClientSize;

			Point origin = getDisplayOrigin();

			int y = -origin.Y;

			// Lines entirely above the view are skipped; origin.Y 40 with fontHeight 16 skips 2
			// lines and starts drawing at y -8.
			int initialLines = origin.Y / fontHeight;

			y += initialLines * fontHeight;

			int indexLine = indexHead - nLines + initialLines;
			if (indexLine < 0)
				indexLine += lines.Length;

			Brush backBrush = new SolidBrush(this.BackColor);
			Brush textBrush = new SolidBrush(this.ForeColor);

			g.FillRectangle(backBrush, 0, 0, sz.Width, sz.Height);

			for (int i = 0; i < nLines - initialLines; i++)
			{
				g.DrawString(lines[indexLine++], Font, textBrush, 0, y, StringFormat.GenericDefault);
				if (indexLine >= lines.Length)
					indexLine -= lines.Length;
				y += fontHeight;
			}
		}

		public int getNumLines()
		{
			return nLines;
		}

		protected override Size getContentsSize(Rectangle clientRect)
		{
			// The extra client height below the text lets the last line scroll up to the top of
			// the view.
			return new Size(clientRect.Width, nLines * fontHeight + clientRect.Height);
		}
	}
}
