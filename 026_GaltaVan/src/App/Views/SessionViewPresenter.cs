/*
 * Comparison presenter built on a session's comparison that keeps the session itself; its
 * comparison-change handler only defers to the base class.
 */
using System;

namespace App.Views
{
    internal sealed partial class SessionViewPresenter : ComparisonPresenter
    {
        internal SessionViewPresenter(StdProfilerMainView host, SessionModel session)
            : base(host, session.Comparison)
        {
            m_session = session;
        }

        protected internal override void OnComparisonChanged()
        {
            base.OnComparisonChanged();
        }
    }
}
