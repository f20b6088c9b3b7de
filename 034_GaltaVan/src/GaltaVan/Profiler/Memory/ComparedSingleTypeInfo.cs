using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The compared data of one single managed type, as the comparison builds it for each type
    /// of the snapshots (the type lists and details show these entries).
    /// </summary>
    public class ComparedSingleTypeInfo : ComparedTypeInfo
    {
        internal ComparedSingleTypeInfo(ManagedType type)
            : base(type)
        {
        }
    }
}
