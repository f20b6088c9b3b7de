/*
 * Checks that when the repository item reports UpdateImmediately, the popup form drops its OK
 * button and puts Clear on the same row as Close. ImmediateEdit hands the form an ImmediateItem,
 * which stubs out the container control, the button states and filter application, so only the
 * button layout is exercised.
 */
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering.Popup;
using DevExpress.XtraEditors.Repository;
using Xunit;

namespace GaltaVan.Tests.WinForms
{
	// The Excel-style filter popup's button bar, laid out under Mono/Xvfb.
	public class ExcelFilterPopupTests
	{
		class ImmediateItem : RepositoryItemExcelFilterBasePopupContainerEdit
		{
			public ImmediateItem() : base(null) { }
			protected override ExcelFilterBaseContainerControl CreateContainerControl() { return null; }
			public override void UpdateButtonStates() { }
			public override void ApplyFilter() { }
			public override bool UpdateImmediately { get { return true; } }
		}

		class ImmediateEdit : ExcelFilterBasePopupContainerEdit
		{
			protected override RepositoryItem CreateRepositoryItem() { return new ImmediateItem(); }
		}

		[Fact]
		public void ImmediateModePutsClearOnTheCloseButtonsRow()
		{
			using (var edit = new ImmediateEdit())
			using (var form = new ExcelFilterPopupContainerForm(edit))
			{
				form.Size = new Size(300, 200);
				form.PerformLayout();
				Assert.False(form.ShowOkButton);
				// The form is 200 high, so a top past 100 puts Close in the lower half, and Clear
				// with the same top shares its row.
				Assert.True(form.CloseButton.Top > 100);
				Assert.Equal(form.CloseButton.Top, form.ClearButton.Top);
			}
		}
	}
}
