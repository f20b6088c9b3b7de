namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// The "ProjectType" property of a Visual Studio project, read as an int; the values are
    /// those of VSLangProj.prjProjectType.
    /// </summary>
    enum VsProjectType
    {
        Local = 0,
        Web = 1
    }
}
