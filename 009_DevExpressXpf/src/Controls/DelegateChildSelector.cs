/*
 * Adapts a caller-supplied function to IChildSelector. Every SelectChildren call forwards the item
 * to that function.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.Xpf.Controls {
	public class DelegateChildSelector : IChildSelector {
		System.Func<object, IEnumerable<object>> SelectChildrenFunc { get; }
		public DelegateChildSelector(Func<object, IEnumerable<object>> selectChildrenFunc) {
			SelectChildrenFunc = selectChildrenFunc;
		}
		/// <summary>
		/// Explicit implementation, so SelectChildren is reachable only through an IChildSelector
		/// reference.
		/// </summary>
		IEnumerable<object> IChildSelector.SelectChildren(object item) {
			return SelectChildrenFunc(item);
		}
	}
}
