namespace GaltaVan.Threading
{
    /// <summary>
    /// Work method that receives the worker running it.
    /// </summary>
    public delegate void AsyncWorkerMethodInvoker(AsyncWorkerBase worker);
}
