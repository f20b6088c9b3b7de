/*
 * Immutable snapshot of one breadcrumb path entry: the item, its path string, and the image and
 * text captured at construction.
 */
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Controls {
	public class BreadcrumbPathNode : DevExpress.Utils.ImmutableObject {
		public object Item { get; }
		public string Path { get; }
		public ImageSource Image { get; }
		public string Text { get; }
		/// <summary>
		/// All four values are set only here and exposed read-only.
		/// </summary>
		internal BreadcrumbPathNode(object item, string path, ImageSource image, string text) {
			Path = path;
			Item = item;
			Image = image;
			Text = text;
		}
	}
}
