// Stand-in for the licence server client: the activation states its callers name.
namespace GaltaVan.NetMemProfiler.Licensing
{
    public enum ActivationState
    {
        Unknown,
        Activated,
    }
}
