// Stand-in for the licence server client: the licence types its callers name.
namespace GaltaVan.NetMemProfiler.Licensing
{
    public enum LicenseType
    {
        Enterprise,
        Site,
        Training,
        Server,
    }
}
