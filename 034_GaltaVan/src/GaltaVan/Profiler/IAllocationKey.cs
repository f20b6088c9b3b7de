namespace GaltaVan.Profiler
{
    /// <summary>
    /// The call stack id of an allocation key (size and allocating call stack).
    /// </summary>
    internal interface IAllocationKey
    {
        CallStackId StackId { get; }
    }
}
