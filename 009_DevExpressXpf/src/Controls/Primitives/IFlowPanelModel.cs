/*
 * Flow panel model that adds a layout orientation to the base model.
 */
using System.Windows.Controls;

namespace DevExpress.Xpf.Controls.Primitives {
	public interface IFlowPanelModel : ILayoutPanelModelBase {
		Orientation Orientation { get; }
	}
}
