/*
 * Event argument types for tile nav pane selection. The changing args carry the previous and the
 * new element and can be cancelled, while the changed args carry only the new element.
 */
using DevExpress.Xpf.Core;
using System;
using System.ComponentModel;
using DevExpress.Xpf.Navigation.UIAutomation;

namespace DevExpress.Xpf.Navigation {
	public class TileNavPaneSelectionChangedEventArgs : EventArgs {
		public NavElementBase SelectedElement { get; internal set; }
	}
	public class TileNavPaneSelectionChangingEventArgs : CancelEventArgs {
		public NavElementBase PreviousElement { get; internal set; }
		public NavElementBase SelectedElement { get; internal set; }
	}
}
