/*
 * Selection contracts: set or update selection and handle clicks and double clicks on selectable
 * items; the standalone variant adds a mode flag, the selectable items and mapping between items
 * and containers.
 */
using System.Collections.Generic;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface ISupportSelection {
		object SelectedItem { get; }
		void SetSelectedItem(object item);
		void UpdateSelection(ISelectable item, bool? isSelected);
		void OnItemClick(ISelectable item);
		void OnItemDoubleClick(ISelectable item);
	}

	public interface ISupportStandaloneSelection : ISupportSelection {
		bool IsStandaloneSelectionItemMode { get; }
		IEnumerable<ISelectable> SelectableItems { get; }
		object ItemFromContainer(object container);
		object ContainerFromItem(object item);
	}
}
