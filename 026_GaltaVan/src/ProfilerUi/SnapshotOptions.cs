/*
 * Snapshot options valued zero to nine, plus Hidden at 32768, apart from the sequence.
 */
namespace ProfilerUi
{
    public enum SnapshotOptions
    {
        None = 0,
        Fields = 1,
        References = 2,
        CallStacks = 3,
        Properties = 4,
        Values = 5,
        Arrays = 6,
        Strings = 7,
        Handles = 8,
        Finalizers = 9,
        Hidden = 32768,
    }
}
