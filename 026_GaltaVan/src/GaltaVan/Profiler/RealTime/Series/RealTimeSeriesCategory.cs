/*
 * Immutable record of a series category, identified by the factory that offers it together with a
 * key; ToString shows the Name.
 */
namespace GaltaVan.Profiler.RealTime.Series
{
    public class RealTimeSeriesCategory
    {
        public RealTimeSeriesCategory(RealTimeSeriesFactoryId factoryId, RealTimeSeriesCategoryType type, string name, string key)
        {
            this.FactoryId = factoryId;
            this.Type = type;
            this.Name = name;
            this.Key = key;
        }

        /// <summary>
        /// Created anew on each access rather than stored, pairing the factory id with the category
        /// key.
        /// </summary>
        public FullRealTimeItemKey FullKey => new FullRealTimeItemKey(this.FactoryId, this.Key);
        public RealTimeSeriesFactoryId FactoryId { get; }
        public RealTimeSeriesCategoryType Type { get; }
        public string Name { get; }
        public string Key { get; }

        public override string ToString() => this.Name;
    }
}
