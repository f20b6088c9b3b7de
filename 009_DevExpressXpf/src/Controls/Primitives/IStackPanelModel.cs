/*
 * Stack panel model that reports whether items stack horizontally.
 */
namespace DevExpress.Xpf.Controls.Primitives {
	public interface IStackPanelModel : ILayoutPanelModelBase {
		bool IsHorizontal { get; }
	}
}
