namespace GaltaVan.Profiler
{
    /// <summary>
    /// A key (e.g. of a comparison dictionary) that includes the id of the call stack it belongs to.
    /// </summary>
    internal interface ICallStackKey
    {
        CallStackId CallStackId { get; }
    }
}
