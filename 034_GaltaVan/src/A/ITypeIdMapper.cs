/*
 * Maps runtime type, call-stack, instance and resource ids to other ids; the type and resource
 * mappings also output the matched object.
 */
namespace A {
	using GaltaVan.Metadata.Managed;
	using GaltaVan.Metadata.Native;
	internal interface ITypeIdMapper {
		bool IsMappingActive { get; }
		ManagedTypeId MapRuntimeTypeId(RuntimeTypeId runtimeTypeId, out ManagedType managedType);
		uint MapCallStackId(uint id);
		uint MapInstanceId(uint id);
		uint MapResourceId(uint id, out UnmanagedResource resource);
	}
}
