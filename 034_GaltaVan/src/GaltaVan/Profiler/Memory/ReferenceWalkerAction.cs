namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The answer a walker callback gives for an instance.
    /// </summary>
    public enum ReferenceWalkerAction
    {
        Follow,

        NoFollow,

        NoFollowReference,

        Stop,

        StopAtDepth,

        // The answers of the graph walkers (RootGraphBase, ReferenceWalker).
        Continue,

        Skip,

        SkipNode,

        SkipLayer,

        FoundRootDescend,

        FoundRootStop
    }
}
