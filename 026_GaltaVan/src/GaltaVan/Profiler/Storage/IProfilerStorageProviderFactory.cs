/*
 * Creates storage providers from a session or a project plus extra storages, from a set of storage
 * flags alone, or from one storage. Each overload takes a flag that says whether to clone the
 * storages.
 */
namespace GaltaVan.Profiler.Storage
{
    public interface IProfilerStorageProviderFactory<TStorage, TStorable> 
        where TStorage : class, ISessionStorage<TStorable>
        where TStorable : ISessionStorableItem
    {
        IProfilerStorageProvider<TStorage, TStorable> CreateStorageProvider(ProfilerSession session, ProfilerStorages additionalStorages, bool cloneStorages);

        IProfilerStorageProvider<TStorage, TStorable> CreateStorageProvider(ProfilerProject project, ProfilerStorages additionalStorages, bool cloneStorages);

        IProfilerStorageProvider<TStorage, TStorable> CreateStorageProvider(ProfilerStorages includeStorages, bool cloneStorages);

        IProfilerStorageProvider<TStorage, TStorable> CreateStorageProvider(TStorage singleStorage, bool cloneStorage);
    }
}
