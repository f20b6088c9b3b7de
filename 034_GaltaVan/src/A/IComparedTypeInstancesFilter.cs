/*
 * Extends the memory type-instances filter with a way to receive comparison filter info.
 */
namespace A {
	using Memory = GaltaVan.Profiler.Memory;
	internal interface IComparedTypeInstancesFilter : Memory.ITypeInstancesFilter {
		void UpdateComparedFilterInfo(Memory.ComparedFilterInfo filterInfo);
	}
}
