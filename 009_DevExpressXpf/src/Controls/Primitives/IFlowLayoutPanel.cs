/*
 * Flow layout panel contract combining layout base and flow model with item-move notification,
 * move animation settings and layer width bounds.
 */
using System;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Controls.Primitives {
	public interface IFlowLayoutPanel : ILayoutPanelBase, IFlowPanelModel {
		void OnItemPositionChanged(int oldPosition, int newPosition);
		bool AnimateItemMoving { get; }
		TimeSpan ItemMovingAnimationDuration { get; }
		double LayerMinWidth { get; }
		double LayerMaxWidth { get; }
		double LayerWidth { get; set; }
	}
}
