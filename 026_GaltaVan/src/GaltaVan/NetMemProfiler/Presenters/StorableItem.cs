/*
 * Shortens the generic storable item for session storages, so an item needs only its storable
 * type. That type must be a reference type implementing ISessionStorableItem.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Storage;

using GaltaVan;

namespace GaltaVan.NetMemProfiler.Presenters
{
	internal class StorableItem<TStorable> : StorableItem<ISessionStorage<TStorable>, TStorable>
		where TStorable : class, ISessionStorableItem
	{
		public StorableItem(StorableStorageItem<ISessionStorage<TStorable>, TStorable> storage,
			TStorable value)
			: base(storage, value)
		{
		}
	}
}
