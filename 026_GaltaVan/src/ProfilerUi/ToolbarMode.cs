/*
 * Toolbar modes Idle and Active, valued zero and one.
 */
namespace ProfilerUi
{
    internal enum ToolbarMode
    {
        Idle = 0,
        Active = 1,
    }
}
