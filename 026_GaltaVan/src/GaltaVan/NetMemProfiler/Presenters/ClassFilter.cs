namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The filter of the types and resources list that the presenter settings keep.
    /// </summary>
    public enum ClassFilter
    {
        /// <summary>
        /// All types and resources are listed.
        /// </summary>
        None,

        /// <summary>
        /// Only types and resources with new instances are listed.
        /// </summary>
        NewInstances
    }
}
