/*
 * Two command modes, Default and Custom, valued zero and one.
 */
namespace ProfilerUi
{
    internal enum CommandMode
    {
        Default = 0,
        Custom = 1,
    }
}
