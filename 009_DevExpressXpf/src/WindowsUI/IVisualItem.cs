/*
 * Exposes the UIElement that displays an item.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI {
	public interface IVisualItem {
		UIElement Visual { get; }
	}
}
