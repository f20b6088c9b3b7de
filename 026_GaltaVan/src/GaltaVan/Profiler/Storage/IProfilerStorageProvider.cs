/*
 * Disposable provider of storages for session-storable items. It exposes the source storage type,
 * a default storage, the available storages and the items combined from them, raises events when
 * either list changes, and applies pending edits through ApplyChanges.
 */
using System;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Storage
{
    public interface IProfilerStorageProvider<TStorage, TStorable> : IDisposable
        where TStorage : class, ISessionStorage<TStorable>
        where TStorable : ISessionStorableItem
    {
        event EventHandler AvailableStoragesChanged;
        event EventHandler CombinedItemsChanged;

        ProfilerStorageType SourceStorageType { get; }

        StorableStorageItem<TStorage, TStorable>  DefaultStorage { get;  }

        ReadOnlyCollection<StorableStorageItem<TStorage, TStorable>> AvailableStorages { get; }

        ReadOnlyCollection<TStorable> CombinedItems { get; }

        void ApplyChanges();
    }
}
