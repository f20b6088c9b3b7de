/*
 * Stack layout panel contract adding item-move notification and move animation settings.
 */
using System;

namespace DevExpress.Xpf.Controls.Primitives {
	public interface IStackLayoutPanel : ILayoutPanelBase, IStackPanelModel {
		void OnItemPositionChanged(int oldPosition, int newPosition);
		bool AnimateItemMoving { get; }
		TimeSpan ItemMovingAnimationDuration { get; }
	}
}
