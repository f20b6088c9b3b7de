namespace GaltaVan.Profiler
{
    /// <summary>
    /// The call stack id of a key of an object and the call stack that created it.
    /// </summary>
    internal interface IHasCallStackId
    {
        CallStackId CallStackId { get; }
    }
}
