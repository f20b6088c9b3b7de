namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// When the instance graph animates its layout changes (a user preference).
    /// </summary>
    public enum InstanceGraphAnimation
    {
        Enabled,
        DisabledInRemote,
        Disabled
    }
}
