/*
 * Data for BreadcrumbControl.HistoryChangingEvent, naming the history node involved and the
 * reason. It derives from CancelRoutedEventArgs.
 */
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Controls {
	public class BreadcrumbHistoryChangingEventArgs : CancelRoutedEventArgs {
		/// <summary>
		/// Node and Reason are get-only and fixed at construction.
		/// </summary>
		public BreadcrumbHistoryNode Node { get; }
		public BreadcrumbHistoryChangingReason Reason { get; }
		internal BreadcrumbHistoryChangingEventArgs(object source, BreadcrumbHistoryNode node, BreadcrumbHistoryChangingReason reason)
			: base(BreadcrumbControl.HistoryChangingEvent, source) {
			Node = node;
			Reason = reason;
		}
	}
}
