/*
 * Presenter that stores its session document and passes the document's parent to the base
 * presenter.
 */
namespace Profiler.Views {
	internal sealed partial class SessionViewPresenter : PresenterBase {
		internal SessionViewPresenter(MainPresenter documentHost, SessionArgs document)
			: base(documentHost, document.Parent) {
				m_Document = document;
		}

		protected internal override void OnActivate() {
			base.OnActivate();
		}
	}
}
