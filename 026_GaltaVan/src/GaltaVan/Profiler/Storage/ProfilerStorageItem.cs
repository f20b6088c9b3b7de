using DevExpress.Data.Utils;
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Storage
{
    /// <summary>
    /// Base class for an item representing an <see cref="ISessionStorage{TStorable}"/>.
    /// </summary>
    /// <typeparam name="TStorable">The <see cref="ISessionStorableItem"/> type that can be stored in the storage.</typeparam>
    public class ProfilerStorageItem<TStorage, TStorable> : IEquatable<ProfilerStorageItem<TStorage, TStorable>>
        where TStorage : class, ISessionStorage<TStorable>
        where TStorable : ISessionStorableItem
    {
        /// <summary>
        /// Wraps one storage with a display name, a storage type and an enabled flag.
        /// </summary>
        private string m_name;
        private ProfilerStorageType m_storageType;
        private bool m_enabled;
        private TStorage m_actualStorage;

        internal ProfilerStorageItem(string name, ProfilerStorageType storageType, TStorage storage, bool enabled)
        {
            this.m_name = name;
            this.m_storageType = storageType;
            this.m_actualStorage = storage;
            this.m_enabled = enabled;
        }

        /// <summary>
        /// Gets the display name of this storage item.
        /// </summary>
        public string Name
        {
            get { return this.m_name; }
            // Changing the name raises no notification, so a bound view will not refresh by
            // itself.
            internal set
            {
                if (this.m_name != value)
                {
                    this.m_name = value;
                }
            }
        }

        /// <summary>
        /// Gets whether this storage is enabled, i.e. whether it can be used as a <em>destination</em> storage.
        /// </summary>
        internal bool Enabled
        {
            get { return this.m_enabled; }
        }

        /// <summary>
        /// Gets the profiler storage type.
        /// </summary>
        internal ProfilerStorageType Type
        {
            get { return m_storageType; }
        }

        /// <summary>
        /// Gets the actual storage for this item.
        /// </summary>
        internal TStorage Storage
        {
            get { return this.m_actualStorage; }
        }

        public override string ToString()
        {
            return m_name;
        }

        /// <summary>
        /// When either side has a storage, items are equal only if they share the same storage
        /// instance; only when both have none is the storage type compared.
        /// </summary>
        public bool Equals(ProfilerStorageItem<TStorage, TStorable> other)
        {
            if (other != null)
            {
                if (this.m_actualStorage != null || other.m_actualStorage != null)
                    return this.m_actualStorage == other.m_actualStorage;
                else
                    return other.m_storageType == m_storageType;
            }
            else
                return false;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ProfilerStorageItem<TStorage, TStorable>);
        }

        /// <summary>
        /// Hashes only the storage type, which equal items always share, so the hash stays
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return m_storageType.GetHashCode();
        }
    }

    /// <summary>
    /// Base class for an item representing an <see cref="ISessionStorage{TStorable}"/>.
    /// </summary>
    /// <typeparam name="TStorable">The <see cref="ISessionStorableItem"/> type that can be stored in the storage.</typeparam>
    public class ProfilerStorageItem<TStorable> : ProfilerStorageItem<ISessionStorage<TStorable>, TStorable>, IEquatable<ProfilerStorageItem<TStorable>>
        where TStorable : ISessionStorableItem
    {
        public ProfilerStorageItem(string name, ProfilerStorageType destination, ISessionStorage<TStorable> actualDestination, bool enabled)
            : base(name, destination, actualDestination, enabled)
        {
        }

        /// <summary>
        /// Typed overload for IEquatable of the derived type; it applies the base rules.
        /// </summary>
        public bool Equals(ProfilerStorageItem<TStorable> other)
        {
            return base.Equals(other);
        }
    }

    /// <summary>
    /// Base class for an item representing an <see cref="ISessionStorage{TStorable}"/>.
    /// </summary>
    /// <typeparam name="TStorable">The <see cref="ISessionStorableItem"/> type that can be stored in the storage.</typeparam>
    public class StorableStorageItem<TStorage, TStorable> : ProfilerStorageItem<TStorage, TStorable>
        where TStorage : class, ISessionStorage<TStorable>
        where TStorable : ISessionStorableItem
    {
        /// <summary>
        /// Copy the edits are written back to by ApplyChanges.
        /// </summary>
        private TStorage m_originalStorage;
        private bool m_modified;
        private WeakEventHandler<StorableStorageItem<TStorage, TStorable>, EventArgs, EventHandler> storageChangedHandler;

        public event EventHandler Modified;

        /// <summary>
        /// With cloneStorage set the item works on a copy of the storage, written back by
        /// ApplyChanges; else on the storage itself.
        /// </summary>
        internal StorableStorageItem(string name, ProfilerStorageType storageType, TStorage storage, bool cloneStorage)
            : base(name, storageType, cloneStorage ? (TStorage)storage.Clone() : storage, true)
        {
            this.m_originalStorage = storage;
            this.Storage.Changed += this.clonedCollection_Changed;
        }

        /// <summary>
        /// Marks the item dirty and raises Modified on any change of the watched collection.
        /// </summary>
        private void clonedCollection_Changed(object sender, EventArgs e)
        {
            m_modified = true;
            Modified?.Invoke(this, EventArgs.Empty);
        }

        internal bool IsModified
        {
            get { return m_modified; }
        }

        /// <summary>
        /// Adds the specified items to this profiler collection
        /// </summary>
        /// <param name="storable">The storable items to add.</param>
        internal void Add(TStorable storable)
        {
            // Skips storables that are already present, so the collection never holds the same
            // item twice.
            if (!this.Storage.Collection.Contains(storable))
                this.Storage.Collection.Add(storable);
        }

        /// <summary>
        /// Removes the specified storable from this profiler collection
        /// </summary>
        /// <param name="storable">The items to remove.</param>
        internal bool Remove(TStorable storable)
        {
            return this.Storage.Collection.Remove(storable);
        }

        internal TStorage OriginalStorage
        {
            get { return m_originalStorage; }
        }

        internal void ApplyChanges()
        {
            // Write-back only happens when there are changes and the edited storage is a different
            // instance from the original, so a storage is never assigned onto itself.
            if (m_modified && m_originalStorage != this.Storage)
            {
                m_originalStorage.Assign(this.Storage);
            }

            // The flag is cleared even when nothing was written.
            m_modified = false;
        }
    }

    /// <summary>
    /// Groups one or more storages under one display name.
    /// </summary>
    public class CombinedStoragesItem<TStorage, TStorable>
        where TStorage : class, ISessionStorage<TStorable>
        where TStorable : ISessionStorableItem
    {
        internal readonly string Name;
        internal readonly StorableStorageItem<TStorage, TStorable>[] Storages;

        internal CombinedStoragesItem(StorableStorageItem<TStorage, TStorable> storage)
        {
            this.Name = storage.Name;
            this.Storages = new StorableStorageItem<TStorage, TStorable>[] { storage };
        }

        internal CombinedStoragesItem(string name, StorableStorageItem<TStorage, TStorable>[] storages)
        {
            this.Name = name;
            this.Storages = storages;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class StorableItem<TStorage, TStorable>
        where TStorage : class, ISessionStorage<TStorable>
        where TStorable : class, ISessionStorableItem
    {
        private StorableStorageItem<TStorage, TStorable> m_storage;
        private TStorable m_value;

        protected StorableItem(StorableStorageItem<TStorage, TStorable> storage, TStorable value)
        {
            this.m_storage = storage;

            this.m_value = value;
        }

        public StorableStorageItem<TStorage, TStorable> Storage
        {
            get { return this.m_storage; }

            // Moving the value to another storage removes it from the old one before adding it to
            // the new one; null on either side skips that step.
            set
            {
                if (this.m_storage != value)
                {
                    if (this.m_storage != null)
                    {
                        this.m_storage.Remove(m_value);
                    }

                    this.m_storage = value;
                    if (this.m_storage != null)
                    {
                        this.m_storage.Add(m_value);
                    }
                }
            }
        }

        public TStorable Value
        {
            get { return m_value; }
            protected set
            {
                // Replaces the value inside the current storage; this assumes a storage is set,
                // since m_storage is used without a null check.
                if (m_value != value)
                {
                    this.m_storage.Remove(m_value);
                    this.m_value = value;
                    this.m_storage.Add(m_value);
                }
            }
        }
    }
}
