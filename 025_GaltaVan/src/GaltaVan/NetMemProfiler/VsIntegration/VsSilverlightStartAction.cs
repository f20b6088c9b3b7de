namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// The "SilverlightProject.DebugStartAction" property of a Silverlight project, read as an
    /// int. None stands for a missing property.
    /// </summary>
    enum VsSilverlightStartAction
    {
        None = -1,
        DynamicPage = 0,
        SpecificPage = 1,
        OutOfBrowser = 2
    }
}
