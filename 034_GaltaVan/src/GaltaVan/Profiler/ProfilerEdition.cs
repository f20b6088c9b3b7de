namespace GaltaVan.Profiler
{
    /// <summary>
    /// Product editions, ordered from the smallest feature set.
    /// </summary>
    public enum ProfilerEdition
    {
        Standard,

        Individual,

        Professional,

        Enterprise,

        Unrestricted,

        /// <summary>
        /// Below every edition, so that no edition check passes an expired trial.
        /// </summary>
        TrialExpired = -1,
    }
}
