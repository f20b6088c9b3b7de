/*
 * A list with change notification that tracks item index changes and computes an item's actual
 * collection index.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface ICollectionSplitter : IList, INotifyCollectionChanged {
		void OnCollectionIndexChanged(object item, int newIndex, int oldIndex);
		int CalculateActualItemCollectionIndex(object item);
	}
}
