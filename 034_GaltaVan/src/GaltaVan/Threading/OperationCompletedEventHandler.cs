/*
 * Completion event handler signatures: a plain one, and one that is generic in T.
 */
namespace GaltaVan.Threading
{
	public delegate void OperationCompletedEventHandler(object source, OperationCompletedEventArgs e);

	public delegate void OperationCompletedEventHandler<T>(object source, OperationCompletedEventArgs<T> e);
}
