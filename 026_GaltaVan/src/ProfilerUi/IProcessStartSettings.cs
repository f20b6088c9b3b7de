/*
 * Settings validator that also carries the process start information used for profiling.
 */
using GaltaVan.Profiler;

namespace ProfilerUi
{
    public interface IProcessStartSettings : ISettingsValidator
    {
        ProfileProcessStartInfo StartInfo { get; set; }
    }
}
