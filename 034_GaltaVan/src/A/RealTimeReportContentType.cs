namespace A
{
    /// <summary>
    /// The content type that starts each entry of a combined real time report (HCH): N and A
    /// are GC reports (GcRealTimeReport), H is a managed delta report (DeltaManagedRealTimeReport). The numeric values are chosen
    /// here in that order.
    /// </summary>
    internal enum RealTimeReportContentType : int
    {
        N = 0,
        A = 1,
        H = 2,
    }
}
