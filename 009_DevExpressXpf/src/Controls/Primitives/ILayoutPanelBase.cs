/*
 * Base contract for panels with movable items: finding a movable item at a point, move permission,
 * layout provider and placeholder brush.
 */
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Controls.Primitives {
	public interface ILayoutPanelBase : IScrollControl, IPanel, ILayoutPanelModelBase {
		FrameworkElement GetMoveableItem(Point p);
		bool AllowItemMoving { get; }
		LayoutPanelProviderBase LayoutProvider { get; }
		Brush MovingItemPlaceHolderBrush { get; }
	}
}
