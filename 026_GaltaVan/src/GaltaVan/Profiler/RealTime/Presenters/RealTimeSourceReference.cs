namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// Names where the data of a real-time source comes from: a saved session file, or the
    /// current session when Session is null, narrowed to the processes and execution contexts of
    /// Filter.
    /// </summary>
    public class RealTimeSourceReference
    {
        public RealTimeSourceReference(SessionFileHeader session, SessionExecutionContextFilterDefinition filter)
        {
            this.Session = session;
            this.Filter = filter;
        }

        public SessionFileHeader Session { get; }

        public SessionExecutionContextFilterDefinition Filter { get; }
    }
}
