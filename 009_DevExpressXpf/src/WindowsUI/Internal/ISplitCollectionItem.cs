/*
 * An item's index in a split collection and its owning splitter.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface ISplitCollectionItem {
		int CollectionIndex { get; set; }
		ICollectionSplitter Splitter { get; set; }
	}
}
