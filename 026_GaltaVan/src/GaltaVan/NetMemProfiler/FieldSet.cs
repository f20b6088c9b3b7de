namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The column set shown by the profiler's views. OutOfProcSessionService converts it by value
    /// to and from GaltaVan.Profiler.VsIntegration.OutOfProc.FieldSet, so the order is the same.
    /// </summary>
    public enum FieldSet
    {
        Standard,
        Dispose,
        HeapUtilization,
        LeakAssertion
    }
}
