/*
 * Empty process removal policy: Never 0, UnitTest 1, Always 2.
 */
namespace GaltaVan.Profiler
{
    public enum RemoveEmptyProcess
    {
		Never,

		UnitTest, 

		Always
    }
}
