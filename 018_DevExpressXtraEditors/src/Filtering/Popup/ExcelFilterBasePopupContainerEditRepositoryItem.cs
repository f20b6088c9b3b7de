/*
 * Pairs a popup container edit with an abstract repository item that owns the popup control and
 * hosts a filter container supplied by a subclass. The constructor copies the owner's look and
 * feel, creates the popup control and sets a minimum popup size. The constructor does not create
 * the container; CreateExcelFilterControl must be called for it to be created, docked and added.
 * The popup size is kept in PropertyStore under "ExcelFilterPopupSize", the same key the popup
 * form writes after a resize.
 */
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.Utils.Filtering.Internal;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors.Repository;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using System.Windows.Forms;
using DXPopup = DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Controls;
using System.ComponentModel;

namespace DevExpress.XtraEditors.Filtering.Popup {
	[ToolboxItem(false)]
	public class ExcelFilterBasePopupContainerEdit : PopupContainerEdit {
		public ExcelFilterBasePopupContainerEdit() : base() { }
		/// <summary>
		/// Returns null when the underlying repository item is not of this type.
		/// </summary>
		public new RepositoryItemExcelFilterBasePopupContainerEdit Properties { get { return base.Properties as RepositoryItemExcelFilterBasePopupContainerEdit; } }
		protected new ExcelFilterPopupContainerForm PopupForm { get { return base.PopupForm as ExcelFilterPopupContainerForm; } }
	}

	[ToolboxItem(false)]
	public abstract class RepositoryItemExcelFilterBasePopupContainerEdit : RepositoryItemPopupContainerEdit {
		ExcelFilterBaseContainerControl excelFilterContainer;

		protected abstract ExcelFilterBaseContainerControl CreateContainerControl();
		public abstract void UpdateButtonStates();
		public abstract void ApplyFilter();

		public abstract bool UpdateImmediately { get; }

		protected RepositoryItemExcelFilterBasePopupContainerEdit(DevExpress.LookAndFeel.UserLookAndFeel ownerLookAndFeel)
			: base() {
			if(ownerLookAndFeel != null)
				LookAndFeel.Assign(ownerLookAndFeel);

			// A subclass override of this virtual method runs before the subclass's own
			// constructor body, so it cannot rely on fields that body sets.
			PopupControl = CreatePopupContainterControl();
			PopupFormMinSize = new Size(
				240, 308);
		}
		/// <summary>
		/// The container is disposed whatever the disposing flag is, then nulled so that
		/// ClearFilters stops forwarding to it.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(excelFilterContainer != null)
				excelFilterContainer.Dispose();
			excelFilterContainer = null;
			base.Dispose(disposing);
		}
		protected new ExcelFilterBasePopupContainerEdit OwnerEdit { get { return base.OwnerEdit as ExcelFilterBasePopupContainerEdit; } }
		public override BaseEdit CreateEditor() {
			return new ExcelFilterBasePopupContainerEdit();
		}

		public override Size PopupFormSize {
			get {
				// Until a size has been stored the getter reports Size.Empty; otherwise it unboxes
				// the Size the popup form saved.
				object value = PropertyStore["ExcelFilterPopupSize"];
				if(value == null)
					return Size.Empty;
				return (Size)value;
			}
			set { PropertyStore["ExcelFilterPopupSize"] = value; }
		}
		protected virtual PopupContainerControl CreatePopupContainterControl() {
			return new PopupContainerControl();
		}
		protected virtual void CreateExcelFilterControl() {
			excelFilterContainer = CreateContainerControl();
			excelFilterContainer.Dock = DockStyle.Fill;
			PopupControl.Controls.Add(excelFilterContainer);
		}
		/// <summary>
		/// Scaling by the factor comes first and touch scaling multiplies that result. For example,
		/// 240x308 at factor 1.5 becomes 360x462, and a touch factor of 1.2 then gives 432x554,
		/// because each int cast truncates.
		/// </summary>
		protected virtual void ScalePopupControl(SizeF scaleFactor) {
			ScaleByScaleFactor(scaleFactor);
			ScaleByTouchUI();
		}
		protected virtual void ScaleByScaleFactor(SizeF scaleFactor) {
			PopupFormMinSize =
				new Size(
					(int)(PopupFormMinSize.Width * scaleFactor.Width),
					(int)(PopupFormMinSize.Height * scaleFactor.Height));
		}
		protected virtual void ScaleByTouchUI() {
			if(LookAndFeel.GetTouchUI()) {
				float touchScaleFactor = LookAndFeel.GetTouchScaleFactor();
				Size prevPopupFormMinSize = PopupFormMinSize;
				PopupFormMinSize = new Size((int)(prevPopupFormMinSize.Width * touchScaleFactor), (int)(prevPopupFormMinSize.Height * touchScaleFactor));
			}
		}
		/// <summary>
		/// Clears only while the owner edit exists, its popup form has been created and the
		/// container exists; otherwise the call does nothing.
		/// </summary>
		public virtual void ClearFilters() {
			if(OwnerEdit != null && ((PopupBaseEdit)OwnerEdit).PopupForm != null && excelFilterContainer != null)
				excelFilterContainer.Clear();
		}
	}
}
