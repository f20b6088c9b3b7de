/*
 * Describes an informational analysis issue for instances in the large object heap. It gives
 * singular and plural texts at three levels: across types, within one type and for a single
 * instance. CreateFilter narrows a type's instances with a generation filter of value 3.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
	public class LargeInstancesIssue : AnalysisIssue
	{
		internal LargeInstancesIssue()
			: base( InstanceIssueIds.Large, AnalysisInfoLevel.Information, 50, new CountedText( "Large instance", "Large instances" ),
				   new AnalysisIssueDescription(
					   "One type has instances that are located in the large object heap. \r\nInvestigate the type below for more information.",
					   "{0} types have instances that are located in the large object heap. \r\nInvestigate the types below for more information." )
				   {
				   },
				   new AnalysisIssueDescription(
					   "This {0} has one instance that is located in the large object heap. \r\nInvestigate the instance below for more information.",
					   "This {0} has {1} instances that are located in the large object heap. \r\nInvestigate the instances below for more information.",
					   false ),
				   new AnalysisIssueDescription(
					   "This instance is located in the large object heap.",
					   false ), true )
		{
		}

		public override TypeInstancesFilterDefinition CreateFilter( PersistableType type )
		{
			// The value 3 is passed to the generation filter as it stands, and the base Create
			// combines that filter with the given type.
			return Create( new GaltaVan.Profiler.Memory.Filters.GenerationFilterDefinition( 3 ), type );
		}
	}
}
