namespace ProfilerUi
{
    /// <summary>
    /// Text, CSV or XML output for reports.
    /// </summary>
    public enum ReportFormat
    {
        Text = 0,
        Csv = 1,
        Xml = 2,
    }
}
