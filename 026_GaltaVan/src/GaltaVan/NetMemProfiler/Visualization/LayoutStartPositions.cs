namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum LayoutStartPositions
    {
        None = 0,
        /// <summary>
        /// Just include nodes for layers that should use start positions
        /// </summary>
        Partial = 1,
        /// <summary>
        /// Include start positions for all nodes
        /// </summary>
        All = 2
    }
}
