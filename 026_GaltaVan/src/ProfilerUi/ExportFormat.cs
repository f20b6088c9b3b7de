/*
 * Export formats Raw, Summary and Detailed, valued zero to two.
 */
namespace ProfilerUi
{
    public enum ExportFormat
    {
        Raw = 0,
        Summary = 1,
        Detailed = 2,
    }
}
