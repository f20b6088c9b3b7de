namespace GaltaVan.Profiler
{
    /// <summary>
    /// Which of the processes that a start profiles are taken by their names: only the named ones
    /// (Include) or all but them (Exclude). Names are compared without regard to case.
    /// </summary>
    public class ProcessFilter
    {
        public string[] ProcessNames { get; set; }

        public ProcessFilterType FilterType { get; set; }
    }
}
