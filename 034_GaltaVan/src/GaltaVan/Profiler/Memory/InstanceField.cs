/*
 * Per-instance columns numbered from zero in declaration order, running from AnalysisIssue at 0 to
 * ArrayUsageFraction at 19.
 */
namespace GaltaVan.Profiler.Memory
{
	public enum InstanceField
	{
		AnalysisIssue,
		IsNew,
		IsDisposed,
		IsMemLeak,

		InstanceId,
		InstanceAddress,

		Type,
		RootKind,
		ReferencedByCount,
		Size,

		ReachableInstances,
		ReachableBytes,
		HeldInstances,
		HeldBytes,

		GcCount,
		Value,
		ArrayComponentsCount,
		UsedArrayComponentsCount,
		UnusedArrayComponentsCount,
		ArrayUsageFraction
	}
}
