namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Specifies the scope of the assertion which threads to look at.
    /// </summary>
    /// <remarks>
    /// This maps to an enum in the native part so don't change the order of
    /// the elements in this enum.
    /// </remarks>
    public enum AssertionsThread
    {
        /// <summary>
        /// Only include instances allocated in the thread calling
        /// Assert().
        /// </summary>
        Caller,

        /// <summary>
        /// Include all threads.
        /// </summary>
        All,
    };
}
