/*
 * Declares a resolver that can report whether it is enabled. It turns a RuntimeTypeId into a
 * ManagedTypeId, handing the ManagedType back through an out parameter. It also remaps uint tokens
 * in two ways and resolves a token to an UnmanagedResource.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using System.Collections.Concurrent;
using System.Diagnostics.Contracts;
using System.Diagnostics.SymbolStore;
using System.Reflection.Emit;
using System.Security;

namespace GaltaVan.Profiler.Metadata
{
    using System.Runtime.Versioning;

    internal interface IRuntimeTypeResolver
    {
        bool IsEnabled { get; }
        ManagedTypeId ResolveType(RuntimeTypeId runtimeTypeId, out ManagedType managedType);

        uint MapToken(uint token);

        uint MapSecondaryToken(uint token);
        uint ResolveResource(uint token, out UnmanagedResource resource);
    }
}
