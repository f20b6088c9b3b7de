namespace GaltaVan.UI
{
    using DevComponents.DotNetBar;

    /// <summary>
    /// Exposes a dynamic Bar collection.
    /// </summary>
    public interface IBarContainerProvider
    {
        /// <summary>
        /// Add a bar to the provider.
        /// </summary>
        /// <param name="bar">The Bar to be added.</param>
        void AddBar(Bar bar);
        /// <summary>
        /// Remove a bar from the provider.
        /// </summary>
        /// <param name="bar">The Bar to be removed.</param>
        void RemoveBar(Bar bar);
    }
}
