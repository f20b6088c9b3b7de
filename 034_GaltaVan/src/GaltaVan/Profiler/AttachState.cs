/*
 * Attach states, numbered implicitly from NotAttached 0 to Unknown 4.
 */
namespace GaltaVan.Profiler
{
	public enum AttachState
	{
		NotAttached, AttachedUsingAPI, AttachedUsingAttacher, AttachFailed, Unknown
	}
}
