/*
 * Stacks sub-menu children vertically. Each child is measured with unlimited space, which ignores
 * availableSize, and the panel's desired height is the sum of the child heights while its width is
 * the widest child. Arrange gives every child the full final width and its own desired height, one
 * below the other. For example, children 20 and 30 tall give a desired height of 50 and are placed
 * at Y 0 and 20.
 */
using System;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public class HamburgerSubMenuPanel : ItemsSourcePanel {
		protected override Size MeasureOverride(Size availableSize) {
			Size desiredSize = new Size(0d, 0d);
			foreach(UIElement child in this.Children) {
				child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				desiredSize.Height = desiredSize.Height + child.DesiredSize.Height;
				desiredSize.Width = Math.Max(desiredSize.Width, child.DesiredSize.Width);
			}
			return desiredSize;
		}
		protected override Size ArrangeOverride(Size finalSize) {
			Rect finalRect = new Rect(0d, 0d, finalSize.Width, 0d);
			foreach(UIElement child in this.Children) {
				finalRect.Height = child.DesiredSize.Height;
				child.Arrange(finalRect);
				finalRect.Y = finalRect.Y + child.DesiredSize.Height;
			}
			return finalSize;
		}
	}
}
