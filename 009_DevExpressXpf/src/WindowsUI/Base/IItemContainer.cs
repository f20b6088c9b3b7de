/*
 * Internal contract to fill a container from an item and template, then clear it.
 */
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.WindowsUI.Base {
	interface IItemContainer {
		void PrepareContainer(object item, DataTemplate itemTemplate, DataTemplateSelector itemTemplateSelector);
		void ClearContainer();
	}
}
