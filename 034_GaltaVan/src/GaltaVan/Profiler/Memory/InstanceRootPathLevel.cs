namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Where one of the root paths handed to a root paths browser stands among an instance's root
    /// paths (shortest or not). The browsers show the paths only and pass the levels on unread.
    /// </summary>
    public sealed class InstanceRootPathLevel
    {
    }
}
