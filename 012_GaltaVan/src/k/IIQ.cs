/*
 * Holds one internal static char array, a, with no initializer here.
 */
namespace k{
	internal sealed class IIQ{
		internal static char[] a;
	}
}
