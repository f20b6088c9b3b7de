/*
 * Color scheme choice for scroll buttons: default or inverted.
 */
namespace DevExpress.Xpf.Controls.Primitives {
	public enum ScrollButtonColorMode { Default, Inverted }
}
