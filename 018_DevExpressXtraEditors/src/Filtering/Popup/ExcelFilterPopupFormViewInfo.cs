/*
 * Lays out the popup's size bar, working out the sizes and rectangles of the OK, Close and Clear
 * buttons. In immediate-update mode (OK hidden, Close shown), Close is sized by its own best fit
 * and positioned here; otherwise the base layout is used. Clear sits at the edge opposite the
 * other buttons, shares the Close button's Y, and is at least as large as ButtonSize. The cached
 * sizes are computed once and reset by Clear, which forces them to be recalculated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DXPopup = DevExpress.XtraEditors.Popup;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Buttons;
using SystemMath = System.Math;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.Utils.Imaging;

namespace DevExpress.XtraEditors.Filtering.Popup {
	public class ExcelFilterPopupFormViewInfo : DXPopup.CustomBlobPopupFormViewInfo {
		protected Rectangle clearRect;
		Size clearSize;
		Size buttonSizeCore;
		public ExcelFilterPopupFormViewInfo(DXPopup.PopupBaseForm form)
			: base(form) {
		}
		public new ExcelFilterPopupContainerForm Form { get { return base.Form as ExcelFilterPopupContainerForm; } }
		/// <summary>
		/// In immediate mode this returns buttonSizeCore, which CalcButtonSizeBase fills; before
		/// that it is Size.Empty.
		/// </summary>
		protected override Size ButtonSize {
			get {
				if(!IsImmediateUpdate)
					return base.ButtonSize;
				return buttonSizeCore;
			}
		}
		/// <summary>
		/// In immediate mode the close button is reported at the rectangle laid out for it here.
		/// </summary>
		public new Rectangle CloseButtonRect {
			get {
				if(!IsImmediateUpdate)
					return base.CloseButtonRect;
				else 
					return fCloseButtonRect;
			}
		}
		public Rectangle ClearButtonRect { get { return clearRect; } }
		protected virtual Size ClearButtonSize { get { return clearSize; } }
		/// <summary>
		/// Immediate mode means there is no OK button and a Close button is shown.
		/// </summary>
		bool IsImmediateUpdate { get { return !Form.ShowOkButton && Form.ShowCloseButton; } }
		protected override int SizeBarIndent {
			get { return 20; }
		}
		protected override int SizeBarSideIndent {
			get { return base.SizeBarSideIndent - 1; }
		}
		protected override int GetButtonXIndent() {
			return 8;
		}
		protected override void Clear() {
			base.Clear();
			clearRect = Rectangle.Empty;
			clearSize = buttonSizeCore = Size.Empty;
		}
		/// <summary>
		/// Clear's size is computed only while still empty. For example, a best fit of 50 wide
		/// becomes 62, and with a ButtonSize width of 75 it is raised to 75.
		/// </summary>
		protected override void CalcButtonSize() {
			if(IsImmediateUpdate) {
				CalcButtonSizeBase();
			} else {
				base.CalcButtonSize();
			}
			if(ClearButtonSize != Size.Empty)
				return;
			GInfo.AddGraphics(null);
			try {
				clearSize = Form.ClearButton.CalcBestFit(GInfo.Graphics);
				clearSize.Width += 12;
				clearSize.Width = SystemMath.Max(clearSize.Width, ButtonSize.Width);
				clearSize.Height = SystemMath.Max(clearSize.Height, ButtonSize.Height);
			} finally {
				GInfo.ReleaseGraphics();
			}
		}
		protected virtual void CalcButtonSizeBase() {
			// In immediate mode ButtonSize reads buttonSizeCore, so this early return caches the
			// result until Clear empties it.
			if(ButtonSize != Size.Empty)
				return;
			GInfo.AddGraphics(null);
			try {
				// For example, a best fit of 40x22 becomes 56 wide, and each side is then raised
				// to at least CloseButtonSize.
				buttonSizeCore = Form.CloseButton.CalcBestFit(GInfo.Graphics);
				buttonSizeCore.Width += 16;
				buttonSizeCore.Width = SystemMath.Max(buttonSizeCore.Width, CloseButtonSize.Width);
				buttonSizeCore.Height = SystemMath.Max(buttonSizeCore.Height, CloseButtonSize.Height);
			} finally {
				GInfo.ReleaseGraphics();
			}
		}
		protected override int CalcSizeBarHeight(Size gripSize) {
			int height = base.CalcSizeBarHeight(gripSize);
			// Immediate mode adds SizeBarIndent (20 pixels) to the bar height.
			if(IsImmediateUpdate)
				height += SizeBarIndent;
			return height;
		}
		protected override int CalcSizeBarContentHeight() {
			// Keeps the bar tall enough for the Clear button even when it is taller than the other
			// buttons.
			return SystemMath.Max(base.CalcSizeBarContentHeight(), ClearButtonSize.Height);
		}
		protected override void CalcContentRect(Rectangle bounds) {
			base.CalcContentRect(bounds);
			if(IsImmediateUpdate) {
				fCloseButtonRect.Size = ButtonSize;
				// Centers the button vertically in the size bar. For example, with a bar at Y 300
				// that is 40 high and a 24-high button, Y is 300 + (40 - 24 + 1) / 2 = 308.
				fCloseButtonRect.Y = SizeBarRect.Y + (SizeBarRect.Height - ButtonSize.Height + 1) / 2;
				fCloseButtonRect.X = IsRightToLeft ? GetX() : GetX() - ButtonSize.Width + GetButtonXIndent();
			}
			CorrectionPositionButtons();
			// Left-to-right puts Clear at the left edge after the side indent plus 8;
			// right-to-left mirrors it from the right edge.
			clearRect.X = IsRightToLeft ? SizeBarRect.Right - SizeBarSideIndent - GetButtonXIndent() - ClearButtonSize.Width : SizeBarRect.Left + SizeBarSideIndent + GetButtonXIndent();
			// In immediate mode this reads the fCloseButtonRect just computed above, so Clear
			// lines up with Close.
			clearRect.Y = CloseButtonRect.Y;
			clearRect.Size = ClearButtonSize;
		}
		protected virtual int GetX() {
			// Starts from the side-indented trailing edge, then moves to the grip's edge when the
			// size grip sits on that same side.
			int x, xRight = IsRightToLeft ? SizeBarRect.Left + SizeBarSideIndent : SizeBarRect.Right - SizeBarSideIndent;
			x = xRight;
			if(!SizeGripRect.IsEmpty && !IsLeftSizeGrip && !IsRightToLeft)
				x = SizeGripRect.X;
			if(IsRightToLeft && (!SizeGripRect.IsEmpty && IsLeftSizeGrip))
				x = SizeGripRect.Right;
			return x;
		}
		void CorrectionPositionButtons() {
			if(IsImmediateUpdate) {
				fCloseButtonRect.X = LeftSizeGripCorrection(fCloseButtonRect.X);
				return;
			}
			fOkButtonRect.X = LeftSizeGripCorrection(fOkButtonRect.X);
			fCloseButtonRect.X = LeftSizeGripCorrection(fCloseButtonRect.X);
		}
		/// <summary>
		/// Only left-to-right layouts with a left-side grip shift the X, by twice the button indent
		/// (16 pixels); all other cases return X unchanged.
		/// </summary>
		int LeftSizeGripCorrection(int x) {
			if(!IsRightToLeft && IsLeftSizeGrip)
				x -= GetButtonXIndent() * 2;
			return x;
		}
	}
}
