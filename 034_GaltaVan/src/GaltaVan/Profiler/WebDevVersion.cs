/*
 * Development web server versions: Version2 is 0, Version4 is 1.
 */
namespace GaltaVan.Profiler
{
	public enum WebDevVersion
	{
		Version2, 

		Version4
	}
}
