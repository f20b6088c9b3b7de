/*
 * A filter value type whose caption goes to the base constructor and whose computed value is
 * always an empty string.
 */
using System;
using DevExpress.Xpf.Grid.Native;
namespace DevExpress.Xpf.Grid {
	public class ExcelColumnFilterServiceValueSelectBlanks : ExcelColumnFilterServiceValueBase {
		public ExcelColumnFilterServiceValueSelectBlanks(string caption)
			: base(caption) {
		}
		public override object GetComputedValue() {
			return  String.Empty;
		}
	}
}
