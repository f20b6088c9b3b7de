/*
 * Supplies the edge info page for the instance graph, returning it only for edges and only once a
 * graph presenter is set. A single page is created on first request, reused for every later edge,
 * and disposed together with the factory.
 */
namespace GaltaVan.NetMemProfiler.Visualization {
    internal class InstanceEdgePanelFactory : GraphElementPanelFactory<GaltaVan.Profiler.Memory.TypeInstanceId> {
        InstanceEdgeInfoPage m_edgeInfoPage;

        public InstanceEdgePanelFactory() {

        }

        internal InstanceGraphPresenter GraphPresenter => (InstanceGraphPresenter)base.GraphPresenter;

        public override System.Collections.Generic.ICollection<GraphElementPanelPage> GetPanelPages(VisualGraphElement graphElement) {
            if (GraphPresenter != null && graphElement is VisualEdge) {
                // The same page instance is returned for every edge; the page itself reacts when
                // the active element changes.
                return new GraphElementPanelPage[] { EdgeInfoPage };
            }

            // A null result means this factory offers no pages for nodes or other elements.
            return null;
        }

        InstanceEdgeInfoPage EdgeInfoPage {
            get {
                // The page is created lazily so it picks up the graph presenter that is current at
                // the first request.
                if (m_edgeInfoPage == null) {
                    var graphPresenter = GraphPresenter;
                    m_edgeInfoPage = new InstanceEdgeInfoPage(graphPresenter);
                }

                return m_edgeInfoPage;
            }
        }

        public override void Dispose() {
            base.Dispose();

            // The page exists only if an edge was requested, hence the null check.
            if( m_edgeInfoPage != null ) {
                m_edgeInfoPage.Dispose();
            }
        }
    }
}
