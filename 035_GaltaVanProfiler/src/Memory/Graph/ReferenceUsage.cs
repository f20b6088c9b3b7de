namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Which references a walk of the root graph follows.
    /// </summary>
    public enum ReferenceUsage
    {
        Any
    }
}
