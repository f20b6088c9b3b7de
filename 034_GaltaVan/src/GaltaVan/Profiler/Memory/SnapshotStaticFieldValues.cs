/*
 * Stores static field values from a memory snapshot, split up by CorElementType so that each
 * primitive kind is read, written and returned with its own encoding. A field's element type is
 * used as an index into a table of per-type stores, with an enum first resolved to its underlying
 * field's type. Each store maps a field metadata token to (app domain id, value) pairs. All
 * reference-like element types share one store of TypeInstanceId values. Serialization writes that
 * shared store first and then each other non-null slot in table order, and reading must follow the
 * same order with the same currentVersion flag.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Collection class for static field values read from snapshots.
    /// </summary>
    internal class SnapshotStaticFieldValues 
    {
        static readonly ILogger logger = LoggerManager.GetLogger("-GaltaVan.Profiler.Memory.SnapshotStaticFieldValues");

        /// <summary>
        /// Indexed by the numeric CorElementType value, so slot positions must match the enum:
        /// BOOLEAN is 2, I4 is 8, OBJECT is 0x1C and SZARRAY is 0x1D. A null slot marks an element
        /// type whose values are not stored.
        /// </summary>
        SnapshotStaticFieldValuesByType[] fieldValuesByType;

        /// <summary>
        /// One store shared by the STRING, VALUETYPE, CLASS, ARRAY, OBJECT and SZARRAY slots, so
        /// reference values of all these kinds go into a single token-keyed dictionary.
        /// </summary>
        ReferenceFieldValues referenceFieldValues = new ReferenceFieldValues();

        internal SnapshotStaticFieldValues(bool currentVersion)
        {
            this.fieldValuesByType = new SnapshotStaticFieldValuesByType[]{
                null, // END
                null, // VOID
                new BooleanFieldValues(),
                new CharFieldValues(),
                new SByteFieldValues(),
                new ByteFieldValues(),
                new Int16FieldValues(),
                new UInt16FieldValues(),
                new Int32FieldValues(),
                new UInt32FieldValues(),
                new Int64FieldValues(),
                new UInt64FieldValues(),
                new SingleFieldValues(),
                new DoubleFieldValues(),
                referenceFieldValues, // STRING
                currentVersion?(SnapshotStaticFieldValuesByType)new UInt64FieldValues():new UInt32FieldValues(), // PTR
                null, // BYREF
                referenceFieldValues, // VALUETYPE
                referenceFieldValues, // CLASS
                null, // VAR
                referenceFieldValues, // ARRAY
                null, // GENERICINST
                null, // TYPEDBYREF
                null,
                currentVersion?(SnapshotStaticFieldValuesByType)new Int64FieldValues():new Int32FieldValues(), // I
                currentVersion?(SnapshotStaticFieldValuesByType)new UInt64FieldValues():new UInt32FieldValues(), // U
                null,
                null, // FNPTR
                referenceFieldValues, // OBJECT
                referenceFieldValues // SZARRAY
            };
        }

        /// <summary>
        /// Chains to the table-building constructor so the stores exist before any bytes are
        /// consumed.
        /// </summary>
        internal SnapshotStaticFieldValues(bool currentVersion, SnapshotReader reader) : this(currentVersion)
        {
            // The shared reference store is read once here, and the loop then skips every slot
            // that points at it, mirroring WriteSnapshotValues.
            this.referenceFieldValues.Read(reader);
            foreach (SnapshotStaticFieldValuesByType fieldValues in this.fieldValuesByType)
            {
                if (fieldValues != null && fieldValues != this.referenceFieldValues)
                {
                    fieldValues.Read(reader);
                }
            }
        }

        internal void WriteSnapshotValues(BinaryWriter writer)
        {
            this.referenceFieldValues.Write(writer);
            foreach (SnapshotStaticFieldValuesByType fieldValues in this.fieldValuesByType)
            {
                // Without this identity check the shared store would be written again for each of
                // its slots, and the reader, which reads it once, would fall out of step.
                if (fieldValues != null && fieldValues != this.referenceFieldValues)
                {
                    fieldValues.Write(writer);
                }
            }
        }

        /// <summary>
        /// Dispatches on the field's resolved element type. END, which getElementType also returns
        /// for an unresolvable enum, and indexes past the table's end both yield an empty array.
        /// </summary>
        internal StaticFieldValue[] GetValues(TypeField staticField, ProfilerSession session)
        {
            CorElementType elemType = getElementType(staticField);
            if (elemType != CorElementType.END && ((int)elemType)<this.fieldValuesByType.Length && this.fieldValuesByType[(int)elemType] != null)
            {
                // Null slots, such as BYREF or VAR, fall through to the empty result.
                return this.fieldValuesByType[(int)elemType].GetValues(staticField.MetadataToken, session);
            } else
            {
                return ArrayUtilities<StaticFieldValue>.Empty;
            }
        }

        /// <summary>
        /// Records a reference value that arrives outside the field-value stream, such as the
        /// static roots that SnapshotRoots reads for snapshots below version 1120, with app domain
        /// 0. A field is accepted only when its slot is the shared reference store itself; any
        /// other element type is logged as a mismatch and dropped.
        /// </summary>
        internal void AddRoot(TypeField staticField, uint appDomainId, TypeInstanceId reference)
        {
            CorElementType elemType = getElementType(staticField);

            bool readError = false;
            if (elemType != CorElementType.END && ((int)elemType) < this.fieldValuesByType.Length)
            {
                var entry = this.fieldValuesByType[(int)elemType];
                if (entry == this.referenceFieldValues)
                {
                    try
                    {
                        entry.AddRoot(staticField.MetadataToken, appDomainId, (object)reference);
                    }
                    catch (InvalidCastException)
                    {
                        readError = true;
                    }
                } else
                {
                    readError = true;
                }
            } else
            {
                readError = true;
            }

            if (readError)
            {
                logger.Warn("Mismatched static field reference value: " + staticField.Name + ", ElementType: " + elemType.ToString() + ", Value: " + reference.ToString());
            }
        }

        /// <summary>
        /// Reads one value straight from the reader in the slot's encoding, for example 4 bytes for
        /// an I4 field or 8 for R8. When the slot is null or the type is END, nothing is read and
        /// only a warning is logged, so the reader's position is left where it was.
        /// </summary>
        internal void AddRoot(TypeField staticField, uint appDomainId, SnapshotReader reader)
        {
            CorElementType elemType = getElementType(staticField);

            bool readError = false;
            if (elemType != CorElementType.END && ((int)elemType) < this.fieldValuesByType.Length)
            {
                var entry = this.fieldValuesByType[(int)elemType];
                if (entry != null)
                {
                    try
                    {
                        entry.AddRoot(staticField.MetadataToken, appDomainId, reader);
                    }
                    catch (InvalidCastException)
                    {
                        readError = true;
                    }
                } else
                {
                    readError = true;
                }
            } else
            {
                readError = true;
            }

            if (readError)
            {
                logger.Warn("Mismatched static field value: " + staticField.Name + ", ElementType: " + elemType.ToString());
            }
        }

        /// <summary>
        /// An enum field maps to the element type of the enum's single instance field. For example,
        /// an enum backed by int resolves to I4 and is stored with the Int32 values.
        /// </summary>
        private static CorElementType getElementType(TypeField staticField)
        {
            CorElementType elemType = staticField.ElementType;
            var fieldType = staticField.FieldType;
            if (fieldType != null && fieldType.IsEnum)
            {
                var enumFields = fieldType.GetInstanceFields();
                if (enumFields != null && enumFields.Length == 1)
                {
                    elemType = enumFields[0].ElementType;
                } else
                {
                    logger.Warn("Element type cannot be found for enum field.");
                    // END makes every caller treat the field as having no storage slot.
                    return CorElementType.END;
                }
            }

            return elemType;
        }

        /// <summary>
        /// Non-generic base, so that stores of different value types can share one table and be
        /// called the same way.
        /// </summary>
        private abstract class SnapshotStaticFieldValuesByType
        {
            internal abstract void AddRoot(uint fieldToken, uint appDomainId, object value);
            internal abstract void AddRoot(uint fieldToken, uint appDomainId, SnapshotReader reader);
            internal abstract StaticFieldValue[] GetValues(uint fieldToken, ProfilerSession session);
            internal abstract void Read(SnapshotReader reader);
            internal abstract void Write(BinaryWriter writer);
        }

        /// <summary>
        /// Each subclass only supplies how one value is read and written; the token-keyed lists and
        /// the block format live here.
        /// </summary>
        private abstract class SnapshotStaticFieldValuesByType<TFieldInfo> : SnapshotStaticFieldValuesByType
        {
            protected struct StaticFieldValueInfo
            {
                internal uint AppDomainId;
                internal TFieldInfo FieldValue;

                internal StaticFieldValueInfo(uint appDomainId, TFieldInfo fieldValue)
                {
                    this.AppDomainId = appDomainId;
                    this.FieldValue = fieldValue;
                }
            }

            /// <summary>
            /// Created on the first add, or by Read when the block has entries. It stays null for
            /// an empty store, and Write encodes that as a zero count.
            /// </summary>
            private Dictionary<uint, ThinList<StaticFieldValueInfo>> values;

            internal abstract TFieldInfo ReadValue(SnapshotReader reader);
            internal abstract void WriteValue(BinaryWriter writer, TFieldInfo fieldInfo);

            internal override void AddRoot(uint fieldToken, uint appDomainId, object value)
            {
                if (this.values == null)
                {
                    this.values = new Dictionary<uint, ThinList<StaticFieldValueInfo>>();
                }

                // On a new token, TryGetValue yields an empty default list. The list is taken out
                // of the dictionary as a value, so it must be stored back after Add or the new
                // item is lost.
                this.values.TryGetValue(fieldToken, out ThinList<StaticFieldValueInfo> list);
                list.Add(new StaticFieldValueInfo(appDomainId, (TFieldInfo)value));
                this.values[fieldToken] = list;
            }

            internal override void AddRoot(uint fieldToken, uint appDomainId, SnapshotReader reader)
            {
                if (this.values == null)
                {
                    this.values = new Dictionary<uint, ThinList<StaticFieldValueInfo>>();
                }

                this.values.TryGetValue(fieldToken, out ThinList<StaticFieldValueInfo> list);
                list.Add(new StaticFieldValueInfo(appDomainId, this.ReadValue(reader)));
                this.values[fieldToken] = list;
            }

            /// <summary>
            /// Entries come back in insertion order, each app domain id wrapped in an
            /// AppDomainThreadId. A missing token or dictionary gives the shared empty array.
            /// </summary>
            internal override StaticFieldValue[] GetValues(uint fieldToken, ProfilerSession session)
            {
                if (this.values != null && this.values.TryGetValue(fieldToken, out ThinList<StaticFieldValueInfo> entryValues))
                {
                    var result = new StaticFieldValue[entryValues.Count];
                    for (int i = 0; i < result.Length; i++)
                    {
                        var fieldValue = entryValues[i];
                        result[i] = new StaticFieldValue(new Runtime.AppDomainThreadId(fieldValue.AppDomainId), fieldValue.FieldValue);
                    }

                    return result;
                } 

                return ArrayUtilities<StaticFieldValue>.Empty;
            }

            /// <summary>
            /// Replaces the store's contents. Block layout: an Int32 field count, then for each
            /// field a UInt32 token, an Int32 entry count and that many pairs of UInt32 app domain
            /// id and value. Example: one Int32 field holding 5 in domain 1 reads as 1, token, 1,
            /// 1, 5.
            /// </summary>
            internal override void Read(SnapshotReader reader)
            {
                int count = reader.ReadInt32();
                logger.Info(String.Format(CultureInfo.InvariantCulture, "Reading {0} static field(s) of type {1}", count, typeof(TFieldInfo)));
                // A count of zero or less leaves the store null, matching the zero that Write
                // emits for a null dictionary.
                if (count > 0)
                {
                    this.values = new Dictionary<uint, ThinList<StaticFieldValueInfo>>(count);
                    for (int i = 0; i < count; i++)
                    {
                        uint fieldToken = reader.ReadUInt32();
                        int numSubEntries = reader.ReadInt32();
                        ThinList<StaticFieldValueInfo> list = default(ThinList<StaticFieldValueInfo>);
                        for (int j = 0; j < numSubEntries; j++)
                        {
                            uint appDomainId = reader.ReadUInt32();
  
                            list.Add(new StaticFieldValueInfo(appDomainId, this.ReadValue(reader)));
                        }

                        // Using Add rather than the indexer means a token repeated within a block
                        // throws ArgumentException instead of replacing the earlier list.
                        this.values.Add(fieldToken, list);
                    }
                }
                else
                {
                    this.values = null;
                }

                logger.Info("StaticFieldValues read");
            }

            internal override void Write(BinaryWriter writer)
            {
                if (this.values != null)
                {
                    writer.Write(this.values.Count);
                    foreach (KeyValuePair<uint, ThinList<StaticFieldValueInfo>> entry in this.values)
                    {
                        writer.Write(entry.Key);
                        writer.Write(entry.Value.Count);
                        foreach (var item in entry.Value)
                        {
                            writer.Write(item.AppDomainId);
                            this.WriteValue(writer, item.FieldValue);
                        }
                    }
                }
                else
                {
                    // Even an empty store writes its four-byte count, so the blocks after it stay
                    // aligned.
                    writer.Write(0);
                }
            }
        }

        /// <summary>
        /// Each leaf store pairs one reader call with the BinaryWriter overload of the same static
        /// type, so a value is written at the width it is read back with.
        /// </summary>
        private class BooleanFieldValues : SnapshotStaticFieldValuesByType<bool>
        {
            internal override bool ReadValue(SnapshotReader reader)
            {
                return reader.ReadBoolean();
            }

            internal override void WriteValue(BinaryWriter writer, bool value)
            {
                writer.Write(value);
            }
        }

        private class CharFieldValues : SnapshotStaticFieldValuesByType<char>
        {
            internal override char ReadValue(SnapshotReader reader)
            {
                return reader.ReadChar();
            }

            internal override void WriteValue(BinaryWriter writer, char value)
            {
                writer.Write(value);
            }
        }

        private class SByteFieldValues : SnapshotStaticFieldValuesByType<sbyte>
        {
            internal override sbyte ReadValue(SnapshotReader reader)
            {
                return reader.ReadSByte();
            }

            internal override void WriteValue(BinaryWriter writer, sbyte value)
            {
                writer.Write(value);
            }
        }

        private class ByteFieldValues : SnapshotStaticFieldValuesByType<byte>
        {
            internal override byte ReadValue(SnapshotReader reader)
            {
                return reader.ReadByte();
            }

            internal override void WriteValue(BinaryWriter writer, byte value)
            {
                writer.Write(value);
            }
        }

        private class Int16FieldValues : SnapshotStaticFieldValuesByType<short>
        {
            internal override short ReadValue(SnapshotReader reader)
            {
                return reader.ReadInt16();
            }

            internal override void WriteValue(BinaryWriter writer, short value)
            {
                writer.Write(value);
            }
        }

        private class UInt16FieldValues : SnapshotStaticFieldValuesByType<ushort>
        {
            internal override ushort ReadValue(SnapshotReader reader)
            {
                return reader.ReadUInt16();
            }

            internal override void WriteValue(BinaryWriter writer, ushort value)
            {
                writer.Write(value);
            }
        }

        private class Int64FieldValues : SnapshotStaticFieldValuesByType<long>
        {
            internal override long ReadValue(SnapshotReader reader)
            {
                return reader.ReadInt64();
            }

            internal override void WriteValue(BinaryWriter writer, long value)
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Used for U8, and as separate instances for PTR and U when currentVersion is true.
        /// </summary>
        private class UInt64FieldValues : SnapshotStaticFieldValuesByType<ulong>
        {
            internal override ulong ReadValue(SnapshotReader reader)
            {
                return reader.ReadUInt64();
            }

            internal override void WriteValue(BinaryWriter writer, ulong value)
            {
                writer.Write(value);
            }
        }

        private class SingleFieldValues : SnapshotStaticFieldValuesByType<float>
        {
            internal override float ReadValue(SnapshotReader reader)
            {
                return reader.ReadSingle();
            }

            internal override void WriteValue(BinaryWriter writer, float value)
            {
                writer.Write(value);
            }
        }

        private class DoubleFieldValues : SnapshotStaticFieldValuesByType<double>
        {
            internal override double ReadValue(SnapshotReader reader)
            {
                return reader.ReadDouble();
            }

            internal override void WriteValue(BinaryWriter writer, double value)
            {
                writer.Write(value);
            }
        }

        private class Int32FieldValues : SnapshotStaticFieldValuesByType<int>
        {
            internal override int ReadValue(SnapshotReader reader)
            {
                return reader.ReadInt32();
            }

            internal override void WriteValue(BinaryWriter writer, int value)
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Used for U4, and for PTR and U when currentVersion is false.
        /// </summary>
        private class UInt32FieldValues : SnapshotStaticFieldValuesByType<uint>
        {
            internal override uint ReadValue(SnapshotReader reader)
            {
                return reader.ReadUInt32();
            }

            internal override void WriteValue(BinaryWriter writer, uint value)
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Reference values are stored as the raw 32-bit instance id. ToValue converts on write and
        /// the TypeInstanceId constructor converts back on read.
        /// </summary>
        private class ReferenceFieldValues : SnapshotStaticFieldValuesByType<TypeInstanceId>
        {
            internal override TypeInstanceId ReadValue(SnapshotReader reader)
            {
                return new TypeInstanceId(reader.ReadUInt32());
            }

            internal override void WriteValue(BinaryWriter writer, TypeInstanceId value)
            {
                writer.Write(value.ToValue());
            }
        }

    }
}
