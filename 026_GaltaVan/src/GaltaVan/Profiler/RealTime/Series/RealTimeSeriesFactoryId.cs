using System;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Identifies a real-time series factory by a fixed guid; Empty matches every factory where a
    /// caller looks for categories.
    /// </summary>
    public struct RealTimeSeriesFactoryId : IEquatable<RealTimeSeriesFactoryId>
    {
        /// <summary>
        /// Equal to default(RealTimeSeriesFactoryId), so an unassigned id compares equal to Empty.
        /// </summary>
        public static readonly RealTimeSeriesFactoryId Empty;

        private readonly Guid id;

        public RealTimeSeriesFactoryId(string id)
        {
            // The string must be in a format Guid accepts; otherwise the constructor throws.
            this.id = new Guid(id);
        }

        public bool Equals(RealTimeSeriesFactoryId other)
        {
            return this.id == other.id;
        }

        public override bool Equals(object obj)
        {
            return obj is RealTimeSeriesFactoryId && Equals((RealTimeSeriesFactoryId)obj);
        }

        public override int GetHashCode()
        {
            return this.id.GetHashCode();
        }

        public override string ToString()
        {
            // The "B" format is the hyphenated guid enclosed in braces.
            return this.id.ToString("B");
        }

        public static bool operator ==(RealTimeSeriesFactoryId x, RealTimeSeriesFactoryId y)
        {
            return x.id == y.id;
        }

        public static bool operator !=(RealTimeSeriesFactoryId x, RealTimeSeriesFactoryId y)
        {
            return x.id != y.id;
        }
    }
}
