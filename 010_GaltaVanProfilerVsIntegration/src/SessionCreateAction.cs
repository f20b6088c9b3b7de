namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// Chooses whether a view is made for a new session and whether it gets focus.
    /// </summary>
    public enum SessionCreateAction
    {
        /// <summary>
        /// Don't create a view.
        /// </summary>
        None,
        /// <summary>
        /// Creat a view
        /// </summary>
        Create,
        /// <summary>
        /// Create a view and focus it.
        /// </summary>
        CreateAndShow
    }
}
