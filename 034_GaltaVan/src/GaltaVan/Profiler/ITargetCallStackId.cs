namespace GaltaVan.Profiler
{
    /// <summary>
    /// The call stack id of a profiler result on the call stack it targets.
    /// </summary>
    internal interface ITargetCallStackId
    {
        CallStackId TargetCallStackId { get; }
    }
}
