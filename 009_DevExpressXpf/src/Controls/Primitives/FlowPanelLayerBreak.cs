/*
 * Layer break choice for flow panel items; None is zero.
 */
namespace DevExpress.Xpf.Controls.Primitives {
	public enum FlowPanelLayerBreak {
		None = 0,
		Existing,
		New,
	}
}
