/*
 * View modes Standard and Advanced, valued zero and one.
 */
namespace ProfilerUi
{
    internal enum ViewMode
    {
        Standard = 0,
        Advanced = 1,
    }
}
