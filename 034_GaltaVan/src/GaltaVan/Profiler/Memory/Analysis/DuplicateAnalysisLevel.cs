/*
 * Duplicate analysis scope: None 0, OnlyTrivial 1, All 2.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
	public enum DuplicateAnalysisLevel
	{
		None, 

		OnlyTrivial, 
		
		All
	}
}
