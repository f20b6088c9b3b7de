/*
 * Chooses, on StopSessionAsync, whether a session's document closes: never, when empty, or always.
 */
namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    public enum SessionCloseAction
    {
        Never,
        WhenEmpty,
        Always,
    }
}
