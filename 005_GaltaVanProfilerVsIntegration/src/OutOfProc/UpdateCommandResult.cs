/*
 * Four command states, with Unknown as the default 0 value.
 */
namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    public enum UpdateCommandResult
    {
        Unknown,
        Enabled,
        Disabled,
        Busy
    }
}
