namespace GaltaVan.Profiler
{
    /// <summary>
    /// Where the data access library of a memory dump's runtime is taken from.
    /// </summary>
    public enum DataAccessLibraryLocation
    {
        /// <summary>
        /// Downloaded from the Microsoft symbol store into the cache folder.
        /// </summary>
        MicrosoftSymbolStore,

        /// <summary>
        /// A file that the user specified.
        /// </summary>
        SpecifiedFile
    }
}
