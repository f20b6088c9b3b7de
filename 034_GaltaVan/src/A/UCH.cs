using GaltaVan.Metadata.Managed;

namespace A
{
    /// <summary>
    /// The per-type real time information that the GC report entries (TypeGcInfo) and the managed delta
    /// entries (TypeDeltaInfo) share.
    /// </summary>
    internal interface ITypeRealTimeInfo
    {
        ManagedTypeId Z { get; }

        uint O { get; }

        int T { get; }

        long V { get; }

        int S { get; }

        long K { get; }

        int P { get; }

        int B { get; }
    }
}
