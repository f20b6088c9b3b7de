namespace GaltaVan.Profiler
{
    /// <summary>
    /// The call stack id of a key of a site and its call stack.
    /// </summary>
    internal interface IStackFrameKey
    {
        CallStackId CallStackId { get; }
    }
}
