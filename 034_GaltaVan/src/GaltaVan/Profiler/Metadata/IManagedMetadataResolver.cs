/*
 * Resolves runtime type ids to managed types and maps type, method and resource tokens;
 * IsAvailable reports whether resolution can be used.
 */
namespace GaltaVan.Profiler.Metadata {
    internal interface IManagedMetadataResolver {
        bool IsAvailable {
            get;
        }
        GaltaVan.Metadata.Managed.ManagedTypeId GetManagedTypeId(GaltaVan.Metadata.Managed.RuntimeTypeId runtimeTypeId, out GaltaVan.Metadata.Managed.ManagedType managedType);
        uint MapTypeToken(uint token);
        uint MapMethodToken(uint token);
        uint ResolveResource(uint resourceId, out GaltaVan.Metadata.Native.UnmanagedResource resource);
    }
}
