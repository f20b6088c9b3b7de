/*
 * Narrows the generic combined-storages item to session storages of a single storable type, so
 * callers name only the item type. Both constructors pass their arguments to the base unchanged.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Storage;

using GaltaVan;

using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
	internal class CombinedStoragesItem<TStorable> : CombinedStoragesItem<ISessionStorage<TStorable>, TStorable>
		where TStorable : ISessionStorableItem
	{
		internal CombinedStoragesItem(StorableStorageItem<ISessionStorage<TStorable>, TStorable> storage)
			: base(storage)
		{
		}

		/// <summary>
		/// Takes a display name and several storages to combine under it.
		/// </summary>
		internal CombinedStoragesItem(string name, StorableStorageItem<ISessionStorage<TStorable>, TStorable>[] storages)
			: base(name, storages)
		{
		}
	}
}
