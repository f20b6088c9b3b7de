/*
 * Three options CreateSessionAsync takes as its documentCreateAction argument.
 */
namespace GaltaVan.Profiler.VsIntegration
{
    public enum SessionCreateAction
    {
        None,
        Create,
        CreateAndShow
    }
}
