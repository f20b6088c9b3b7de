using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    internal interface IEffectiveBoundsProvider
    {
        /// <summary>
        /// Gets the effective bounds to use when layout graph (transform layers).
        /// </summary>
        RectangleD GetEffectivContainerBounds(WpfGraphViewControl control);

        /// <summary>
        /// Gets the target effective bounds to use when layout graph (transform layers).
        /// </summary>
        RectangleD GetTargetEffectivContainerBounds(WpfGraphViewControl control);
    }
}
