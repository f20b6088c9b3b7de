/*
 * Contract for mapping runtime type, plain, secondary and resource ids to other ids; two of the
 * methods also return the resolved type or resource through out parameters.
 */
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;

namespace GaltaVan.NetMemProfiler.Internal
{
    internal interface ITypeIdMapper
    {
		bool IsEnabled { get; }

		ManagedTypeId MapRuntimeType(RuntimeTypeId runtimeTypeId, out ManagedType managedType);

		uint MapId(uint id);

		uint MapSecondaryId(uint id);

		uint MapResourceId(uint id, out UnmanagedResource resource);
	}
}
