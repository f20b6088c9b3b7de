/*
 * Aggregated memory values for one managed type. The type id is serialized as its raw uint after
 * the base payload and rebuilt from it on read.
 */
using GaltaVan.Metadata.Managed;

using System;
using System.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Contains aggregated type data.
    /// </summary>
    public sealed class AggregatedRealTimeTypeData : AggregatedRealTimeEntryData
    {
        private ManagedTypeId typeId;

        internal AggregatedRealTimeTypeData(ManagedTypeId typeId)
        {
            this.typeId = typeId;
        }

        internal AggregatedRealTimeTypeData(BinaryReader reader)
        {
            Read(reader);
        }

        internal override void Read(BinaryReader reader)
        {
            // Unlike resource data, the base payload comes first and the id second. Read and Write
            // here must keep this same order.
            base.Read(reader);
            uint typeId = reader.ReadUInt32();
            this.typeId = new ManagedTypeId(typeId);
        }
        internal override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(typeId.RawValue);
        }

        public ManagedTypeId TypeId => typeId;
    }
}
