/*
 * Parameterless delegate that returns its result typed as object.
 */
namespace GaltaVan.Threading
{
	public delegate object ObjectFunc();
}
