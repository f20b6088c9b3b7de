/*
 * Tab control that swaps in TabPaneSkinViewInfoRegistrator, so its tabs are drawn in the tab-pane
 * skin style.
 */
using DevExpress.XtraTab;
using DevExpress.XtraTab.Registrator;
using System.ComponentModel;

namespace DevExpress.XtraEditors {
	[ToolboxItem(false)]
	public class ExcelFilterTabControl : XtraTabControl {
		public ExcelFilterTabControl() : base() { }
		protected override BaseViewInfoRegistrator CreateViewInstance() {
			return new TabPaneSkinViewInfoRegistrator();
		}
	}
}
