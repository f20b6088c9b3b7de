namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// How an edge of the instance graph holds its target: through a field, a root of some kind,
    /// or only as reachable through collapsed nodes.
    /// </summary>
    public enum BackReferenceType
    {
        None,
        Field,
        Reachable,
        Strong,
        Weak,
        ReferenceCounted,
        Dependent,
        Pinned,
        Native,
        Finalization,
        Unknown
    }
}
