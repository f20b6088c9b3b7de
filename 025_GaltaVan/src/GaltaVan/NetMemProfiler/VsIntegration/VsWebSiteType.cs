namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// Where a web site project is served from: its "WebSiteType" property, read as an int.
    /// IISExpress is never read: it is chosen when the development server command line names
    /// IIS Express.
    /// </summary>
    enum VsWebSiteType
    {
        File = 0,
        LocalHost = 1,
        RemoteHost = 2,
        IISExpress = 3
    }
}
