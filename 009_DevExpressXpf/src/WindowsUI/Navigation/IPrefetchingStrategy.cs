/*
 * Internal prefetching strategy: add or remove source collections, step back or forward each
 * returning an object, and expose both stacks and the current item.
 */
using System.Collections.Generic;

namespace DevExpress.Xpf.WindowsUI.Navigation {
	interface IPrefetchingStrategy {
		IEnumerable<object> BackStack { get; }
		bool CanGoForward { get; }
		bool CanGoBack { get; }
		object Current { get; set; }
		IEnumerable<object> ForwardStack { get; }
		void AddSource(System.Collections.IEnumerable source);
		object GoForward();
		object GoBack();
		void RemoveSource(System.Collections.IEnumerable source);
	}
}
