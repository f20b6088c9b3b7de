/*
 * Holds the display settings kept for one type: its name, up to eight extra field paths each bound
 * to a free slot index, and optional layout bytes, plus a read-only list of retrieved field values
 * tagged with a single state. SetFieldPaths and SetLayoutData report to the owning
 * TypePresentationDataStorage, which uses that to raise or defer its Changed event. ToSerializable
 * maps the settings into the serialization type of the same name.
 */
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Core.Serialization;
using GaltaVan.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TypeCode = System.TypeCode;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Contains the retrieved fields of an instance.
    /// </summary>
    /// <remarks>
    /// Don't this class call the serialized field data, since there is already a managed serialized field data type.
    /// </remarks>
    public sealed class RetrievedFieldDataCollection : ReadOnlyCollection<RetrievedFieldData>
    {
        /// <summary>
        /// One state value drives all three properties below, so HasMissingFields and IsTruncated
        /// can never both be true.
        /// </summary>
        private readonly RetrievedFieldsState state;

        public RetrievedFieldDataCollection(RetrievedFieldData[] fields, RetrievedFieldsState state) : base(fields)
        {
            this.state = state;
        }

        /// <summary>
        /// Shared empty instance in the Normal state, so both flags read false.
        /// </summary>
        public static readonly RetrievedFieldDataCollection Empty = new RetrievedFieldDataCollection(new RetrievedFieldData[0], RetrievedFieldsState.Normal);

        public bool HasMissingFields => this.state == RetrievedFieldsState.MissingFields;

        public bool IsTruncated => this.state == RetrievedFieldsState.IsTruncated;

        public RetrievedFieldsState State => this.state;
    }

    public class TypePresentationData : ISessionStorableItem
    {
        /// <summary>
        /// Upper bound on field paths per type; their slot indices run from 0 to 7.
        /// </summary>
        public const int MaxAdditionalFields = 8;

        /// <summary>
        /// Owning storage, told about field path and layout changes so it can raise Changed.
        /// </summary>
        private TypePresentationDataStorage storage;
        private AdditionalFieldPath[] additionalFields;
        /// <summary>
        /// Null until SetLayoutData stores bytes; HasLayoutData treats null and empty alike.
        /// </summary>
        private byte[] layoutData;

        private string? typeName;

        /// <summary>
        /// Used when another storage takes over an item: it keeps the name and references the same
        /// field path and layout arrays as other rather than copying them.
        /// </summary>
        internal TypePresentationData(TypePresentationDataStorage storage, TypePresentationData other)
        {
            ArgumentChecker.NotNull(storage, nameof(storage));
            ArgumentChecker.NotNull(other, nameof(other));
            this.storage = storage;
            this.typeName = other.typeName;
            this.additionalFields = other.additionalFields;
            this.layoutData = other.layoutData;
        }

        /// <summary>
        /// Requires a non-empty type name; starts with no field paths and no layout data.
        /// </summary>
        internal TypePresentationData(TypePresentationDataStorage storage, string typeName)
        {
            ArgumentChecker.NotNull(storage, nameof(storage));

            ArgumentChecker.NotNullOrEmpty(typeName, nameof(typeName));
            this.storage = storage;
            this.typeName = typeName;
            this.additionalFields = ArrayUtilities<AdditionalFieldPath>.Empty;
        }

        /// <summary>
        /// The layout bytes go through GetLayoutData, so the serialized object gets its own copy.
        /// </summary>
        internal GaltaVan.NetMemProfiler.Core.Serialization.TypePresentationData ToSerializable()
        {
            var data = new GaltaVan.NetMemProfiler.Core.Serialization.TypePresentationData
            {
                TypeName = this.typeName,
                LayoutData = this.GetLayoutData(),
                FieldPaths = this.FieldPaths.Select(p => new GaltaVan.NetMemProfiler.Core.Serialization.AdditionalFieldPath { FieldIndex = p.FieldIndex, FieldPath = p.FieldPath }).ToArray()
            };
            return data;
        }

        public IReadOnlyList<AdditionalFieldPath> FieldPaths => additionalFields;

        public bool IsSessionSpecific => false;

        /// <summary>
        /// Returns a clone, so a caller cannot change the stored bytes; null when no layout has
        /// been set.
        /// </summary>
        public byte[]? GetLayoutData()
        {
            return (byte[]?)this.layoutData?.Clone();
        }

        public bool HasLayoutData
        {
            get
            {
                var data = this.layoutData;
                return data != null && data.Length > 0;
            }
        }

        public string Name => typeName!;

        public string TypeName => typeName!;

        /// <summary>
        /// A null argument clears all paths. The array is replaced as a whole, and then the storage
        /// is notified.
        /// </summary>
        public void SetFieldPaths(IEnumerable<AdditionalFieldPath>? fieldPaths)
        {
            this.additionalFields = fieldPaths == null ? ArrayUtilities<AdditionalFieldPath>.Empty : fieldPaths.ToArray();
            this.storage.OnSizeAffectingSettingsChanged();
        }

        /// <summary>
        /// Returns false for an empty path and true without change when the path already exists.
        /// Otherwise the path takes the lowest free slot. Example: with slots 0 and 2 in use, a new
        /// path gets slot 1; with all 8 slots taken it returns false.
        /// </summary>
        public bool AddFieldPath(string fieldPath)
        {
            if (string.IsNullOrEmpty(fieldPath))
                return false;

            bool[] indexUsed = new bool[MaxAdditionalFields];
            for (int i = 0; i < this.additionalFields.Length; i++)
            {
                if (this.additionalFields[i].FieldPath == fieldPath)
                    return true;

                indexUsed[this.additionalFields[i].FieldIndex] = true;
            }

            int index = -1;
            for (int i = 0; i < indexUsed.Length; i++)
            {
                if (!indexUsed[i])
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                this.additionalFields = ArrayHelper.NullAdd(this.additionalFields, new AdditionalFieldPath(index, fieldPath));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches from the end, removes the first match found and returns its slot index, which
        /// the next AddFieldPath can reuse; returns -1 when the path is absent.
        /// </summary>
        public int RemoveFieldPath(string fieldPath)
        {
            for (int i = this.additionalFields.Length - 1; i >= 0; i--)
            {
                if (this.additionalFields[i].FieldPath == fieldPath)
                {
                    int indexRemoved = this.additionalFields[i].FieldIndex;
                    ArrayHelper.RemoveAt<AdditionalFieldPath>(ref this.additionalFields, i);
                    return indexRemoved;
                }
            }

            return -1;
        }

        /// <summary>
        /// A null argument stores null, so HasLayoutData becomes false. Otherwise the bytes are
        /// copied into a new array before the storage is notified.
        /// </summary>
        public void SetLayoutData(IEnumerable<byte> layoutData)
        {
            this.layoutData = layoutData?.ToArray();
            this.storage.OnSizeAffectingSettingsChanged();
        }
    }

    /// <summary>
    /// Immutable pairing of a slot index with the field path that occupies it.
    /// </summary>
    public struct AdditionalFieldPath
    {
        private readonly int index;
        private readonly string fieldPath;

        public AdditionalFieldPath(int fieldIndex, string fieldPath)
        {
            this.index = fieldIndex;
            this.fieldPath = fieldPath;
        }

        public int FieldIndex => index;

        public string FieldPath => fieldPath;
    }
}
