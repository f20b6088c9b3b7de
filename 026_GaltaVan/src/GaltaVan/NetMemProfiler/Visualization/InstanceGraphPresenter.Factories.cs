namespace GaltaVan.NetMemProfiler.Visualization
{
    partial class InstanceGraphPresenter
    {
        /// <summary>
        /// The info pages of the nodes and the fields of the edges are offered in the element panels
        /// of every instance graph, and the commands of the nodes in their panels and context menus.
        /// </summary>
        static InstanceGraphPresenter()
        {
            RegisterGraphElementPanelFactory(typeof(InstanceInfoPanelFactory));
            RegisterGraphElementPanelFactory(typeof(InstanceEdgePanelFactory));
            RegisterGraphElementCommandProvider(typeof(InstanceGraphCommandProvider));
        }
    }
}
