/*
 * A history entry that never changes in place. A separator change produces a replacement entry.
 */
using System;
using System.Windows.Interop;
using System.Windows.Media;

namespace DevExpress.Xpf.Controls {
	public class BreadcrumbHistoryNode : BreadcrumbPathNode {
		internal BreadcrumbHistoryNode(object item, string path, ImageSource image, string text)
			: base(item, path, image, text) {
		}
		/// <summary>
		/// Item, Image and Text carry over, and every occurrence of the old separator in Path is
		/// replaced. For example, "a\b\c" with "\" changed to "/" becomes "a/b/c".
		/// </summary>
		internal BreadcrumbHistoryNode UpdatePath(string oldSeparator, string newSeparator) {
			return new BreadcrumbHistoryNode(Item, Path.Replace(oldSeparator, newSeparator), Image, Text);
		}
	}
}
