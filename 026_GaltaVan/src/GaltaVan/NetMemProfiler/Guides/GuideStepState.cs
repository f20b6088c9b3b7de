namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// The state of a step of a running profiler guide, as decided by its runner.
    /// </summary>
    public enum GuideStepState
    {
        /// <summary>
        /// The step cannot be performed yet.
        /// </summary>
        NotAvailable,

        /// <summary>
        /// The step can be performed, although it is not the current step.
        /// </summary>
        Available,

        /// <summary>
        /// The step the user is expected to perform next.
        /// </summary>
        Current,

        /// <summary>
        /// The step has been performed.
        /// </summary>
        Completed
    }
}
