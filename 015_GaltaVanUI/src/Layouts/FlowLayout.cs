/*
 * Positions a target control's children in rows that wrap at the client width, or in columns that
 * wrap at the client height, moving each child but keeping its size. Each property setter stores
 * its value and calls PerformLayout on the target, whose Layout event reaches doLayout through the
 * base class. doLayout picks doHorizontalLayout or doVerticalLayout. These split the children into
 * runs and hand each run to layoutRow or layoutColumn. With AutoResizeTarget set, the first pass
 * resizes the target and a second pass lays the children out again for the new size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GaltaVan.UI.Layouts {
	/// <summary>
	/// Arranges the children of the target in wrapping rows or columns.
	/// </summary>
	public class FlowLayout : Layout {
		private int m_BottomMargin = AutoLayoutGuidelines.DefaultVerticalBorderMargin;
		private int m_HorizontalGap = AutoLayoutGuidelines.DefaultHorizontalControlGap;
		private int m_HorizontalMargin = AutoLayoutGuidelines.DefaultHorizontalBorderMargin;

		private int m_TopMargin = AutoLayoutGuidelines.DefaultVerticalBorderMargin;
		private int m_VerticalGap = AutoLayoutGuidelines.DefaultVerticalControlGap;

		AutoResize m_AutoResizeTarget;
		FlowDirection m_FlowDirection;
		HorizontalAlignment m_HorizontalAlignment;
		bool m_TrimChildren;
		VerticalAlignment m_VerticalAlignment;

		/// <summary>
		/// Adjusts the top margin only while it still holds a default. The group-box pad is first
		/// taken off when the current target is a GroupBox, and if that leaves the default vertical
		/// margin, the margin is reset for the new target. With defaults 8 and 8, moving from a
		/// GroupBox with margin 16 to a Panel gives 16 - 8 = 8, so the margin becomes 8. A custom
		/// margin such as 20 is kept.
		/// </summary>
		public override Control Target {
			set {
				int topMargin = m_TopMargin;

				if (target is GroupBox) {
					topMargin = topMargin - AutoLayoutGuidelines.DefaultGroupBoxTopPad;
				}

				if (topMargin == AutoLayoutGuidelines.DefaultVerticalBorderMargin) {
					if (value is GroupBox) {
						m_TopMargin = AutoLayoutGuidelines.DefaultVerticalBorderMargin +
							AutoLayoutGuidelines.DefaultGroupBoxTopPad;
					} else {
						m_TopMargin = AutoLayoutGuidelines.DefaultVerticalBorderMargin;
					}
				}

				// Runs after the margin is set, so the PerformLayout that the base setter calls
				// already uses the new margin.
				base.Target = value;
			}
		}

		/// <summary>
		/// Its HORIZONTAL and VERTICAL flags are only acted on in the first pass of
		/// doVerticalLayout or doHorizontalLayout.
		/// </summary>
		[Description("Indicates if the target should be automatically resized")]
		[DefaultValue(AutoResize.NONE)]
		public AutoResize AutoResizeTarget {
			get {
				return m_AutoResizeTarget;
			}
			set {
				m_AutoResizeTarget = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		public int BottomMargin {
			get {
				return m_BottomMargin;
			}
			set {
				m_BottomMargin = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		public FlowDirection FlowDirection {
			get {
				return m_FlowDirection;
			}
			set {
				m_FlowDirection = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		public HorizontalAlignment HorizontalAlignment {
			get {
				return m_HorizontalAlignment;
			}
			set {
				m_HorizontalAlignment = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		public int HorizontalGap {
			get {
				return m_HorizontalGap;
			}
			set {
				m_HorizontalGap = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		public int HorizontalMargin {
			get {
				return m_HorizontalMargin;
			}
			set {
				m_HorizontalMargin = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		public int TopMargin {
			get {
				return m_TopMargin;
			}
			set {
				m_TopMargin = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		public bool TrimChildren {
			get {
				return m_TrimChildren;
			}
			set {
				m_TrimChildren = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		public VerticalAlignment VerticalAlignment {
			get {
				return m_VerticalAlignment;
			}
			set {
				m_VerticalAlignment = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		public int VerticalGap {
			get {
				return m_VerticalGap;
			}
			set {
				m_VerticalGap = value;
				if (target != null) {
					target.PerformLayout();
				}
			}
		}

		/// <summary>
		/// Trims only the first count entries, so count must not exceed children.Length.
		/// </summary>
		protected void trimChildren(Control[] children, int count) {
			for (int i = 0; i < count; i++) {
				ControlTrimmer.trim(children[i]);
			}
		}

		public void trimChildren(Control[] children) {
			for (int i = 0; i < children.Length; i++) {
				ControlTrimmer.trim(children[i]);
			}
		}

		/// <summary>
		/// Places controls[start..end) as one column at x offset currX. maxWidth is the column
		/// width used for horizontal alignment, and height is the space between the top and bottom
		/// margins. Example: with height 100, items of height 20 and 30 and gap 4, the total is 54,
		/// so Center starts at 8 + (100 - 54) / 2 = 31.
		/// </summary>
		protected void layoutColumn(Control[] controls, int start, int end, int currX, int maxWidth, int height) {
			int totalitemHeight = 0;

			int ix;
			for (ix = start; ix < end; ix++) {
				totalitemHeight = totalitemHeight + controls[ix].Height + m_VerticalGap;
			}
			if (start < end) {
				totalitemHeight = totalitemHeight - m_VerticalGap;
			}

			int currY = m_TopMargin;
			VerticalAlignment va = m_VerticalAlignment;

			if (va == VerticalAlignment.Center) {
				currY = currY + (height - totalitemHeight) / 2;
			} else if (va == VerticalAlignment.Bottom) {
				currY = currY + height - totalitemHeight + m_VerticalGap;
			}

			for (int viewIx = start; viewIx < end; viewIx++) {
				Control c = controls[viewIx];
				Rectangle bounds = c.Bounds;
				int itemHeight = bounds.Height;
				int itemWidth = bounds.Width;

				int fx = currX + m_HorizontalMargin;
				HorizontalAlignment ha = m_HorizontalAlignment;

				switch (ha) {
				case HorizontalAlignment.Center:
					fx = fx + (maxWidth - itemWidth) / 2;
					break;
				case HorizontalAlignment.Right:
					fx = fx + maxWidth - itemWidth;
					break;
				}

				// Only the position changes; each control keeps the width and height it already
				// had.
				c.SetBounds(fx, currY, itemWidth, itemHeight);

				currY = currY + itemHeight + m_VerticalGap;
			}
		}

		/// <summary>
		/// Mirrors layoutColumn. It places controls[start..end) as one row at y offset currY below
		/// the top margin, aligns the whole row in width, and aligns each item within maxHeight.
		/// </summary>
		protected void layoutRow(Control[] controls, int start, int end, int currY, int maxHeight, int width) {
			int totalitemWidth = 0;

			int ix;
			for (ix = start; ix < end; ix++) {
				totalitemWidth = totalitemWidth + controls[ix].Width + m_HorizontalGap;
			}
			if (start < end) {
				totalitemWidth = totalitemWidth - m_HorizontalGap;
			}

			int currX = m_HorizontalMargin;

			HorizontalAlignment ha = m_HorizontalAlignment;
			if (ha == HorizontalAlignment.Center) {
				currX = currX + (width - totalitemWidth) / 2;
			} else if (ha == HorizontalAlignment.Right) {
				currX = currX + width - totalitemWidth + m_HorizontalGap;
			}

			for (int viewIx = start; viewIx < end; viewIx++) {
				Control c = controls[viewIx];
				Rectangle bounds = c.Bounds;
				int itemHeight = bounds.Height;
				int itemWidth = bounds.Width;

				int fy = currY + m_TopMargin;
				VerticalAlignment va = m_VerticalAlignment;

				switch (va) {
				case VerticalAlignment.Center:
					fy = fy + (maxHeight - itemHeight) / 2;
					break;

				case VerticalAlignment.Bottom:
					fy = fy + maxHeight - itemHeight;
					break;
				}

				c.SetBounds(currX, fy, itemWidth, itemHeight);

				currX = currX + itemWidth + m_HorizontalGap;
			}
		}

		/// <summary>
		/// Adds up child heights in Controls order and closes the column when the running sum
		/// passes the view height. A column always keeps its first item, because of startIdx &lt;
		/// viewIx. Example: view height 50, heights 20, 20, 20 and gap 4 give sums of 20, 44 and
		/// then 68, so items 0 and 1 form a column and item 2 starts the next one.
		/// </summary>
		protected virtual void doVerticalLayout(bool newLayout) {
			Rectangle clientBounds = target.ClientRectangle;
			int clientWidth = clientBounds.Width;
			// If this is zero or negative, every item gets a column of its own.
			int viewHeight = clientBounds.Height - m_TopMargin - m_BottomMargin;

			Control[] children = new Control[target.Controls.Count];

			target.Controls.CopyTo(children, 0);

			int childCount = children.Length;

			if (m_TrimChildren) {
				trimChildren(children);
			}

			// maxColumnWidth is the x offset where the next column starts. currY ends as the
			// height of the tallest column, measured before its trailing gap.
			int maxColumnWidth = 0;
			int startIdx = 0;
			int currY = 0;
			int maxItemWidth = 0;
			int endIdx = 0;
			int totalItemHeight = 0;

			for (int viewIx = 0; viewIx < childCount; viewIx++) {
				Control c = children[viewIx];
				Rectangle bounds = c.Bounds;
				int itemHeight = bounds.Height;
				int itemWidth = bounds.Width;

				totalItemHeight = totalItemHeight + itemHeight;

				if (totalItemHeight > viewHeight && startIdx < viewIx) {
					endIdx = viewIx;
					layoutColumn(children, startIdx, endIdx, maxColumnWidth, maxItemWidth, viewHeight);

					maxColumnWidth = maxColumnWidth + maxItemWidth + m_HorizontalGap;
					totalItemHeight = itemHeight;
					startIdx = viewIx;
					maxItemWidth = itemWidth;
				} else if (itemWidth > maxItemWidth) {
					maxItemWidth = itemWidth;
				}

				if (totalItemHeight > currY) {
					currY = totalItemHeight;
				}

				totalItemHeight = totalItemHeight + m_VerticalGap;
			}

			// endIdx only takes indexes below childCount, so whenever there are children this
			// places the last, still open column.
			if (endIdx != childCount) {
				layoutColumn(children, startIdx, childCount, maxColumnWidth, maxItemWidth, viewHeight);

				maxColumnWidth = maxColumnWidth + maxItemWidth + m_HorizontalGap;
			}

			// if layout was postponed until autoresize set layout
			if (newLayout) {
				// Width covers all the columns and both side margins, minus the gap counted after
				// the last column.
				if ((m_AutoResizeTarget & AutoResize.HORIZONTAL) != 0) {
					target.Width = maxColumnWidth + 2 * m_HorizontalMargin - m_HorizontalGap;
				}

				if ((m_AutoResizeTarget & AutoResize.VERTICAL) != 0) {
					target.Height = currY + m_TopMargin + m_BottomMargin;
					// A new height can change the column breaks, so the layout runs again, passing
					// false so that it does not resize a second time.
					doVerticalLayout(false);
				}
			}
		}

		/// <summary>
		/// Follows doVerticalLayout with widths. Items fill a row until the running sum passes the
		/// client width less both side margins. maxColumnHeight is the y offset of the next row,
		/// and currY ends as the width of the widest row.
		/// </summary>
		protected virtual void doHorizontalLayout(bool newLayout) {
			Rectangle clientBounds = target.ClientRectangle;
			int viewWidth = clientBounds.Width - 2 * m_HorizontalMargin;
			int clientHeight = clientBounds.Height;

			Control[] children = new Control[target.Controls.Count];

			target.Controls.CopyTo(children, 0);

			int childCount = children.Length;

			if (m_TrimChildren) {
				trimChildren(children);
			}

			int maxColumnHeight = 0;
			int startIdx = 0;
			int currY = 0;
			int maxItemHeight = 0;
			int endIdx = 0;
			int totalItemWidth = 0;

			for (int viewIx = 0; viewIx < childCount; viewIx++) {
				Control c = children[viewIx];
				Rectangle bounds = c.Bounds;
				int itemHeight = bounds.Height;
				int itemWidth = bounds.Width;

				totalItemWidth = totalItemWidth + itemWidth;

				if (totalItemWidth > viewWidth && startIdx < viewIx) {
					endIdx = viewIx;
					layoutRow(children, startIdx, endIdx, maxColumnHeight, maxItemHeight, viewWidth);

					maxColumnHeight = maxColumnHeight + maxItemHeight + m_VerticalGap;
					totalItemWidth = itemWidth;
					startIdx = viewIx;
					maxItemHeight = itemHeight;
				} else if (itemHeight > maxItemHeight) {
					maxItemHeight = itemHeight;
				}
				if (totalItemWidth > currY) {
					currY = totalItemWidth;
				}

				totalItemWidth = totalItemWidth + m_HorizontalGap;
			}

			if (endIdx != childCount) {
				layoutRow(children, startIdx, childCount, maxColumnHeight, maxItemHeight, viewWidth);
				maxColumnHeight = maxColumnHeight + maxItemHeight + m_VerticalGap;
			}

			// if layout was postponed until autoresize set layout
			if (newLayout) {
				if ((m_AutoResizeTarget & AutoResize.VERTICAL) != 0) {
					// Height covers all the rows plus the top and bottom margins, minus the gap
					// counted after the last row.
					target.Height = maxColumnHeight + m_TopMargin + m_BottomMargin - m_VerticalGap;
				}

				if ((m_AutoResizeTarget & AutoResize.HORIZONTAL) != 0) {
					target.Width = currY + 2 * m_HorizontalMargin;
					// The row breaks depend on the width, so the layout runs again without
					// resizing.
					doHorizontalLayout(false);
				}
			}
		}

		protected sealed override void doLayout() {
			// Skips the layout when there is no target or no children, so the layout passes never
			// get an empty array.
			if (target != null && target.Controls.Count > 0) {
				if (m_FlowDirection == FlowDirection.HORIZONTAL) {
					doHorizontalLayout(true);
				} else {
					doVerticalLayout(true);
				}
			}
		}
	}
}
