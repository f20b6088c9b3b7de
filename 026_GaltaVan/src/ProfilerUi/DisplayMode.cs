/*
 * Display modes: none, ascending, descending and grouped, valued zero to three.
 */
namespace ProfilerUi
{
    public enum DisplayMode
    {
        None = 0,
        Ascending = 1,
        Descending = 2,
        Grouped = 3,
    }
}
