/*
 * Publishes four process-wide native resource statistics (total instances, total bytes,
 * allocations and allocated bytes) as real-time series in one category. The constructor builds one
 * description per statistic, and SummarySeries is the single list that availability checks, item
 * listing and key lookups all search by ItemKey. Creating series walks every process of the
 * source, resolves the key to a description, and asks each process's ResourceSummarySeriesProvider
 * for that plot type. The resulting series are renamed to the description's Name.
 * NativeSeriesDescription adds the plot type that drives this dispatch.
 */
using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace GaltaVan.Profiler.RealTime.Series.ResourceTracker
{
    /// <summary>
    /// Exported through MEF as a RealTimeSeriesFactory, so composition instantiates it through the
    /// parameterless constructor.
    /// </summary>
    [Export(typeof(RealTimeSeriesFactory))]
    public class NativeStatisticsSeriesFactory : RealTimeSeriesFactory
    {
        internal static readonly RealTimeSeriesFactoryId FactoryId = new RealTimeSeriesFactoryId("{A552CCAB-9950-4B47-AE3F-7343E0E5C45F}");

        /// <summary>
        /// Category key shared by the two total-value descriptions and compared against the
        /// caller's key in GetAvailableItemsAsync.
        /// </summary>
        internal static readonly string CategoryKey = "nativeSummary";
        internal static readonly RealTimeSeriesCategory Category = new RealTimeSeriesCategory(
            FactoryId, RealTimeSeriesCategoryType.ProfilerSeries, "Native resources statistics", CategoryKey);

        private readonly NativeSeriesDescription TotalInstancesDescription;
        private readonly NativeSeriesDescription TotalBytesDescription;

        private readonly NativeSeriesDescription AllocsDescription;
        private readonly NativeSeriesDescription AllocedBytesDescription;

        /// <summary>
        /// The order here is the order GetAvailableItemsAsync returns items in. Key lookups use the
        /// first match, so item keys should stay distinct.
        /// </summary>
        private readonly NativeSeriesDescription[] SummarySeries;

        /// <summary>
        /// Fifteen fixed colors. The descriptions reference this palette by SummaryPlotColorsKey
        /// and pick entries by default color index 0, 2, 4 and 5.
        /// </summary>
        private static readonly RealTimeColorPalette SummaryPlotColors = new FixedRealTimeColorPalette(
            Color.FromRgb(0xBD, 0x00, 0x26),
            Color.FromRgb(0xF0, 0x3B, 0x20),
            Color.FromRgb(0xFD, 0x8D, 0x3C),
            Color.FromRgb(0xFE, 0xCC, 0x5C),

            Color.FromRgb(0x00, 0x6D, 0x2C),
            Color.FromRgb(0x2C, 0xA2, 0x5F),

            Color.FromRgb(0x7A, 0x01, 0x77),
            Color.FromRgb(0xC5, 0x1B, 0x8A),

            Color.FromRgb(0x04, 0x5A, 0x8D),
            Color.FromRgb(0x2B, 0x8C, 0xBE),
            Color.FromRgb(0x74, 0xA9, 0xCF),

            Color.FromRgb(0xA6, 0x36, 0x03),
            Color.FromRgb(0xE6, 0x55, 0x0D),
            Color.FromRgb(0xFD, 0x8D, 0x3C),
            Color.FromRgb(0xFD, 0xBE, 0x85)

            );

        public const string SummaryPlotColorsKey = "NativeStatisticsSeriesFactory_SummaryPlotColors";

        /// <summary>
        /// Static field initializers run before this body, so SummaryPlotColors is already built
        /// when it is registered. The descriptions only carry the key string, which resolves once
        /// this registration has run.
        /// </summary>
        static NativeStatisticsSeriesFactory()
        {
            RealTimeColorPaletteProvider.Default.RegisterPalette(
                SummaryPlotColorsKey, SummaryPlotColors);
        }

        public NativeStatisticsSeriesFactory() : base(FactoryId)
        {
            this.TotalInstancesDescription = new NativeSeriesDescription(this, "TotalInstances", CategoryKey, "Total instances", "Instances",
                SeriesValueType.UInt32, RealTimePlotType.TotalInstances, SummaryPlotColorsKey, 0);
            this.TotalBytesDescription = new NativeSeriesDescription(this, "TotalBytes", CategoryKey, "Total bytes", "Bytes",
                SeriesValueType.UInt32, RealTimePlotType.TotalBytes, SummaryPlotColorsKey, 2, allowedPrefix: NumericScaling.Byte);
            // The two allocation statistics are Delta values with per-second name and unit
            // templates containing a {0} placeholder. They carry the managed statistics factory's
            // category key instead of this factory's.
            this.AllocsDescription = new NativeSeriesDescription(this, "Allocs", ManagedStatisticsSeriesFactory.CategoryKey, "Allocations", "Instances",
                SeriesValueType.Delta, RealTimePlotType.AllocsPerSec, SummaryPlotColorsKey, 4, namePerSec: "Allocations/{0}", unitPerSec: "Instances/{0}");
            this.AllocedBytesDescription = new NativeSeriesDescription(this, "AllocedBytes", ManagedStatisticsSeriesFactory.CategoryKey, "Alloced bytes", "Bytes",
                SeriesValueType.Delta, RealTimePlotType.BytesPerSec, SummaryPlotColorsKey, 5, namePerSec: "Alloced bytes/{0}", unitPerSec: "Bytes/{0}", allowedPrefix: NumericScaling.Byte);

            this.SummarySeries = new NativeSeriesDescription[]
            {
                this.TotalInstancesDescription,
                this.TotalBytesDescription,
                this.AllocsDescription,
                this.AllocedBytesDescription,
            };
        }

        /// <summary>
        /// A null source means "any source" and skips the session checks. Otherwise the session's
        /// file must have both real-time collection and resource tracking enabled. In both cases
        /// the key must match one of the four summary descriptions.
        /// </summary>
        public override bool IsItemAvailable(
            RealTimeSource realTimeSource,
            string itemKey )
        {
            ProfilerSession? session = realTimeSource?.Session;
            // The parentheses make the session test one operand, so the key lookup applies in both
            // branches. A non-null source with a null session yields false.
            return (realTimeSource == null || session is not null &&
                session.SessionFile.CollectRealTime &&
                session.SessionFile.ResourceTrackerEnabled) &&
                this.SummarySeries.FirstOrDefault(d => d.ItemKey == itemKey) != null;
        }

        /// <summary>
        /// Concatenates the series of every process source in enumeration order. An unknown key
        /// throws ArgumentException from the per-process overload on the first process. A source
        /// with no processes returns an empty array without validating the key.
        /// </summary>
        public override RealTimeSeries[] CreateSeries(
            RealTimeSource realTimeSource,
            string seriesKey,
            bool isDiscrete)
        {
            List<RealTimeSeries> series = new List<RealTimeSeries>();
            foreach (RealTimeProcessSource processSource in realTimeSource.ProcessSources)
            {
                var processSeries = this.CreateSeries(processSource, seriesKey, isDiscrete);
                if (processSeries != null)
                {
                    series.AddRange(processSeries);
                }
            }

            return series.ToArray();
        }

        public override Task<RealTimeSeriesCategory[]> GetAvailableCategoriesAsync(RealTimeSource realTimeSource, CancellationToken cancellationToken)
        {
            return Task.FromResult(new RealTimeSeriesCategory[] { Category });
        }

        /// <summary>
        /// Returns nothing for another category or for a non-null source that is not yet resolved.
        /// A null source lists all four items.
        /// </summary>
        public override Task<RealTimeItemDescription[]> GetAvailableItemsAsync(RealTimeSource realTimeSource, string categoryKey, NameProvider nameProvider, CancellationToken cancellationToken)
        {
            if (categoryKey != Category.Key || realTimeSource is not null && !realTimeSource.IsResolved)
            {
                return Task.FromResult<RealTimeItemDescription[]>(ArrayUtilities<RealTimeItemDescription>.Empty);
            }

            // This reads ResourceTrackerEnabled from the session itself, not from SessionFile as
            // IsItemAvailable does. The result is all four items or none.
            var resourceTrackerEnabled = (realTimeSource is null) || realTimeSource.Session.ResourceTrackerEnabled;
            var result = new List<RealTimeItemDescription>();
            foreach (var summarySeries in this.SummarySeries)
            {
                if (resourceTrackerEnabled)
                {
                    result.Add(summarySeries);
                }
            }

            return Task.FromResult(result.ToArray());
        }

        public override Task<RealTimeItemDescription> GetItemDescriptionAsync(RealTimeSource realTimeSource, string itemKey, NameProvider nameProvider)
        {
            return Task.FromResult<RealTimeItemDescription>(this.GetSeriesDescription(realTimeSource, itemKey, nameProvider));
        }

        /// <summary>
        /// Linear search of SummarySeries by ItemKey. The source and name provider are not used,
        /// and null is returned for an unknown key.
        /// </summary>
        private NativeSeriesDescription GetSeriesDescription(RealTimeSource realTimeSource, string itemKey, NameProvider nameProvider)
        {
            return this.SummarySeries.FirstOrDefault(s => s.ItemKey == itemKey);
        }

        private IReadOnlyList<RealTimeSeries> CreateSeries(RealTimeProcessSource processSource, string seriesKey, bool isDiscrete )
        {
            // Nulls are passed because the lookup ignores the source and the name provider.
            NativeSeriesDescription description = this.GetSeriesDescription( null, seriesKey, null );
            if( description == null )
                throw new ArgumentException( "Invalid seriesKey", "seriesKey" );

            IReadOnlyList<RealTimeSeries> genericSeries;

            switch( description.SeriesType )
            {
                case RealTimePlotType.TotalInstances:
                case RealTimePlotType.TotalBytes:
                case RealTimePlotType.AllocsPerSec:
                case RealTimePlotType.BytesPerSec:
                    // All four statistics come from the same per-process summary provider, which
                    // receives the plot type to select the data.
                    genericSeries = processSource.ResourceSummarySeriesProvider.CreateDataSeries( description.SeriesType );
                    break;
                default:
                    throw new InvalidOperationException( string.Format( "Unexpected SeriesType '{0}' for key '{1}'.",
                        description.SeriesType, seriesKey ) );
            }

            // A provider may return null. The caller skips it, and here renaming is skipped for
            // it.
            if( genericSeries != null )
            {
                foreach( RealTimeSeries series in genericSeries )
                {
                    series.Name = description.Name;
                }
            }

            return genericSeries;
        }

    }

    /// <summary>
    /// Series description that also records which RealTimePlotType it draws; both factories switch
    /// on this type to pick the data.
    /// </summary>
    internal class NativeSeriesDescription : RealTimeSeriesDescription
    {
        internal NativeSeriesDescription( RealTimeSeriesFactory factory,
            string seriesKey,
            string categoryKey,
            string name,
            string unit,
            SeriesValueType valueType,
            RealTimePlotType seriesType,
             string colorPaletteKey,
            int? defaultColorIndex,
            bool defaultIncluded = false,
            RealTimeGroupDescription? group = null,
            string? longName = null,
            string? namePerSec = null,
            string? unitPerSec = null,
            string displayFormat = "N0",
            NumericScaling allowedPrefix = NumericScaling.Prefixed,
            bool hasContinuousData = true,
            bool hasDiscreteData = false,
            int priority = 0,
            int defaultAxisOrder = 0,
            bool beginGroup = false )
            : base( factory, seriesKey, categoryKey, name, valueType, colorPaletteKey, defaultColorIndex,
                defaultIncluded, group, longName, unit, namePerSec, unitPerSec, displayFormat, allowedPrefix,
                hasContinuousData, hasDiscreteData, priority, defaultAxisOrder, beginGroup )
        {
            this.SeriesType = seriesType;
        }

        internal RealTimePlotType SeriesType { get; }
    }
}
