namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// The automatic navigation currently in progress.
    /// </summary>
    public enum GraphPresenterMode
    {
        None, // Currently nothing being done
        Pan,   // Auto scrolled while scrolling mouse-wheel, for instance
        Zoom  // Automatic zooming while spinning wheel, for instance
    }
}
