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

        StopAtDepth
    }
}
