namespace A
{
    /// <summary>
    /// Where ProfilerFolders.GetDefinitionFiles looks for the profiler's definition files (no file held it;
    /// written from its one caller, UndisposedAnalyser). ProfilerAndApplicationData: the files shipped with the profiler
    /// and those the user keeps in the application data folder.
    /// </summary>
    internal enum DefinitionFolders
    {
        ProfilerAndApplicationData
    }
}
