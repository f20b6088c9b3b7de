/*
 * Routed event data through which handlers of BreadcrumbControl.CustomImageEvent supply the image
 * shown for an item.
 */
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Controls {
	public class BreadcrumbCustomImageEventArgs : RoutedEventArgs {
		public object Item { get; private set; }
		/// <summary>
		/// Starts out null; a handler assigns the image it wants here.
		/// </summary>
		public ImageSource Image { get; set; }
		internal BreadcrumbCustomImageEventArgs(BreadcrumbControl source, object item) 
			: base(BreadcrumbControl.CustomImageEvent, source) {
			Item = item;
		}
	}
}
