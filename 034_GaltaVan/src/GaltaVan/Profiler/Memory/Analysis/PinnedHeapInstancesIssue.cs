/*
 * Describes an informational analysis issue for instances in the pinned object heap, with singular
 * and plural texts for the across-types, per-type and single-instance views. Unlike the
 * large-object issue, it overrides no CreateFilter.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
	public class PinnedHeapInstancesIssue : AnalysisIssue
	{
		/// <summary>
		/// The single-instance text names GC.AllocateArray and GC.AllocateUninitializedArray, the
		/// .NET calls that can place arrays in the pinned object heap.
		/// </summary>
		internal PinnedHeapInstancesIssue()
			: base( InstanceIssueIds.PinnedHeap, AnalysisInfoLevel.Information, 50, new CountedText( "Pinned heap instance", "Pinned heap instances" ),
				   new AnalysisIssueDescription(
					   "One type has instances that are located in the pinned object heap. \r\nInvestigate the type below for more information.",
					   "{0} types have instances that are located in the pinned object heap. \r\nInvestigate the types below for more information." )
				   {
				   },
				   new AnalysisIssueDescription(
					   "This {0} has one instance that is located in the pinned object heap. \r\nInvestigate the instance below for more information.",
					   "This {0} has {1} instances that are located in the pinned object heap. \r\nInvestigate the instances below for more information.",
					   false ),
				   new AnalysisIssueDescription(
					   "This instance has been allocated by GC.AllocateArray()/GC.AllocateUninitializedArray() and is located in the pinned object heap.",
					   false ), true )
		{
		}
	}
}
