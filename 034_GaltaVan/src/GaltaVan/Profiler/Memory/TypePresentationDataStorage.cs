/*
 * Keeps the set of per-type presentation items for a session, finds them by exact type name,
 * copies them into new storages, and loads or saves them as XML. A nesting counter batches change
 * notifications: while it is above zero, changes only set a pending flag, and the ResumeChange
 * that brings it back to zero raises Changed once. Changes reach OnSizeAffectingSettingsChanged
 * both from the collection's change events and directly from the items' setters. SuspendChange and
 * ResumeChange must be called in pairs, and each pair also brackets the collection's BeginUpdate
 * and EndUpdate.
 */
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Core.Serialization;
using GaltaVan.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace GaltaVan.Profiler.Memory
{
    public class TypePresentationDataStorage : ISessionStorage<TypePresentationData>
    {
        public const SyntaxLanguage TypeTextLanguage = SyntaxLanguage.Reflection;

        public const TypeNameOptions TypeTextOptions
            = TypeNameOptions.IncludeNamespaceAndName
            | TypeNameOptions.IncludePublicKey
            | TypeNameOptions.IncludeGenericArguments
            | TypeNameOptions.IncludeInternalAssemblies;

        /// <summary>
        /// Depth of nested SuspendChange calls; Changed is raised directly only while this is zero.
        /// </summary>
        private int suspendChange;
        /// <summary>
        /// Set when a change arrives during a suspension, and cleared when the last ResumeChange
        /// raises Changed.
        /// </summary>
        private bool pendingChange;
        private ObservableHashSet<TypePresentationData>? collection = new ObservableHashSet<TypePresentationData>();

        internal TypePresentationDataStorage()
        {
            this.collection.CollectionChanged += this.OnCollectionChanged;
        }

        /// <summary>
        /// The collection handler is attached only after loading, so collection events raised while
        /// filling never reach it. Item setters still mark a change as pending, and ResumeChange
        /// raises it while nothing can yet be subscribed to Changed.
        /// </summary>
        internal TypePresentationDataStorage(Stream stream)
        {
            TypesPresentationData data = (TypesPresentationData)SerializationTypeMapper.GetXmlSerializer(typeof(TypesPresentationData)).Deserialize(stream);

            this.FromSerializable(data);
            this.collection.CollectionChanged += this.OnCollectionChanged;
        }

        /// <summary>
        /// Items are rebuilt through Assign before the handler is attached, as in the stream
        /// constructor.
        /// </summary>
        private TypePresentationDataStorage(TypePresentationDataStorage other)
        {
            this.Assign(other);
            this.collection.CollectionChanged += this.OnCollectionChanged;
        }

        #region ISessionStorable implementation
        public event EventHandler? Changed;

        public ICollection<TypePresentationData> Collection => this.collection!;

        /// <summary>
        /// Clears the set and adds items bound to this storage rather than to other's. Everything
        /// runs inside one suspension, so subscribers get at most one Changed at the end, even if
        /// an add throws.
        /// </summary>
        public void Assign(ISessionStorage<TypePresentationData> other)
        {
            this.SuspendChange();
            try
            {
                this.collection!.Clear();
                foreach (var item in other.Collection)
                {
                    this.collection.Add(new TypePresentationData(this, item));
                }
            }
            finally
            {
                this.ResumeChange();
            }
        }

        /// <summary>
        /// Writes the same shape that the stream constructor reads back.
        /// </summary>
        internal void Save(Stream stream)
        {
            var data = ToSerializable();
            SerializationTypeMapper.XmlSerialize(stream, data);
        }

        /// <summary>
        /// Linear search by exact type name. When nothing matches, a new item with that name is
        /// created, added and returned, so repeated calls with one name return the same item.
        /// </summary>
        public TypePresentationData GetOrAddPresentationData(string typeName)
        {
            foreach (var item in this.collection!)
            {
                if (item.TypeName == typeName)
                    return item;
            }

            var result = new TypePresentationData(this, typeName);
            this.collection!.Add(result);
            return result;
        }

        /// <summary>
        /// Same search as GetOrAddPresentationData, but it returns null instead of adding an item.
        /// </summary>
        public TypePresentationData? GetPresentationData(string typeName)
        {
            foreach (var item in this.collection!)
            {
                if (item.TypeName == typeName)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// The clone's items are new objects bound to the clone, and the clone does not share this
        /// storage's Changed subscribers.
        /// </summary>
        public ISessionStorage<TypePresentationData> Clone()
        {
            return new TypePresentationDataStorage(this);
        }

        /// <summary>
        /// Ends the collection update, then lowers the depth. Example: two SuspendChange calls
        /// followed by three changes leave Changed unraised after the first ResumeChange, and the
        /// second ResumeChange raises it once.
        /// </summary>
        public void ResumeChange()
        {
            this.collection!.EndUpdate(true);

            this.suspendChange--;
            if (this.suspendChange == 0 && this.pendingChange)
            {
                this.pendingChange = false;
                this.Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the depth before starting the collection update, so changes made during
        /// BeginUpdate are already deferred.
        /// </summary>
        public void SuspendChange()
        {
            this.suspendChange++;
            this.collection!.BeginUpdate();
        }
        #endregion ISessionStorable implementation
        /// <summary>
        /// Every collection change counts as a size-affecting change, whatever its kind.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnSizeAffectingSettingsChanged();
        }

        /// <summary>
        /// Null data, or data without Types, leaves the collection empty. Each loaded item gets its
        /// field paths and layout data through the public setters, and all of it runs inside one
        /// suspension.
        /// </summary>
        private void FromSerializable(TypesPresentationData data)
        {
            this.SuspendChange();
            try
            {
                this.collection!.Clear();
                if (data != null)
                {
                    if (data.Types != null)
                    {
                        foreach (var item in data.Types)
                        {
                            var storageItem = new TypePresentationData(this, item.TypeName);

                            storageItem.SetFieldPaths(Array.ConvertAll<GaltaVan.NetMemProfiler.Core.Serialization.AdditionalFieldPath, AdditionalFieldPath>(item.FieldPaths, p => new AdditionalFieldPath(p.FieldIndex, p.FieldPath)));
                            storageItem.SetLayoutData(item.LayoutData);

                            this.collection.Add(storageItem);
                        }
                    }
                }
            }
            finally
            {
                this.ResumeChange();
            }
        }

        internal TypesPresentationData ToSerializable()
        {
            var data = new TypesPresentationData
            {
                Types = this.collection!.Select(i => i.ToSerializable()).ToArray()
            };
            return data;
        }

        /// <summary>
        /// Raises Changed at once when no suspension is active; otherwise it only records that one
        /// is pending.
        /// </summary>
        internal void OnSizeAffectingSettingsChanged()
        {
            if (this.suspendChange == 0)
                this.Changed?.Invoke(this, EventArgs.Empty);
            else
                this.pendingChange = true;
        }
    }
}
