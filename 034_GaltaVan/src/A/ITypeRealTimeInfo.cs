using GaltaVan.Metadata.Managed;

namespace A
{
    /// <summary>
    /// The per-type real time information that the GC report entries (TypeGcInfo) and the managed delta
    /// entries (TypeDeltaInfo) share.
    /// </summary>
    internal interface ITypeRealTimeInfo
    {
        ManagedTypeId TypeId { get; }

        uint TypeKind { get; }

        int BetweenDelta { get; }

        long BetweenSizeDelta { get; }

        int WithinDelta { get; }

        long WithinSizeDelta { get; }

        int P { get; }

        int RelocatedCount { get; }
    }
}
