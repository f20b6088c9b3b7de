namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Defines where a graph element panel should appear.
    /// </summary>
    public enum GraphElementPanelLocation
    {
        NearFull,
        NearIcon,
        Left,
        Right,
        Top,
        Bottom
    }
}
