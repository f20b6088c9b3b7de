/*
 * Fixes the storage of the generic storage item to a session storage of one storable reference
 * type. Name, storage type, collection and clone flag pass to the base unchanged.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Storage;

using GaltaVan;

using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal class StorableStorageItem<TStorable> : StorableStorageItem<ISessionStorage<TStorable>, TStorable>
		where TStorable : class, ISessionStorableItem
    {
        public StorableStorageItem(string name, ProfilerStorageType storageType,
            ISessionStorage<TStorable> collection,
            bool cloneStorage)
            : base(name, storageType, collection, cloneStorage)
        { }
    }
}
