/*
 * Instance data collection policies, numbered Always 0 to NeverIfSizeGreater 3.
 */
namespace GaltaVan.Profiler.Memory
{
    public enum InstanceDataCollection
    {
		Always,

		AlwaysIfSizeLess,

		Never,

		NeverIfSizeGreater
    }
}
