/*
 * The four directions a directional button can point.
 */
namespace DevExpress.Xpf.Controls.Primitives {
	public enum ButtonDirection { Left, Up, Right, Down }
}
