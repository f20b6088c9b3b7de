using System;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Identifies a real-time item (series, group or category) across all factories: the factory
    /// id together with the item key of that factory. The default value is the empty key.
    /// </summary>
    public struct FullRealTimeItemKey : IEquatable<FullRealTimeItemKey>
    {
        public FullRealTimeItemKey(RealTimeSeriesFactoryId factoryId, string itemKey)
        {
            this.FactoryId = factoryId;
            this.ItemKey = itemKey;
        }

        public RealTimeSeriesFactoryId FactoryId { get; }

        public string ItemKey { get; }

        public bool IsEmpty => this.FactoryId == RealTimeSeriesFactoryId.Empty && this.ItemKey == null;

        public bool Equals(FullRealTimeItemKey other)
        {
            return this.FactoryId == other.FactoryId && this.ItemKey == other.ItemKey;
        }

        public override bool Equals(object obj)
        {
            return obj is FullRealTimeItemKey other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return this.FactoryId.GetHashCode() ^ (this.ItemKey?.GetHashCode() ?? 0);
        }

        public static bool operator ==(FullRealTimeItemKey x, FullRealTimeItemKey y) => x.Equals(y);

        public static bool operator !=(FullRealTimeItemKey x, FullRealTimeItemKey y) => !x.Equals(y);
    }
}
