/*
 * Summary presenter that keeps the view it was created with and otherwise relies on the shared
 * details-presenter base; a change of compared snapshots is passed straight to the base handling.
 */
using GaltaVan.Profiler;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Analysis;
using GaltaVan.NetMemProfiler.Guides;
using GaltaVan.NetMemProfiler.ViewModels;

using DevExpress.Mvvm;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal class SummaryPresenter : DetailsPresenterBase
    {
        private ISummaryView m_view;

        internal SummaryPresenter(ProfilerMainPresenter mainPresenter, ISummaryView view)
            : base(mainPresenter)
        {
            m_view = view;
        }

        protected internal override void ComparedSnapshotsChanged()
        {
            base.ComparedSnapshotsChanged();
        }
    }
}
