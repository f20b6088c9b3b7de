/*
 * Three options StopSessionAsync takes as its documentCloseAction argument.
 */
namespace GaltaVan.Profiler.VsIntegration
{
    public enum SessionCloseAction
    {
        Never,
        WhenEmpty,
        Always
    }
}
