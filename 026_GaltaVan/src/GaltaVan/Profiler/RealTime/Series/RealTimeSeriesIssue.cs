/*
 * Immutable record of a problem reported on a series: level, message and integer severity, all set
 * once in the constructor.
 */
namespace GaltaVan.Profiler.RealTime.Series
{
    public class RealTimeSeriesIssue
    {
        public RealTimeSeriesIssue(RealTimeSeriesIssueLevel level, string message, int severity)
        {
            this.Level = level;
            this.Message = message;
            this.Severity = severity;
        }

        public RealTimeSeriesIssueLevel Level { get; private set; }

        public string Message { get; private set; }

        public int Severity { get; private set; }
    }
}
