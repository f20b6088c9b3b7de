using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// An installed development web server version, as offered in the version choice.
    /// </summary>
    public class WebDevVersionItem
    {
        public WebDevVersionItem(WebDevVersion version)
        {
            this.Version = version;
        }

        public WebDevVersion Version { get; private set; }

        public override string ToString()
        {
            return this.Version == WebDevVersion.Version2 ? "Version 2" : "Version 4";
        }
    }
}
