/*
 * Declares what a breadcrumb data source must supply: member names that locate each item's key,
 * parent, children, image, display text and has-children flag, plus custom text and images, path
 * lookup and change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace DevExpress.Xpf.Controls.Internal {
	public interface IBreadcrumbDataAdapter {
		string KeyMember { get; }
		string ParentMember { get; }
		IChildSelector ChildSelector { get; }
		string ChildMember { get; }
		string ImageMember { get; }
		string DisplayMember { get; }
		string HasChildMember { get; }
		string GetCustomDisplayText(object item);
		ImageSource GetCustomImage(object item);
		IEnumerable<object> QueryPath(IEnumerable<string> path);
		event PropertyChangedEventHandler PropertyChanged;
	}
}
