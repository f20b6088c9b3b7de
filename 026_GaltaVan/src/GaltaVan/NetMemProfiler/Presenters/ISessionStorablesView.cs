/*
 * Generic view for picking among combined and separate storages of session-storable items and
 * listing their entries. Presenters push storages and items in through the Set methods and react
 * to selection-changed, apply, reset-default and remove-item events.
 */
using System;
using System.ComponentModel;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Presenters
{
    interface ISessionStorablesView<TStorableItem>
        where TStorableItem : class, ISessionStorableItem
    {
        event EventHandler SelectedStorageChanged;
        /// <summary>
        /// A CancelEventHandler lets a handler set Cancel to stop the apply.
        /// </summary>
        event CancelEventHandler ApplyClick;
        event EventHandler ResetDefaultClick;
        event EventHandler<StorableItemEventArgs<TStorableItem>> RemoveItemClick;

        CombinedStoragesItem<TStorableItem> SelectedStorage { get; set; }

        void SetStorages(CombinedStoragesItem<TStorableItem>[] combinedStorages, StorableStorageItem<TStorableItem>[] separateStorages);

        void SetStorableItems(StorableItem<TStorableItem>[] storableItems);
    }
}
