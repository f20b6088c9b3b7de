/*
 * Aggregated memory values for one resource, keyed by a resource id. The id is written before the
 * base payload, and Read reads it back in that same position.
 */
using System;
using System.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Contains aggregated resource entry data.
    /// </summary>
    public sealed class AggregatedRealTimeResourceData : AggregatedRealTimeEntryData
    {
        private uint resourceId;

        internal AggregatedRealTimeResourceData(uint resourceId)
        {
            this.resourceId = resourceId;
        }

        internal AggregatedRealTimeResourceData(BinaryReader reader)
        {
            Read(reader);
        }

        internal override void Read(BinaryReader reader)
        {
            // The id is read before base.Read because Write emits it before the base payload.
            uint tempResourceId = reader.ReadUInt32();
            resourceId = tempResourceId;
            base.Read(reader);
        }
        internal override void Write(BinaryWriter writer)
        {
            writer.Write(resourceId);
            base.Write(writer);
        }

        public uint ResourceId => resourceId;
    }
}
