namespace GaltaVan.Profiler
{
    /// <summary>
    /// The call stack id of a key of a method line, named by the call stack id of the line.
    /// </summary>
    internal interface IMethodLine
    {
        CallStackId LineId { get; }
    }
}
