namespace GaltaVan.Profiler
{
    /// <summary>
    /// The subsystem in an executable's PE header: a Windows (GUI) or a console program.
    /// </summary>
    public enum PESubSystem
    {
        Unknown,
        Windows,
        Console
    }
}
