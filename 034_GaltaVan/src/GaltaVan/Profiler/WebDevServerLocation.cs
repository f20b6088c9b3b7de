namespace GaltaVan.Profiler
{
    /// <summary>
    /// An installed development web server (WebDev.WebServer), found by
    /// <see cref="ProfilerFolders.LocateWebDevServers"/>.
    /// </summary>
    public class WebDevServerLocation
    {
        public WebDevServerLocation(WebDevVersion version)
        {
            this.Version = version;
        }

        public WebDevVersion Version { get; private set; }
    }
}
