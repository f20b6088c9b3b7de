/*
 * Parameterless delegate with no return value, for cancel callbacks.
 */
namespace GaltaVan.Threading
{
	public delegate void CancelCallback();
}
