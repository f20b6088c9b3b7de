namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// Chooses what happens to a session's view when the session is stopped.
    /// </summary>
    public enum SessionCloseAction
    {
        /// <summary>
        /// Don't close view.
        /// </summary>
        Never,
        /// <summary>
        /// Close the view if empty (i.e. no snapshots).
        /// </summary>
        WhenEmpty,
        /// <summary>
        /// Close the view if open.
        /// </summary>
        Always
    }
}
