/*
 * Wires a details view and its presenter together: the base is built from the view's UI host, the
 * view is stored, and only then is it told which presenter drives it.
 */
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class DetailsViewPresenter : ViewPresenter, IDetailsViewPresenter
    {
        internal DetailsViewPresenter(PresenterObjectModel mainPresenter, IDetailsView view)
            : base(mainPresenter, view.UIHost)
        {
            this.m_view = view;
            this.m_view.SetPresenter(this);
        }
    }
}
