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

        TrialExpired,
    }
}
