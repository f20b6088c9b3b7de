namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// The "StartAction" build property of a Visual Studio project, read as an int; the values
    /// are those of VSLangProj.prjStartAction.
    /// </summary>
    enum VsStartAction
    {
        Project = 0,
        Program = 1,
        URL = 2,
        None = 3
    }
}
