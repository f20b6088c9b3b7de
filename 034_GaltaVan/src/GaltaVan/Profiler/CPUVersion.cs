namespace GaltaVan.Profiler
{
    /// <summary>
    /// The processor an executable is built for. AnyCPU is an IL-only image that may run as
    /// 32-bit or 64-bit.
    /// </summary>
    public enum CPUVersion
    {
        Unknown,
        AnyCPU,
        x86,
        x64,
        IA64
    }
}
