/*
 * Stack panel model that also reports whether group headers show.
 */
namespace DevExpress.Xpf.Controls.Primitives {
	public interface IHeaderedStackPanelModel : IStackPanelModel, ILayoutPanelModelBase {
		bool ShowGroupHeaders { get; }
	}
}
