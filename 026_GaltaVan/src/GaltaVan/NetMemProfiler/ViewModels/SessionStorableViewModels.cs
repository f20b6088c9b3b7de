/*
 * Generic helpers that fix the storage type to ISessionStorage of the item type, plus a view model
 * that exposes storages, items, selection and commands for editing session-stored items.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Storage;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Presenters;
using DevExpress.Mvvm;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class CombinedStoragesItem<TStorable> : CombinedStoragesItem<ISessionStorage<TStorable>, TStorable>
        where TStorable : ISessionStorableItem
    {
        /// <summary>
        /// Wraps a single storage. The other constructor groups several storages under one name.
        /// </summary>
        internal CombinedStoragesItem(StorableStorageItem<ISessionStorage<TStorable>, TStorable> storage) : base(storage)
        {
        }

        internal CombinedStoragesItem(string name, StorableStorageItem<ISessionStorage<TStorable>, TStorable>[] storages) : base(name, storages)
        {
        }
    }

    public class SessionStorablesViewModel<TStorableItem> : ObservableBase
                where TStorableItem: class, ISessionStorableItem
    {
        /// <summary>
        /// The collection is created once and exposed without a setter, so bindings always share
        /// the same instance and change it only by adding or removing items.
        /// </summary>
        public ObservableCollection<StorableItem<TStorableItem>> SelectedItems { get; } = new ObservableCollection<StorableItem<TStorableItem>>();
        public SessionStorablesViewModel()
        {

        }

        /// <summary>
        /// The commands and collections have setters that only code in this assembly can call, so
        /// whoever creates the view model supplies them.
        /// </summary>
        public ICommand ApplyCommand { get; protected internal set; }

        public ICommand RemoveItemCommand { get; protected internal set; }

        public ICommand ResetDefaultCommand { get; protected internal set; }

        public virtual IReadOnlyCollection<CombinedStoragesItem<TStorableItem>> CombinedStorages
        { get; protected internal set; }

        public virtual bool? DialogResult
        { get; protected internal set; }

        public virtual CombinedStoragesItem<TStorableItem> SelectedStorage
        { get; set; }

        public virtual IReadOnlyCollection<StorableStorageItem<TStorableItem>> SeparateStorages
        { get; protected internal set; }

        public virtual IReadOnlyCollection<StorableItem<TStorableItem>> StorableItems
        { get; protected internal set; }

        /// <summary>
        /// This is an empty, overridable hook with no caller in this class.
        /// </summary>
        protected virtual void OnStorableItemsChanged()
        {
        }
    }

    public class StorableItem<TStorable> : StorableItem<ISessionStorage<TStorable>, TStorable>
        where TStorable : class, ISessionStorableItem
    {
        public StorableItem(StorableStorageItem<ISessionStorage<TStorable>, TStorable> storage, TStorable value) : base(storage, value)
        {
        }
    }

    public class StorableStorageItem<TStorable> : StorableStorageItem<ISessionStorage<TStorable>, TStorable>
        where TStorable : class, ISessionStorableItem
    {
        /// <summary>
        /// The name, storage type, collection and cloneStorage flag are all passed unchanged to the
        /// base class.
        /// </summary>
        public StorableStorageItem(string name, ProfilerStorageType storageType, ISessionStorage<TStorable> collection, bool cloneStorage) :
            base(name, storageType, collection, cloneStorage)
        {
        }
    }
}
