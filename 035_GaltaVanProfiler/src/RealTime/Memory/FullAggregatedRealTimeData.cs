using System.Collections.Generic;
using System.IO;
using A;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// A feedback from the provider to the <see cref="RealTimeListPresenter"/> containing all the aggregated data along with the status of the provider.
    /// </summary>
    public sealed class FullAggregatedRealTimeData
    {
        /// <summary>
        /// Constructs a new <see cref="FullAggregatedRealTimeData"/>.
        /// </summary>
        /// <param name="reportCount">The current report index, which should be included if an uncompleted round is retained for the next.</param>
        /// <param name="averagingReportsCount">The number of reports included in averagin times.</param>
        /// <param name="typeEntries">The list of entries.</param>
        /// <param name="resourceEntries"></param>
        internal FullAggregatedRealTimeData(int reportCount, int averagingReportsCount, ICollection<AggregatedRealTimeTypeData> typeEntries, ICollection<AggregatedRealTimeResourceData> resourceEntries)
        {
            ReportCount = reportCount;
            AveragingReportsCount = averagingReportsCount;
            this.TypeEntries = typeEntries;
            ResourceEntries = resourceEntries;
        }

        /// <summary>
        /// Reads the layout written by Serialize: two counts, the type entries, then a flag and
        /// optional resource entries.
        /// </summary>
        internal FullAggregatedRealTimeData(BinaryReaderEx reader)
        {
            ReportCount = reader.ReadInt32();
            AveragingReportsCount = reader.ReadInt32();

            int typeEntryCount = reader.ReadInt32();
            var typeEntries = new AggregatedRealTimeTypeData[typeEntryCount];
            for (int i = 0; i < typeEntryCount; i++)
            {
                typeEntries[i] = new AggregatedRealTimeTypeData(reader);
            }
            this.TypeEntries = typeEntries;

            // A false flag leaves ResourceEntries null instead of empty.
            if (reader.ReadBoolean())
            {
                int resourceEntryCount = reader.ReadInt32();
                var resEntries = new AggregatedRealTimeResourceData[resourceEntryCount];
                for (int i = 0; i < resourceEntryCount; i++)
                {
                    resEntries[i] = new AggregatedRealTimeResourceData(reader);
                }
                this.ResourceEntries = resEntries;
            }
        }

        /// <summary>
        /// Gets the current report index.
        /// This should be included in the next call to <see cref="RealTimeEntryProvider.GetLastEntriesAsync"/>.
        /// </summary>
        public int ReportCount { get; private set; }

        /// <summary>
        /// Gets the number of reports included in averagin times with the provided averaging period.
        /// </summary>
        public int AveragingReportsCount { get; private set; }

        /// <summary>
        /// Gets the collection of entries.
        /// </summary>
        public ICollection<AggregatedRealTimeTypeData> TypeEntries { get; private set; }

        /// <summary>
        /// Gets the collection of resource entries.
        /// </summary>
        public ICollection<AggregatedRealTimeResourceData> ResourceEntries { get; private set; }

        /// <summary>
        /// Writes only the entries with a ChangedFields flag set, and counts them first so the
        /// reader can size its arrays.
        /// </summary>
        internal void Serialize(BinaryWriter writer)
        {
            writer.Write(ReportCount);
            writer.Write(AveragingReportsCount);

            int typeEntryCount = 0;
            if (this.TypeEntries != null)
            {
                foreach (AggregatedRealTimeTypeData item in TypeEntries)
                {
                    if (item.ChangedFields != 0)
                    {
                        typeEntryCount++;
                    }
                }
            }

            // The count is always written, even when it is zero and TypeEntries is null.
            writer.Write(typeEntryCount);

            if (typeEntryCount > 0)
            {
                foreach (AggregatedRealTimeTypeData item in TypeEntries)
                {
                    if (item.ChangedFields != 0)
                    {
                        item.Write(writer);
                    }
                }
            }
            
            int resourceEntryCount = 0;

            if (ResourceEntries != null && this.ResourceEntries != null)
            {
                foreach (AggregatedRealTimeResourceData item in ResourceEntries)
                {
                    if (item.ChangedFields != 0)
                    {
                        resourceEntryCount++;
                    }
                }
            }

            // When no resource entry changed, only a false flag is written, which the reader turns
            // into null ResourceEntries.
            if (resourceEntryCount > 0)
            {
                writer.Write(true);
                writer.Write(resourceEntryCount);

                if (resourceEntryCount > 0)
                {
                    foreach (AggregatedRealTimeResourceData item in ResourceEntries)
                    {
                        if (item.ChangedFields != 0)
                        {
                            item.Write(writer);
                        }
                    }
                }
            }
            else
            {
                writer.Write(false);
            }

            
        }
    }
}
