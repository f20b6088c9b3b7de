namespace GaltaVan.Profiler
{
    /// <summary>
    /// The call stack id of a key of a type and the call stack that allocated it.
    /// </summary>
    internal interface ICallStackItem
    {
        CallStackId CallStackId { get; }
    }
}
