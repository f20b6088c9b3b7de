namespace GaltaVan.Threading
{
    /// <summary>
    /// Async operation delegate that allows the operation to report progress and to support cancellation.
    /// </summary>
    /// <param name="opInfo">Info object passed to the delegate.</param>
    public delegate void OpInfoMethodInvoker(OpInfoToken opInfo);


    /// <summary>
    /// It works like OpInfoMethodInvoker but returns a TResult when the operation finishes.
    /// </summary>
    public delegate TResult OpInfoMethodInvoker<TResult>(OpInfoToken opInfo);
}
