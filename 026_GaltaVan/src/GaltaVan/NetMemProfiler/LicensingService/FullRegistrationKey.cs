namespace GaltaVan.NetMemProfiler.LicensingService
{
    /// <summary>
    /// A registration name with its registration key, as the license service takes them.
    /// </summary>
    public class FullRegistrationKey
    {
        public string Name { get; set; }

        public string Key { get; set; }
    }
}
