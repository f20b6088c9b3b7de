/*
 * Unit test frameworks, numbered VsTest 0 through Custom 4.
 */
namespace GaltaVan.Profiler
{
	public enum UnitTestFramework
	{
		VsTest,

		NUnit,
		
		XUnit,
		
		DotNetCore,
		
		Custom,
	}
}
