/*
 * Routed event data through which handlers of BreadcrumbControl.CustomDisplayTextEvent supply the
 * text shown for an item.
 */
using System.Windows;

namespace DevExpress.Xpf.Controls {
	public class BreadcrumbCustomDisplayTextEventArgs : RoutedEventArgs {
		public object Item { get; private set; }
		/// <summary>
		/// Starts out null; a handler writes the text it wants here.
		/// </summary>
		public string DisplayText { get; set; }
		internal BreadcrumbCustomDisplayTextEventArgs(BreadcrumbControl source, object item)
			: base(BreadcrumbControl.CustomDisplayTextEvent, source) {
			Item = item;
		}
	}
}
