/*
 * Maps runtime type ids to managed type ids and returns the managed type through an out parameter.
 * IsAvailable tells whether resolution can be used.
 */
using System.Reflection.Emit;

namespace A
{
    internal interface ITypeResolver
    {
        bool IsAvailable { get; }

        GaltaVan.Metadata.Managed.ManagedTypeId ResolveType(GaltaVan.Metadata.Managed.RuntimeTypeId runtimeId, out GaltaVan.Metadata.Managed.ManagedType managedType);

        uint GetFirstTypeId(uint stackTypeId);

        uint GetSecondTypeId(uint stackTypeId);

        uint GetResource(uint assemblyId, out GaltaVan.Metadata.Native.UnmanagedResource resource);
    }
}
