namespace GaltaVan.Profiler
{
    /// <summary>
    /// The call stack id of trace data recorded with the call stack of the trace.
    /// </summary>
    internal interface ITraceData
    {
        CallStackId CallStackId { get; }
    }
}
