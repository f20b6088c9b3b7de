namespace GaltaVan.NetMemProfiler.LicensingService
{
    /// <summary>
    /// The license service's description of a registered license pack, returned when a renewal key
    /// is added.
    /// </summary>
    public class LicensePackInfo
    {
    }
}
