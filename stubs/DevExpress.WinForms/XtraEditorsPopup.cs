// Stand-in for DevExpress.XtraEditors.Popup and the filtering-UI pieces the project's Excel-style filter popup
// builds on (DevExpress.Utils.Filtering, DevExpress.XtraEditors.Filtering): a borderless popup form that shows
// its edit's popup control above a bar with OK/Close buttons laid out by its view info, the button captions'
// localizers, and the filter editors, which keep the value and templates callers give them.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;

namespace DevExpress.XtraEditors.Popup
{
	public enum BlobCloseButtonStyle { None, Caption, Glyph }

	/// <summary>The popup window of a popup edit: content above a size bar that holds the OK and Close buttons.</summary>
	public class PopupBaseForm : Form
	{
		PopupBaseFormViewInfo viewInfo;
		SimpleButton okButton, closeButton;
		protected bool fShowOkButton = true;
		protected BlobCloseButtonStyle fCloseButtonStyle = BlobCloseButtonStyle.Caption;
		Size shownSize;
		public PopupBaseForm(PopupBaseEdit ownerEdit)
		{
			OwnerEdit = ownerEdit;
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			CreateButtons();
			okButton.Click += delegate { OnOkButtonClick(); };
			closeButton.Click += delegate { OnCloseButtonClick(); };
			Controls.Add(okButton);
			Controls.Add(closeButton);
			SetupButtons();
			UpdateButtons();
		}
		public PopupBaseEdit OwnerEdit { get; private set; }
		public SimpleButton OkButton { get { return okButton; } }
		public SimpleButton CloseButton { get { return closeButton; } }
		public bool ShowOkButton { get { return fShowOkButton; } }
		public bool ShowCloseButton { get { return fCloseButtonStyle != BlobCloseButtonStyle.None; } }
		public bool AllowSizing { get; set; }
		/// <summary>True once the user resized the shown popup.</summary>
		public bool FormResized { get { return Visible && shownSize != Size.Empty && Size != shownSize; } }
		protected PopupBaseFormViewInfo ViewInfo { get { return viewInfo ?? (viewInfo = CreateViewInfo()); } }
		protected virtual PopupBaseFormViewInfo CreateViewInfo() { return new CustomBlobPopupFormViewInfo(this); }
		protected virtual void CreateButtons() { okButton = new SimpleButton { TabStop = false }; closeButton = new SimpleButton { TabStop = false }; }
		/// <summary>
		/// The captions are fixed here and Localizer.Active is never read, so a localizer set by
		/// callers leaves them unchanged, unlike DevExpress, which takes these captions from the
		/// active localizer.
		/// </summary>
		protected virtual void UpdateButtons() { okButton.Text = "OK"; closeButton.Text = "Cancel"; }
		protected virtual void SetupButtons() { }
		protected virtual void OnOkButtonClick() { OwnerEdit.ClosePopup(); }
		protected virtual void OnCloseButtonClick() { OwnerEdit.CancelPopup(); HidePopupForm(); }
		protected virtual void SetPropertyStore(Size size) { }
		protected virtual void UpdateEnableButtonsCore(bool value) { okButton.Enabled = value; }
		/// <summary>Lays the buttons out at the rectangles the view info computed.</summary>
		protected virtual void UpdateControlPositionsCore()
		{
			okButton.Visible = fShowOkButton;
			closeButton.Visible = ShowCloseButton;
			okButton.Bounds = ViewInfo.OkButtonRect;
			closeButton.Bounds = ViewInfo.CloseButtonRect;
		}
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			if (okButton == null) return;
			ViewInfo.Calc(ClientRectangle);
			UpdateControlPositionsCore();
		}
		public virtual void ShowPopupForm() { shownSize = Size; Show(OwnerEdit == null ? null : OwnerEdit.FindForm()); }
		public virtual void HidePopupForm() { Hide(); shownSize = Size.Empty; }
	}

	public class CustomBlobPopupForm : PopupBaseForm
	{
		public CustomBlobPopupForm(PopupBaseEdit ownerEdit) : base(ownerEdit) { }
	}

	/// <summary>Shows the PopupContainerControl of a PopupContainerEdit above the button bar.</summary>
	public class PopupContainerForm : CustomBlobPopupForm
	{
		public PopupContainerForm(PopupContainerEdit ownerEdit) : base(ownerEdit) { }
		protected override void UpdateControlPositionsCore()
		{
			base.UpdateControlPositionsCore();
			PopupContainerEdit edit = OwnerEdit as PopupContainerEdit;
			PopupContainerControl content = edit == null ? null : edit.Properties.PopupControl;
			if (content == null) return;
			if (content.Parent != this) Controls.Add(content);
			content.Dock = DockStyle.None;
			content.Bounds = ViewInfo.ContentRect;
		}
	}

	public class PopupBaseFormViewInfo
	{
		public PopupBaseFormViewInfo(PopupBaseForm form) { Form = form; ShowSizeBar = true; }
		public PopupBaseForm Form { get; private set; }
		public Rectangle Bounds { get; protected set; }
		public Rectangle ContentRect { get; protected set; }
		public bool ShowSizeBar { get; set; }
		public virtual Rectangle OkButtonRect { get { return Rectangle.Empty; } }
		public virtual Rectangle CloseButtonRect { get { return Rectangle.Empty; } }
		public void Calc(Rectangle bounds) { Bounds = bounds; CalcCore(bounds); }
		protected virtual void CalcCore(Rectangle bounds) { ContentRect = bounds; }
	}

	/// <summary>Lays out a popup: content on top, a size bar at the bottom with OK and Close right-aligned.</summary>
	public class CustomBlobPopupFormViewInfo : PopupBaseFormViewInfo
	{
		protected Rectangle fOkButtonRect, fCloseButtonRect;
		Size buttonSize;
		public CustomBlobPopupFormViewInfo(PopupBaseForm form) : base(form) { }
		protected GraphicsInfo GInfo { get; } = new GraphicsInfo();
		protected virtual Size ButtonSize { get { return buttonSize; } }
		protected Size CloseButtonSize { get { return buttonSize; } }
		public override Rectangle OkButtonRect { get { return fOkButtonRect; } }
		public override Rectangle CloseButtonRect { get { return fCloseButtonRect; } }
		public Rectangle SizeBarRect { get; protected set; }
		public Rectangle SizeGripRect { get; protected set; }
		public bool IsLeftSizeGrip { get { return IsRightToLeft; } }
		public bool IsRightToLeft { get { return Form.RightToLeft == RightToLeft.Yes; } }
		protected virtual int SizeBarIndent { get { return 4; } }
		protected virtual int SizeBarSideIndent { get { return 4; } }
		protected virtual int GetButtonXIndent() { return 4; }
		protected virtual void Clear() { fOkButtonRect = fCloseButtonRect = Rectangle.Empty; SizeBarRect = SizeGripRect = Rectangle.Empty; buttonSize = Size.Empty; }
		/// <summary>The buttons' size: the wider best fit of OK and Close.</summary>
		protected virtual void CalcButtonSize()
		{
			GInfo.AddGraphics(null);
			try
			{
				Size ok = Form.OkButton.CalcBestFit(GInfo.Graphics), close = Form.CloseButton.CalcBestFit(GInfo.Graphics);
				buttonSize = new Size(Math.Max(ok.Width, close.Width), Math.Max(ok.Height, close.Height));
			}
			finally { GInfo.ReleaseGraphics(); }
		}
		protected virtual int CalcSizeBarContentHeight() { return ButtonSize.Height; }
		protected virtual int CalcSizeBarHeight(Size gripSize) { return Math.Max(gripSize.Height, CalcSizeBarContentHeight()) + 2 * SizeBarIndent; }
		protected virtual void CalcContentRect(Rectangle bounds)
		{
			int barHeight = ShowSizeBar ? CalcSizeBarHeight(Form.AllowSizing ? new Size(12, 12) : Size.Empty) : 0;
			SizeBarRect = new Rectangle(bounds.Left, bounds.Bottom - barHeight, bounds.Width, barHeight);
			ContentRect = new Rectangle(bounds.Left, bounds.Top, bounds.Width, bounds.Height - barHeight);
			if (Form.AllowSizing && ShowSizeBar)
				SizeGripRect = new Rectangle(IsLeftSizeGrip ? SizeBarRect.Left : SizeBarRect.Right - 12, SizeBarRect.Bottom - 12, 12, 12);
			int y = SizeBarRect.Y + (SizeBarRect.Height - ButtonSize.Height + 1) / 2;
			int right = (SizeGripRect.IsEmpty || IsLeftSizeGrip ? SizeBarRect.Right - SizeBarSideIndent : SizeGripRect.X) - GetButtonXIndent();
			fCloseButtonRect = Form.ShowCloseButton ? new Rectangle(right - ButtonSize.Width, y, ButtonSize.Width, ButtonSize.Height) : Rectangle.Empty;
			if (!fCloseButtonRect.IsEmpty) right = fCloseButtonRect.X - GetButtonXIndent();
			fOkButtonRect = Form.ShowOkButton ? new Rectangle(right - ButtonSize.Width, y, ButtonSize.Width, ButtonSize.Height) : Rectangle.Empty;
		}
		protected override void CalcCore(Rectangle bounds)
		{
			Clear();
			CalcButtonSize();
			CalcContentRect(bounds);
		}
	}
}

namespace DevExpress.Utils.Drawing
{
	/// <summary>A Graphics lent for measuring, taken from a screen-compatible bitmap when none is given.</summary>
	public class GraphicsInfo
	{
		Bitmap bitmap;
		int count;
		public Graphics Graphics { get; private set; }
		public void AddGraphics(Graphics g)
		{
			if (count++ > 0) return;
			if (g == null)
			{
				bitmap = new Bitmap(1, 1);
				g = Graphics.FromImage(bitmap);
			}
			Graphics = g;
		}
		public void ReleaseGraphics()
		{
			if (count == 0 || --count > 0) return;
			if (bitmap != null) { Graphics.Dispose(); bitmap.Dispose(); bitmap = null; }
			Graphics = null;
		}
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public enum StringId { OK, Cancel, CaptionError, InvalidValueText }

	/// <summary>The captions of the editors' own buttons.</summary>
	public class Localizer
	{
		static Localizer active = new Localizer();
		public static Localizer Active { get { return active; } set { active = value ?? new Localizer(); } }
		public virtual string GetLocalizedString(StringId id)
		{
			switch (id)
			{
				case StringId.OK: return "OK";
				case StringId.Cancel: return "Cancel";
				case StringId.CaptionError: return "Error";
				default: return "Invalid Value";
			}
		}
	}
}

namespace DevExpress.Utils.Filtering
{
	public enum CustomUIFiltersType { Equals, DoesNotEqual, GreaterThan, LessThan, Between, Contains, BeginsWith, EndsWith, Custom }
}

namespace DevExpress.Utils.Filtering.Internal
{
	public enum FilterUIElementLocalizerStringId { Values, Filters, Close, Clear, OK, Cancel }

	/// <summary>The captions of the filter UI's tabs and buttons.</summary>
	public class FilterUIElementLocalizer
	{
		static FilterUIElementLocalizer active = new FilterUIElementLocalizer();
		public static FilterUIElementLocalizer Active { get { return active; } set { active = value ?? new FilterUIElementLocalizer(); } }
		public virtual string GetLocalizedString(FilterUIElementLocalizerStringId id)
		{
			switch (id)
			{
				case FilterUIElementLocalizerStringId.Values: return "Values";
				case FilterUIElementLocalizerStringId.Filters: return "Filters";
				case FilterUIElementLocalizerStringId.Close: return "Close";
				case FilterUIElementLocalizerStringId.Clear: return "Clear";
				case FilterUIElementLocalizerStringId.OK: return "OK";
				default: return "Cancel";
			}
		}
	}

	public interface ILocalizableUIElement<TId> { string Name { get; } }
	public interface ICustomUIFilters { }
	public interface IValueViewModel { }

	/// <summary>Tells which fields may have custom filters; all fields may unless callers say otherwise.</summary>
	public class ExcelFilteringUIViewModelProvider
	{
		readonly System.Collections.Generic.HashSet<string> noFilters = new System.Collections.Generic.HashSet<string>();
		public virtual bool AllowFilters(string fieldName) { return !noFilters.Contains(fieldName); }
	}
}

namespace DevExpress.XtraEditors.Filtering.Templates
{
	public interface ITemplateProvider { }
	public interface ICustomUIFilterTemplateProvider { }
	public interface ICustomUIFiltersTemplateSelectorContainerProvider { }
}

namespace DevExpress.XtraEditors.Filtering
{
	using DevExpress.XtraEditors.Filtering.Templates;

	/// <summary>Shows the value list of a column filter (keeps its value and template provider).</summary>
	public class FilterUIEditorContainerEdit : BaseEdit
	{
		/// <summary>
		/// The inner control is an empty panel, so this stub shows no values, unlike DevExpress,
		/// whose editor displays the filter's value list.
		/// </summary>
		protected override Control CreateInnerControl() { return new Panel(); }
		public ITemplateProvider TemplateProvider { get; set; }
	}

	/// <summary>Shows the custom filters of a column (keeps its value and template providers).</summary>
	public class CustomUIFiltersContainerEdit : BaseEdit
	{
		/// <summary>
		/// The inner control is an empty panel, so no custom filters appear in this stub, unlike
		/// DevExpress, whose editor displays them.
		/// </summary>
		protected override Control CreateInnerControl() { return new Panel(); }
		public ICustomUIFilterTemplateProvider TemplateProvider { get; set; }
		public ICustomUIFiltersTemplateSelectorContainerProvider TemplateSelectorContainerProvider { get; set; }
	}
}

namespace DevExpress.XtraEditors.Buttons
{
	public class EditorButtonObjectInfoArgs : DevExpress.Utils.Drawing.ObjectInfoArgs { }
}

namespace DevExpress.Utils.Imaging
{
	public static class ImageHelper { }
}
