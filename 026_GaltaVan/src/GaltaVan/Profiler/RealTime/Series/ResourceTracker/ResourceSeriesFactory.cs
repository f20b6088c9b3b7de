/*
 * Publishes one group of real-time series per unmanaged resource that the profiled processes have
 * collected, each group holding total instances, total bytes, allocations and allocated bytes.
 * Item keys are composed as "series\resource" by GetResourceSeriesKey and parsed back by SplitKey.
 * The group form uses "(all)" as its series part, for example "(all)\Handle" or
 * "TotalBytes\Handle". Descriptions are not cached: every lookup rebuilds them from the key.
 * Listing walks each process's collected resources, while series creation resolves the resource in
 * each process and reads from that resource source's DeltaSeriesProvider.
 */
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;
using GaltaVan.Profiler.RealTime.Series.ResourceTracker;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace GaltaVan.Profiler.RealTime.Series.ResourceTracker
{
    [Export(typeof(RealTimeSeriesFactory))]
    public class ResourceSeriesFactory : RealTimeSeriesFactory
    {
        /// <summary>
        /// Assigned in the static constructor from the shared list of known factory ids.
        /// </summary>
        internal static readonly RealTimeSeriesFactoryId FactoryId;

        internal const string CategoryKey = "resources";
        internal static readonly RealTimeSeriesCategory Category;

        /// <summary>
        /// Series part of a group's item key. SplitKey treats it like any other series name, and
        /// callers compare against it to tell a group from a series.
        /// </summary>
        private const string GroupKey = "(all)";
        /// <summary>
        /// SplitKey searches for this character, while GetResourceSeriesKey writes a literal
        /// backslash, so the two must stay identical for keys to round-trip.
        /// </summary>
        private const char KeySeparator = '\\';

        private static readonly RealTimeColorPalette PlotColors;

        public const string PlotColorsKey = "ResourceSeriesFactory_PlotColors";

        /// <summary>
        /// Builds the category and the seven-color palette, then registers the palette so group
        /// descriptions can refer to it by PlotColorsKey.
        /// </summary>
        static ResourceSeriesFactory()
        {
            FactoryId = KnownRealTimeSeriesFactories.ResourceSeriesFactory;

            Category = new RealTimeSeriesCategory(FactoryId,
                RealTimeSeriesCategoryType.ProfilerSeries, "Resources", CategoryKey );

            PlotColors = new FixedRealTimeColorPalette(
                Color.FromRgb(0xE4, 0x1A, 0x1C),
                Color.FromRgb(0x37, 0x7E, 0xB8),
                Color.FromRgb(0x4D, 0xAF, 0x4A),
                Color.FromRgb(0x98, 0x4E, 0xA3),
                Color.FromRgb(0xFF, 0x7F, 0x00),
                Color.FromRgb(0xA6, 0x56, 0x28),
                Color.FromRgb(0xF7, 0x81, 0xBF));

            RealTimeColorPaletteProvider.Default.RegisterPalette( PlotColorsKey, PlotColors );
        }


        public ResourceSeriesFactory() : base(FactoryId)
        {
        }

        /// <summary>
        /// Uses the same session rule as the native statistics factory. It accepts a key whose
        /// series part is one of the four statistics or the group marker; the resource part is not
        /// checked against any process.
        /// </summary>
        public override bool IsItemAvailable(RealTimeSource realTimeSource, string itemKey )
        {
            ProfilerSession? session = realTimeSource?.Session;
            if( realTimeSource == null || (session is not null &&
                session.SessionFile.CollectRealTime &&
                session.SessionFile.ResourceTrackerEnabled) )
            {
                if( SplitKey( itemKey, out _, out string seriesKey ) )
                {
                    if( seriesKey == "TotalInstances" || seriesKey == "TotalBytes" ||
                        seriesKey == "Allocs" || seriesKey == "AllocedBytes" || seriesKey == GroupKey )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override RealTimeSeries[] CreateSeries(
            RealTimeSource realTimeSource,
            string seriesKey,
            bool isDiscrete )
        {
            // A null description (unparsable key, unknown series name, or failed resource name
            // parsing) ends in ArgumentException. Series are looked up with NameProvider.Default.
            NativeSeriesDescription? description = (NativeSeriesDescription)this.GetItemDescription( realTimeSource, seriesKey, NameProvider.Default );
            if( description != null )
            {
                List<RealTimeSeries> series = new List<RealTimeSeries>();
                // Processes that do not hold the resource return null and are skipped, so the
                // result may be empty.
                foreach (RealTimeProcessSource processSource in realTimeSource.ProcessSources)
                {
                    IReadOnlyList<RealTimeSeries> processSeries = this.CreateSeries(processSource, description, isDiscrete);
                    if (processSeries != null)
                    {
                        series.AddRange(processSeries);
                    }
                }

                return series.ToArray();
            }
            else
            {
                throw new ArgumentException( "Invalid seriesKey", "seriesKey" );
            }
        }

        /// <summary>
        /// The resource key is taken from the description's ItemKey. It returns null when the
        /// process has no such resource or no source for it, so no exception occurs for absent
        /// resources.
        /// </summary>
        private IReadOnlyList<RealTimeSeries>? CreateSeries(RealTimeProcessSource processSource, NativeSeriesDescription description, bool isDiscrete)
        {
            // The series part is only used in the error message; dispatch uses SeriesType.
            SplitKey( description.ItemKey, out string resourceKey, out string seriesKey );
            IReadOnlyList<RealTimeSeries>? genericSeries = null;

            UnmanagedResource resource = processSource.Process.GetResource( resourceKey );
            if( resource != null )
            {
                var resourceSource = processSource.GetResourceSource( resource );
                if( resourceSource != null )
                {
                    switch( description.SeriesType )
                    {
                        case RealTimePlotType.TotalInstances:
                        case RealTimePlotType.TotalBytes:
                        case RealTimePlotType.AllocsPerSec:
                        case RealTimePlotType.BytesPerSec:
                            // Each of the four plot types is served by the resource's own delta
                            // provider, which receives the plot type.
                            genericSeries = resourceSource.DeltaSeriesProvider.CreateDataSeries( description.SeriesType );
                            break;
                        default:
                            throw new InvalidOperationException( string.Format( "Unexpected SeriesType '{0}' for key '{1}'.",
                                description.SeriesType, seriesKey ) );
                    }
                }
            }

            if( genericSeries != null )
            {
                foreach( RealTimeSeries series in genericSeries )
                {
                    // FullName is used here, whereas the summary factory uses Name.
                    series.Name = description.FullName;
                }
            }

            return genericSeries;
        }

        public override Task<RealTimeSeriesCategory[]> GetAvailableCategoriesAsync(RealTimeSource realTimeSource, CancellationToken cancellationToken)
        {
            return Task.FromResult(new RealTimeSeriesCategory[] { Category });
        }

        /// <summary>
        /// Only answers for this category and a non-null source. It builds one group per distinct
        /// resource key across all processes, in first-seen order.
        /// </summary>
        public override Task<RealTimeItemDescription[]> GetAvailableItemsAsync(RealTimeSource realTimeSource, string categoryKey, NameProvider nameProvider, CancellationToken cancellationToken)
        {
            if( categoryKey == Category.Key && realTimeSource != null )
            {
                var groups = new List<RealTimeItemDescription>();
                // Maps a resource key to its group so a resource collected by several processes
                // yields a single group.
                var availableGroups = new Dictionary<string, RealTimeGroupDescription>();
                foreach( RealTimeProcessSource processSource in realTimeSource.ProcessSources )
                {
                    var realTimeData = processSource.ProcessRealTimeData;
                    if( realTimeData != null )
                    {
                        foreach( UnmanagedResource resource in realTimeData.GetCollectedResources() )
                        {
                            string resourceKey = GetSeriesResourceKey( resource );
                            if( !availableGroups.TryGetValue( resourceKey, out RealTimeGroupDescription? group ) )
                            {
                                string resourceName = resource.ToString();
                                // Both display names are the resource's ToString().
                                // GetGroupDescription, used for key lookups, derives the names by
                                // parsing the key as a type name instead.
                                group = new RealTimeGroupDescription( this, GetResourceSeriesKey( resourceKey, GroupKey ),
                                    CategoryKey, resourceName, resourceName, PlotColorsKey, true, NumericScaling.Normal, SeriesValueType.Int32, true );
                                groups.Add( group );
                                availableGroups.Add( resourceKey, group );
                            }
                        }
                    }
                }

                return Task.FromResult( groups.ToArray() );
            }

            return Task.FromResult<RealTimeItemDescription[]>( ArrayUtilities<RealTimeItemDescription>.Empty );
        }

        /// <summary>
        /// Returns nothing unless this very factory instance created the group and a source is
        /// given. Each collected resource whose group key equals the group's ItemKey contributes
        /// its four default series.
        /// </summary>
        public override RealTimeSeriesDescription[] GetAvailableGroupSeries( RealTimeSource realTimeSource, RealTimeGroupDescription group, NameProvider nameProvider )
        {
            if( ReferenceEquals( group.Factory, this ) && realTimeSource != null )
            {
                var groupSeries = new List<RealTimeSeriesDescription>();
                foreach( RealTimeProcessSource processSource in realTimeSource.ProcessSources )
                {
                    var realTimeData = processSource.ProcessRealTimeData;
                    if( realTimeData != null )
                    {
                        foreach( UnmanagedResource resource in realTimeData.GetCollectedResources() )
                        {
                            string resourceKey = GetSeriesResourceKey( resource );
                            if( GetResourceSeriesKey( resourceKey, GroupKey ) == group.ItemKey )
                            {
                                foreach( var ts in this.CreateDefaultResourceSeries( resourceKey, group ) )
                                {
                                    // Linear duplicate check by ItemKey, so a resource seen in
                                    // several processes adds its four series only once.
                                    if( groupSeries.Find( sd => sd.ItemKey == ts.ItemKey ) == null )
                                    {
                                        groupSeries.Add( ts );
                                    }
                                }
                            }
                        }
                    }
                }

                return groupSeries.ToArray();
            }

            return ArrayUtilities<RealTimeSeriesDescription>.Empty;
        }

        /// <summary>
        /// Always four descriptions in the order TotalInstances, TotalBytes, Allocs, AllocedBytes.
        /// The type key is the resource key.
        /// </summary>
        private IList<RealTimeSeriesDescription> CreateDefaultResourceSeries( string typeKey, RealTimeGroupDescription typeGroup )
        {
            RealTimeSeriesDescription[] resourceInfos = new RealTimeSeriesDescription[]
            {
                this.CreateResourceSeriesDescription( typeKey, "TotalInstances", typeGroup ),
                this.CreateResourceSeriesDescription( typeKey, "TotalBytes", typeGroup ),
                this.CreateResourceSeriesDescription( typeKey, "Allocs", typeGroup ),
                this.CreateResourceSeriesDescription( typeKey, "AllocedBytes", typeGroup ),
            };

            return resourceInfos;
        }

        /// <summary>
        /// Composes the group item key for a resource; for example, a resource whose ToString() is
        /// "Handle" gives "(all)\Handle".
        /// </summary>
        internal static string GetGroupKey( UnmanagedResource resource )
        {
            string resourceKey = GetSeriesResourceKey( resource );
            return GetResourceSeriesKey(resourceKey, GroupKey);
        }

        /// <summary>
        /// The resource's ToString() is its key, so resources with equal text share one group.
        /// </summary>
        internal static string GetSeriesResourceKey( UnmanagedResource resource )
        {
            return resource.ToString();
        }

        /// <summary>
        /// True only when the key splits and its resource part equals resourceKey exactly; the
        /// series part is ignored.
        /// </summary>
        internal bool IsResourceSeriesKey( string fullSeriesKey, string resourceKey )
        {
            return SplitKey( fullSeriesKey, out string itemResourceKey, out _ ) &&
                resourceKey == itemResourceKey;
        }


        /// <summary>
        /// Builds the description for one of the four series names, with the series name as the
        /// first key part. Any other name yields null.
        /// </summary>
        private RealTimeSeriesDescription CreateResourceSeriesDescription( string resourceKey, string seriesKey, RealTimeGroupDescription typeGroup )
        {

            switch( seriesKey )
            {
                case "TotalInstances":
                    // A null palette key is passed, while the color indices match the summary
                    // factory (0, 2, 4, 5). Descriptions start excluded and belong to the given
                    // group.
                    return new NativeSeriesDescription( this, GetResourceSeriesKey( resourceKey, "TotalInstances" ),
                        CategoryKey, "Total instances", "Instances", SeriesValueType.UInt32, RealTimePlotType.TotalInstances, null, 0, false, typeGroup );
                case "TotalBytes":
                    return new NativeSeriesDescription( this, GetResourceSeriesKey( resourceKey, "TotalBytes" ),
                        CategoryKey, "Total bytes", "Bytes", SeriesValueType.UInt32, RealTimePlotType.TotalBytes, null, 2, false, typeGroup,
                        allowedPrefix: NumericScaling.Byte );
                case "Allocs":
                    return new NativeSeriesDescription( this, GetResourceSeriesKey( resourceKey, "Allocs" ),
                        CategoryKey, "Allocations", "Instances", SeriesValueType.Delta, RealTimePlotType.AllocsPerSec, null, 4, false,
                        typeGroup, null, "Allocations/{0}", "Instances/{0}" );
                case "AllocedBytes":
                    return new NativeSeriesDescription( this, GetResourceSeriesKey( resourceKey, "AllocedBytes" ),
                       CategoryKey, "Alloced bytes", "Bytes", SeriesValueType.Delta, RealTimePlotType.BytesPerSec, null, 5, false,
                          typeGroup, null, "Alloced bytes/{0}", "Bytes/{0}", allowedPrefix: NumericScaling.Byte );

                default:
                    return null;
            }
        }

        public override Task<RealTimeItemDescription> GetItemDescriptionAsync(RealTimeSource realTimeSource, string fullKey, NameProvider nameProvider)
        {
            return Task.FromResult<RealTimeItemDescription>(this.GetItemDescription(realTimeSource, fullKey, nameProvider));
        }

        /// <summary>
        /// Rebuilds a description from a full key. The group marker returns the group itself, which
        /// is not a NativeSeriesDescription.
        /// </summary>
        private RealTimeItemDescription GetItemDescription(RealTimeSource realTimeSource, string fullKey, NameProvider nameProvider)
        {
            if( SplitKey( fullKey, out string resourceKey, out string seriesKey ) )
            {
                RealTimeGroupDescription groupDescription = this.GetGroupDescription( realTimeSource, resourceKey, nameProvider );
                if( groupDescription != null )
                {
                    if( seriesKey == GroupKey )
                        return groupDescription;
                    return this.CreateResourceSeriesDescription( resourceKey, seriesKey, groupDescription );
                }
            }

            return null;
        }

        /// <summary>
        /// The source is not used. The key is parsed as a reflection type name to produce a
        /// namespace-qualified full name and a short name in the name provider's language.
        /// </summary>
        internal RealTimeGroupDescription GetGroupDescription( RealTimeSource realTimeSource, string resourceKey, NameProvider nameProvider )
        {
            try
            {
                var resourceName = TypeName.FromReflectionTypeName( resourceKey );
                string resourceFullName = resourceName.ToString( nameProvider.Language,
                    TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeNestedName | TypeNameOptions.UseBuiltInTypeNames );
                string resourceShortName = resourceName.ToString( nameProvider.Language,
                    TypeNameOptions.IncludeName | TypeNameOptions.IncludeNestedName | TypeNameOptions.UseBuiltInTypeNames );

                return new RealTimeGroupDescription( this, GetResourceSeriesKey( resourceKey, GroupKey ),
                    CategoryKey, resourceFullName, resourceShortName, PlotColorsKey, true, NumericScaling.Normal, SeriesValueType.Int32, true, false );
            }
            catch( Exception )
            {
                // Silently ignore failure to get resource name.
            }

            return null;
        }

        /// <summary>
        /// Series part first, then resource. For example, ("Handle", "Allocs") gives
        /// "Allocs\Handle".
        /// </summary>
        private static string GetResourceSeriesKey( string resourceKey, string seriesKey )
        {
            return seriesKey + @"\" + resourceKey;
        }

        /// <summary>
        /// Splits at the first separator: the text before it is the series key and the rest is the
        /// resource key, so a resource key may itself contain backslashes.
        /// </summary>
        private static bool SplitKey( string fullKey, out string resourceName, out string seriesKey )
        {
            int separatorIndex = fullKey.IndexOf( KeySeparator );
            int length = fullKey.Length - (separatorIndex + 1);
            // This rejects a missing separator (index -1), a leading separator (index 0), and a
            // separator in last position. For "Allocs\Handle", the index is 6 and the remaining
            // length is 13 - 7 = 6, so the split succeeds.
            if( separatorIndex < 1 || length < 1 )
            {
                resourceName = null;
                seriesKey = null;
                return false;
            }

            seriesKey = fullKey.Substring( 0, separatorIndex );
            resourceName = fullKey.Substring( separatorIndex + 1 );

            return true;
        }

    }




}
