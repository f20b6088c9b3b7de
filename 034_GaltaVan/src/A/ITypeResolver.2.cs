/*
 * A resolver, usable when IsAvailable is true, that maps runtime type ids to managed type ids and
 * types, translates uint ids through MapId and UnmapId, and looks up unmanaged resources by id.
 */
namespace A
{
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Metadata.Native;

    internal interface ITypeResolver
    {
        bool IsAvailable { get; }

        GaltaVan.Metadata.Managed.ManagedTypeId GetManagedTypeId(GaltaVan.Metadata.Managed.RuntimeTypeId runtimeTypeId, out GaltaVan.Metadata.Managed.ManagedType managedType);
        uint MapId(uint id);
        uint UnmapId(uint id);
        uint GetUnmanagedResource(uint id, out GaltaVan.Metadata.Native.UnmanagedResource resource);
    }
}
