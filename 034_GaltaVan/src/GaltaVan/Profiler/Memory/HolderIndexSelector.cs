namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Gives the holder index that an instance counts as in an <see cref="InstanceHoldersMap{T}"/>.
    /// <paramref name="isRoot"/> is true when the instance is asked about as held by a root.
    /// </summary>
    internal delegate T HolderIndexSelector<T>(TypeInstanceId instanceId, bool isRoot);
}
