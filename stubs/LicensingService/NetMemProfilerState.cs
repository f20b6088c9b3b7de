// Stand-in for the licence server client: the licence states its callers name.
namespace GaltaVan.NetMemProfiler.Licensing
{
    public enum NetMemProfilerState
    {
        UnregisteredLicense,
        TrialLicense,
        ExpiredLicense,
        RevokedLicense,
        StandardLicensed,
        ProfessionalLicensed,
        EnterpriseLicensed,
    }
}
