namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum GraphLabelPlacement
    {
        /// <summary>
        /// In graph, at node/edge
        /// </summary>
        InGraph,
        /// <summary>
        /// In group header
        /// </summary>
        InHeader
    }
}
