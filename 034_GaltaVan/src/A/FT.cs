namespace A
{
    /// <summary>
    /// Where ProfilerFolders.QQ looks for the profiler's definition files (no file held it;
    /// written from its one caller, UndisposedAnalyser). R: the files shipped with the profiler
    /// and those the user keeps in the application data folder.
    /// </summary>
    internal enum FT
    {
        R
    }
}
