/*
 * Which allocations to include: Direct 0, Indirect 1, Child 2.
 */
namespace GaltaVan.Profiler
{
	public enum IncludeAllocations
	{
		Direct, 

		Indirect, 
		
		Child
	}
}
