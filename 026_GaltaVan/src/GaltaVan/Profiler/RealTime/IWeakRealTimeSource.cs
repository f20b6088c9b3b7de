namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// Interface for a weak real-time source.
    /// </summary>
    internal interface IWeakRealTimeSource
    {
        /// <summary>
        /// Updates the source, if it hasn't been disposed. Returns whether new data was added or not.
        /// </summary>
        bool Update();

        /// <summary>
        /// Adds a new entry to the source.
        /// </summary>
        void AddEntry(Memory.RealTimeDataEntry entry);
    }
}
