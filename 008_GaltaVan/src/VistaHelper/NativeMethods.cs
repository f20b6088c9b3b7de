/*
 * Declares an empty, internal, sealed NativeMethods class.
 */
namespace GaltaVan.VistaHelper
{
	using System.Security.Permissions;

	internal sealed class NativeMethods
	{
	}
}
