/*
 * Kinds of performance counter items: category, counter, instance and value.
 */
namespace NetMemProfiler.Core.Internal
{
    internal enum PerfCounterItemKind : int
    {
        Category = 0,
        Counter = 1,
        Instance = 2,
        Value = 3
    }
}
