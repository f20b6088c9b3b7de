using System;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// A comment added to the real-time data by the profiled process, at its time since the
    /// process start.
    /// </summary>
    public class RealTimeComment
    {
        public RealTimeComment(TimeSpan time, string comment)
        {
            this.Time = time;
            this.Comment = comment;
        }

        public TimeSpan Time { get; }

        public string Comment { get; }
    }
}
