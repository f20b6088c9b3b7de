/*
 * Popup form that adds a Clear button beside the OK and Close buttons and routes every button back
 * to the owner edit's repository item. OK applies the filter and closes the popup. Close either
 * closes the popup in immediate-update mode or cancels it. Clear asks the item to clear its
 * filters. Captions and the visibility of OK depend on UpdateImmediately, and a resized popup
 * saves its size under the key the repository item reads back.
 */
using DevExpress.Utils.Filtering.Internal;
using DevExpress.XtraEditors.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;
using DXPopup = DevExpress.XtraEditors.Popup;
using SystemMath = System.Math;
using DevExpress.XtraEditors.Drawing;
using System.ComponentModel;

namespace DevExpress.XtraEditors.Filtering.Popup {
	[ToolboxItem(false)]
	public class ExcelFilterPopupContainerForm : DXPopup.PopupContainerForm {
		SimpleButton clearButton;
		/// <summary>
		/// ClearButton is assigned only in CreateButtons, which must have run before this point, or
		/// UpdateButtons and the Click subscription dereference null.
		/// </summary>
		public ExcelFilterPopupContainerForm(ExcelFilterBasePopupContainerEdit ownerEdit)
			: base(ownerEdit) {
			UpdateButtons();
			ClearButton.Click += new EventHandler(OnClearButton_Click);
			Controls.Add(ClearButton);
		}
		protected override void Dispose(bool disposing) {
			if(disposing && ClearButton != null) {
				ClearButton.Click -= new EventHandler(OnClearButton_Click);
				ClearButton.Dispose();
			}
			base.Dispose(disposing);
		}
		RepositoryItemExcelFilterBasePopupContainerEdit Properties {
			get {
				ExcelFilterBasePopupContainerEdit edit = OwnerEdit as ExcelFilterBasePopupContainerEdit;
				if(edit == null)
					return null;
				return edit.Properties;
			}
		}
		protected new ExcelFilterPopupFormViewInfo ViewInfo {
			get { return base.ViewInfo as ExcelFilterPopupFormViewInfo; }
		}
		public SimpleButton ClearButton {
			get { return clearButton; }
		}
		protected override DXPopup.PopupBaseFormViewInfo CreateViewInfo() {
			return new ExcelFilterPopupFormViewInfo(this);
		}
		protected override void CreateButtons() {
			base.CreateButtons();
			clearButton = new SimpleButton();
			clearButton.TabStop = false;
			// The repository item must already be reachable through the owner edit here, because
			// this line dereferences it without a null check.
			Properties.UpdateButtonStates();
		}
		protected override void UpdateButtons() {
			OkButton.Text = GetOkButtonText();
			CloseButton.Text = GetCloseButtonText();
			ClearButton.Text = GetClearButtonText();
		}
		protected override void SetupButtons() {
			if(Properties == null)
				return;
			// The OK button appears only when changes are not applied immediately; the Close
			// button always uses a caption style.
			fShowOkButton = !Properties.UpdateImmediately;
			fCloseButtonStyle = DXPopup.BlobCloseButtonStyle.Caption;
			AllowSizing = Properties.PopupSizeable;
			if(!AllowSizing && !fShowOkButton && fCloseButtonStyle == DXPopup.BlobCloseButtonStyle.None)
				ViewInfo.ShowSizeBar = false;
		}
		public virtual void UpdateButtonStates(bool isOkButtonEnabled, bool isClearButtonEnabled) {
			OkButton.Enabled = isOkButtonEnabled;
			ClearButton.Enabled = isClearButtonEnabled;
		}
		public override void HidePopupForm() {
			// The bounds are captured before the base hides the form, and they are stored only if
			// the user resized it, so an untouched popup keeps its previous stored size.
			Size currentSize = ViewInfo.Bounds.Size;
			base.HidePopupForm();
			if(FormResized)
				SetPropertyStore(currentSize);
		}
		protected override void SetPropertyStore(Size size) {
			Properties.PropertyStore["ExcelFilterPopupSize"] = size;
		}
		protected override void OnOkButtonClick() {
			// The filter is applied before the popup is closed.
			Properties.ApplyFilter();
			OwnerEdit.ClosePopup();
		}
		protected override void OnCloseButtonClick() {
			// In immediate mode the popup is closed with ClosePopup; otherwise CancelPopup is
			// used, which matches the Cancel caption chosen in GetCloseButtonText.
			if(Properties.UpdateImmediately)
				OwnerEdit.ClosePopup();
			else
				OwnerEdit.CancelPopup();
		}
		void OnClearButton_Click(object sender, EventArgs e) {
			OnClearButtonClick();
		}
		protected virtual void OnClearButtonClick() {
			Properties.ClearFilters();
		}
		protected override void UpdateControlPositionsCore() {
			base.UpdateControlPositionsCore();
			ClearButton.Bounds = ViewInfo.ClearButtonRect;
		}
		/// <summary>
		/// The empty override leaves button enablement entirely to UpdateButtonStates.
		/// </summary>
		protected override void UpdateEnableButtonsCore(bool value) {
		}
		string GetCloseButtonText() {
			// The caption is the filter-UI "Close" string in immediate mode and the general
			// "Cancel" string otherwise.
			if(Properties.UpdateImmediately)
				return FilterUIElementLocalizer.Active.GetLocalizedString(FilterUIElementLocalizerStringId.Close);
			return Localizer.Active.GetLocalizedString(StringId.Cancel);
		}
		string GetOkButtonText() {
			return Localizer.Active.GetLocalizedString(StringId.OK);
		}
		string GetClearButtonText() {
			return FilterUIElementLocalizer.Active.GetLocalizedString(FilterUIElementLocalizerStringId.Clear);
		}
	}
}
