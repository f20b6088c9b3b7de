/*
 * Routed event data for BreadcrumbControl.QueryPathEvent. It carries a path and its separator to
 * handlers, which answer by assigning Breadcrumbs.
 */
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Xpf.Controls {
	public class BreadcrumbQueryPathEventArgs : RoutedEventArgs {
		public IEnumerable<string> Path { get; }
		public string PathSeparator { get; }
		/// <summary>
		/// Left null by the constructor; this is the only settable member, and it is meant for the
		/// handler's result.
		/// </summary>
		public IEnumerable<object> Breadcrumbs { get; set; }
		public BreadcrumbQueryPathEventArgs(BreadcrumbControl source, IEnumerable<string> path, string pathSeparator)
			: base(BreadcrumbControl.QueryPathEvent, source) {
			Path = path;
			PathSeparator = pathSeparator;
		}
	}
}
