/*
 * Header size and selection state of an item, used as layout input.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Base {
	public interface IItemHeaderInfo {
		Size Header { get; }
		bool IsSelected { get; }
	}
}
