/*
 * Internal record of which control a flyout comes from; None is zero.
 */
namespace DevExpress.Xpf.Controls.Primitives {
	enum FlyoutSourceType {
		None = 0,
		FromTileBar,
		FromTileNavPane,
	}
}
