/*
 * Session lifecycle stages with ascending values from None to Stopped.
 */
namespace NetMemProfiler.Core.Internal
{
    internal enum SessionStage : int
    {
        None = 0,
        Starting = 1,
        Running = 2,
        Stopping = 3,
        Stopped = 4
    }
}
