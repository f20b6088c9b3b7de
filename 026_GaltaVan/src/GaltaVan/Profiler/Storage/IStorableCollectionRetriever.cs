using GaltaVan.NetMemProfiler;

namespace GaltaVan.Profiler.Storage
{
    /// <summary>
    /// A <see cref="IStorableCollectionRetriever{TStorageCollection,TStorableItem}"/> is used
    /// to retrieve the <see cref="ISessionStorage{TStorableItem}"/>s from various sources
    /// and initiate the collections, in a similar manner to 
    /// <see cref="ISessionStorageFactory{TItem}"/>.
    /// </summary>
    public interface IStorableCollectionRetriever<TStorage, TStorable> 
        where TStorage : class, ISessionStorage<TStorable>
        where TStorable : ISessionStorableItem
    {
        /// <summary>
        /// One retrieval method per source: session, project and application default.
        /// </summary>
        TStorage GetSessionCollection(ProfilerSession session);

        TStorage GetProjectCollection(ProfilerProject project);

        TStorage GetDefaultCollection(ProfilerApplication application);
    }
}
