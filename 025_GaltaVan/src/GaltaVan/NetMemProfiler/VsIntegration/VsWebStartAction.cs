namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// The start action of a web project ("StartAction" of a web site,
    /// "WebApplication.DebugStartAction" of a web application), read as an int.
    /// </summary>
    enum VsWebStartAction
    {
        CurrentPage = 0,
        StartPage = 1,
        Program = 2,
        Url = 3
    }
}
