#region Using Directives

using MemoryGraph = GaltaVan.Profiler.Memory.Graph;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using System;

#endregion

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Base class for element panel pages of the graph view.
    /// </summary>
    public class GraphPresenterElementPanelPage : GraphElementPanelPage
    {
        private GraphPresenterBase m_graphPresenter;
        private ProfilerComparison m_comparison;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphPresenterElementPanelPage"/> class.
        /// </summary>
        /// <param name="graphPresenter">The graph presenter that this element panel page represents.</param>
        /// <exception cref="ArgumentNullException"><paramref name="graphPresenter"/> is <c>null</c>.</exception>
        protected GraphPresenterElementPanelPage(GraphPresenterBase graphPresenter)
        {
            // Checked first, because the next lines dereference the presenter and its main
            // presenter.
            ArgumentChecker.NotNull(graphPresenter, "graphPresenter");

            m_graphPresenter = graphPresenter;
            // The comparison is captured once here, so a later change of the main presenter's
            // comparison is not seen by this page.
            m_comparison = m_graphPresenter.MainPresenter.Comparison;
        }

        #endregion

        /// <summary>
        /// The graph presenter that this element panel page represents.
        /// </summary>
        public GraphPresenterBase GraphPresenter
        {
            get { return m_graphPresenter; }
        }
        /// <summary>
        /// The profiler comparison that this element panel page represents.
        /// </summary>
        public ProfilerComparison Comparison
        {
            get { return m_comparison; }
        }
        /// <summary>
        /// The primary profiler session of this element panel page's comparison.
        /// </summary>
        public GaltaVan.Profiler.ProfilerSession Session
        {
            // Null when the comparison is null; callers must handle a missing session.
            get { return m_comparison?.PrimarySession; }
        }
        /// <summary>
        /// The primary process of this element panel page's comparison.
        /// </summary>
        public GaltaVan.Profiler.ProfiledProcess Process
        {
            // Null when the comparison is null, as with Session.
            get { return m_comparison?.PrimaryProcess; }
        }
    }
}
