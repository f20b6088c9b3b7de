/*
 * Read-only statistics for one type: count and size, plus added and removed counts and added size.
 * Sizes are long, counts are int.
 */
using System.Xml.Serialization;
using GaltaVan.Metadata.Managed;

namespace A
{
    internal interface ITypeStatistics
    {
        ManagedTypeId TypeId { get; }
        uint ItemId { get; }
        int Count { get; }
        long Size { get; }
        int AddedCount { get; }
        long AddedSize { get; }
        int RemovedCount { get; }
        int Status { get; }
    }
}
