namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Default colour indexes of the type series, in the order the statistics series use for the
    /// same values (total instances 0 ... undisposed and finalized 7).
    /// </summary>
    public static class RealTimeColorIndex
    {
        public const int AllocInstancesPlot = 0;
        public const int LiveInstancesPlot = 1;
        public const int AllocBytesPlot = 2;
        public const int LiveBytesPlot = 3;
        public const int AllocPlot = 4;
        public const int BytesPerSec = 5;
        public const int Disposing = 6;
        public const int UndisposedPlot = 7;
        public const int FinalizedPlot = 7;
    }
}
