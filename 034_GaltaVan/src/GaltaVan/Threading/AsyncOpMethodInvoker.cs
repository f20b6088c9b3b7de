/*
 * Delegates that run an async operation, given its AsyncOp object.
 */
using System.Runtime.InteropServices.ComTypes;

namespace GaltaVan.Threading
{
	public delegate void AsyncOpMethodInvoker(AsyncOp opInfo);

	public delegate TResult AsyncOpMethodInvoker<TResult>(AsyncOp<TResult> opInfo);
}
