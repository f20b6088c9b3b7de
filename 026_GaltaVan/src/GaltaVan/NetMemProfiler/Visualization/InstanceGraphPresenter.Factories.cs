namespace GaltaVan.NetMemProfiler.Visualization
{
    partial class InstanceGraphPresenter
    {
        /// <summary>
        /// The info pages of the nodes and the fields of the edges are offered in the element panels
        /// of every instance graph.
        /// </summary>
        static InstanceGraphPresenter()
        {
            RegisterGraphElementPanelFactory(typeof(InstanceInfoPanelFactory));
            RegisterGraphElementPanelFactory(typeof(InstanceEdgePanelFactory));
        }
    }
}
