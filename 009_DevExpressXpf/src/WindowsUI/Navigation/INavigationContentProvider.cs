/*
 * Loads navigation content synchronously or through the Begin/End asynchronous pattern, with
 * cancellation and a can-load check.
 */
using System;

namespace DevExpress.Xpf.WindowsUI.Navigation {
	public interface INavigationContentProvider {
		object Load(object source);
		IAsyncResult BeginLoad(object source, AsyncCallback userCallback, object asyncState);
		void CancelLoad(IAsyncResult asyncResult);
		LoadResult EndLoad(IAsyncResult asyncResult);
		bool CanLoad(object source);
	}
}
