using System.Threading.Tasks;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Async operation delegate that allows the operation to report progress and to support cancellation.
    /// </summary>
    /// <param name="opInfo">Info object passed to the delegate.</param>
    public delegate Task TaskMethodInvoker(OpInfoToken opInfo);

	/// <summary>
	/// The generic form's Task carries a T result, while the non-generic Task only signals
	/// completion.
	/// </summary>
	public delegate Task<T> TaskMethodInvoker<T>(OpInfoToken opInfo);
}
