/*
 * Supplies breadcrumb items through a settable origin source, root items, child and path lookup,
 * refresh and teardown.
 */
using System.Collections.Generic;

namespace DevExpress.Xpf.Controls.Internal {
	public interface IBreadcrumbDataProvider {
		IEnumerable<object> OriginSource { get; set; }
		IEnumerable<object> Roots { get; }
		IEnumerable<object> FindPath(object item);
		IEnumerable<object> GetChildren(object item);
		void RefreshData();
		void Destroy();
	}
}
