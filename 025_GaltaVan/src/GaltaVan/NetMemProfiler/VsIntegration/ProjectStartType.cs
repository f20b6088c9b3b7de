namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// How a Visual Studio project is started under the profiler: on its own, or under the
    /// debugger.
    /// </summary>
    enum ProjectStartType
    {
        Normal,
        Debug
    }
}
