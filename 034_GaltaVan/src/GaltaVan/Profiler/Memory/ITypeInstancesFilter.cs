/*
 * Contract for a filter that decides which types, instances and allocations a memory view takes
 * in. Callers can ask about single items or check the IsAny properties.
 */
namespace GaltaVan.Profiler.Memory
{
	using GaltaVan.Metadata.Managed;

	public interface ITypeInstancesFilter
	{
		TypeInstancesFilterDefinition Definition { get; }
		
		/// <summary>
		/// The filter receives the instance id, its type, a call stack and the GC generation, so
		/// any one of them can decide.
		/// </summary>
		bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation);
		bool IsAnyInstanceIncluded { get; }
		
		bool IsTypeIncluded(ManagedType type);
		bool IsAnyTypeIncluded { get; }
		
		/// <summary>
		/// This is a separate query, not the negation of IsTypeIncluded, so implementations answer
		/// each on its own.
		/// </summary>
		bool IsTypeExcluded(ManagedType type);

		PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack, CompactComparedInfo partialCallStackInfo);

		PartialTypeCallStackFlags AllocationsIncluded { get; }

		bool AppendInstancesHash(GaltaVan.IO.HashBuilder hashBuilder);

		void BeginFiltering();

		void EndFiltering();
	}
}
