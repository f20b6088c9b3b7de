/*
 * Names four field groups: standard, dispose, heap utilization, leak assertion.
 */
namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	public enum FieldSet
	{
		Standard,
		Dispose,
		HeapUtilization,
		LeakAssertion
	}
}
