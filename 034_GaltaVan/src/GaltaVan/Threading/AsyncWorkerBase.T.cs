namespace GaltaVan.Threading
{
    /// <summary>
    /// Work method that receives its worker and returns a result.
    /// </summary>
    public delegate T AsyncWorkerMethodInvoker<T>(AsyncWorkerBase worker);
}
