/*
 * Exposes per-type managed memory plots to the real-time view and is exported through MEF as a
 * RealTimeSeriesFactory. Every item is addressed by a key made of a series part, a backslash and a
 * reflection type name, where the series part is either "(all)" for the type's group or a series
 * name such as "LiveBytes". Listing happens in two steps: GetAvailableItemsAsync returns one group
 * per type the session has collected, and GetAvailableGroupSeries expands a group into its series
 * descriptions. CreateSeries parses a key back into a description and asks each process's type
 * source for the matching data series, collecting the series of all processes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Media;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Series.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    [Export(typeof(RealTimeSeriesFactory))]
    public class ManagedTypeSeriesFactory : RealTimeSeriesFactory
    {
        /// <summary>
        /// Fills the static fields declared at the end of the class and registers the seven-colour
        /// palette with the default provider under ClassPlotColorsKey; group descriptions refer to
        /// the palette only through that key, so their colours depend on this registration.
        /// </summary>
        static ManagedTypeSeriesFactory()
        {
            FactoryId = KnownRealTimeSeriesFactories.ManagedTypeSeries;
            Category = new RealTimeSeriesCategory(FactoryId, RealTimeSeriesCategoryType.ProfilerSeries, "Types", CategoryKey);

            ClassPlotColors = new FixedRealTimeColorPalette(
                                    System.Windows.Media.Color.FromRgb(0xE4, 0x1A, 0x1C),
                                    System.Windows.Media.Color.FromRgb(0x37, 0x7E, 0xB8),
                                    System.Windows.Media.Color.FromRgb(0x4D, 0xAF, 0x4A),
                                    System.Windows.Media.Color.FromRgb(0x98, 0x4E, 0xA3),
                                    System.Windows.Media.Color.FromRgb(0xFF, 0x7F, 0x00),
                                    System.Windows.Media.Color.FromRgb(0xA6, 0x56, 0x28),
                                    System.Windows.Media.Color.FromRgb(0xF7, 0x81, 0xBF));

            RealTimeColorPaletteProvider.Default.RegisterPalette(ClassPlotColorsKey, ClassPlotColors);
        }

        /// <summary>
        /// FactoryId is already set when it is passed to the base, because the static constructor
        /// runs before the first instance is created.
        /// </summary>
        public ManagedTypeSeriesFactory()
            : base(FactoryId)
        {
        }

        /// <summary>
        /// With no source, any well-formed key counts as available. With a source, the session must
        /// be collecting real-time data; then group keys are always available, and a series key is
        /// available only if the managed statistics factory reports a series with the same series
        /// part, e.g. "LiveBytes\System.String" checks the statistics series "LiveBytes". Malformed
        /// keys return false.
        /// </summary>
        public override bool IsItemAvailable(RealTimeSource realTimeSource, string itemKey)
        {
            ProfilerSession session = realTimeSource?.Session;
            if (realTimeSource == null || session?.CollectRealTime == true)
            {
                if (SplitKey(itemKey, out string typeName, out string seriesKey))
                {
                    return realTimeSource == null || seriesKey == GroupKey || session?.RealTimeData.IsRealTimeSeriesAvailable(
                        new FullRealTimeItemKey(ManagedStatisticsSeriesFactory.FactoryId, seriesKey)) == true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the key to a per-type series description and gathers that series from every
        /// process source, skipping processes where the type is absent. Keys whose description
        /// isn't a ManagedSeriesDescription, including keys that don't parse or name an unknown
        /// series, throw ArgumentException.
        /// </summary>
        public override RealTimeSeries[] CreateSeries(RealTimeSource realTimeSource, string seriesKey, bool isDiscrete)
        {
            if (GetItemDescription(realTimeSource, seriesKey, NameProvider.Default) is ManagedSeriesDescription descr)
            {
                List<RealTimeSeries> result = new List<RealTimeSeries>();
                foreach (RealTimeProcessSource processSource in realTimeSource.ProcessSources)
                {
                    IReadOnlyList<RealTimeSeries> processSeries = CreateSeries(processSource, descr, isDiscrete);
                    if (processSeries != null)
                    {
                        result.AddRange(processSeries);
                    }
                }
                return result.ToArray();
            }

            throw new ArgumentException("Invalid seriesKey", nameof(seriesKey));
        }

        /// <summary>
        /// Returns null when the process has no matching type, which the public CreateSeries skips.
        /// The plot type picks the provider: total counts and allocation rates come from the delta
        /// provider, live counts, live bytes and disposed counts from the full-GC provider,
        /// undisposed and finalized counts from the GC provider; the latter two providers get
        /// !isDiscrete as their second argument.
        /// </summary>
        private IReadOnlyList<RealTimeSeries> CreateSeries(RealTimeProcessSource processSource, ManagedSeriesDescription description, bool isDiscrete)
        {
            // The key has already passed SplitKey in GetItemDescription, so the return value is
            // not checked here.
            SplitKey(description.ItemKey, out string typeName, out string seriesKey);
            IReadOnlyList<RealTimeSeries> series = null;

            // A type the process's name cache can't match yields null and therefore no series for
            // this process.
            ManagedType type = processSource.TypeNameCache.GetMatchingType(typeName, false);
            if (type != null)
            {
                RealTimeTypeSource typeSource = processSource.GetTypeSource(type);
                if(typeSource != null)
                {
                    switch (description.SeriesType)
                    {
                        case RealTimePlotType.TotalInstances:
                        case RealTimePlotType.TotalBytes:
                        case RealTimePlotType.AllocsPerSec:
                        case RealTimePlotType.BytesPerSec:
                            series = typeSource.DeltaSeriesProvider.CreateDataSeries(description.SeriesType);
                            break;
                        case RealTimePlotType.LiveInstances:
                        case RealTimePlotType.LiveBytes:
                        case RealTimePlotType.DisposedInstances:
                            series = typeSource.FullGcSeriesProvider.CreateDataSeries(description.SeriesType, !isDiscrete);
                            break;
                        case RealTimePlotType.UndisposedInstances:
                        case RealTimePlotType.FinalizedInstances:
                            series = typeSource.GcSeriesProvider.CreateDataSeries(description.SeriesType, !isDiscrete);
                            break;
                        // Only the nine plot types produced by CreateTypeSeriesDescription are
                        // expected here; any other value throws.
                        default:
                            throw new InvalidOperationException(string.Format("Unexpected SeriesType '{0}' for key '{1}'.",
                                description.SeriesType, seriesKey));
                    }
                }
                else
                {
                    Debug.BreakFunc();
                }
            }

            // Every returned series is renamed to the description's full name, so series from
            // different processes carry the same display name.
            if (series != null)
            {
                foreach (RealTimeSeries s in series)
                    s.Name = description.FullName;
            }

            return series;
        }

        /// <summary>
        /// The factory offers this single category whatever the source, even a null one.
        /// </summary>
        public override Task<RealTimeSeriesCategory[]> GetAvailableCategoriesAsync(RealTimeSource realTimeSource, CancellationToken cancellationToken)
        {
            return Task.FromResult(new[] { Category });
        }

        /// <summary>
        /// Lists only type groups, one per collected type name, keyed "(all)\" plus the reflection
        /// name; individual series are listed later through GetAvailableGroupSeries. Any other
        /// category or a null source yields an empty array.
        /// </summary>
        public override Task<RealTimeItemDescription[]> GetAvailableItemsAsync(
            RealTimeSource realTimeSource, string categoryKey,
            NameProvider nameProvider,  CancellationToken cancellationToken)
        {
            if (categoryKey == Category.Key && realTimeSource != null)
            {
                List<RealTimeItemDescription> seriesDescriptions = new List<RealTimeItemDescription>();
                // Keeps a type name that appears twice in the collected list from producing two
                // groups.
                var serieGroups = new Dictionary<string, RealTimeGroupDescription>();

                var session = realTimeSource.Session;
                var realTimeData = session?.RealTimeData;
                if (realTimeData != null)
                {
                    foreach (string typeName in realTimeData.GetCollectedTypes())
                    {
                        string seriesTypeKey = GetSeriesTypeKey(typeName);
                        if (!serieGroups.TryGetValue(seriesTypeKey, out RealTimeGroupDescription groupDescr))
                        {
                            TypeName t = TypeName.FromReflectionTypeName(typeName);
                            // The short name is the type name alone and the long name adds
                            // namespaces, both rendered in the caller's language.
                            string name = t.ToString(nameProvider.Language, TypeNameOptions.Culture | TypeNameOptions.Names);
                            string longName = t.ToString(nameProvider.Language, TypeNameOptions.Culture | TypeNameOptions.Namespaces | TypeNameOptions.Names);

                            groupDescr = new RealTimeGroupDescription(new RealTimeGroupDescriptionData
                            {
                                Factory = this,
                                ItemKey = GetTypeSeriesKey(seriesTypeKey, GroupKey),
                                CategoryKey = CategoryKey,
                                Name = name,
                                LongName = longName,
                                ColorPaletteKey = ClassPlotColorsKey,
                                CanIncludeAllSeries = true
                            });
                            seriesDescriptions.Add(groupDescr);
                            serieGroups.Add(seriesTypeKey, groupDescr);
                        }
                    }
                }

                return Task.FromResult(seriesDescriptions.ToArray());
            }

            return Task.FromResult(ArrayUtilities<RealTimeItemDescription>.Empty);
        }

        /// <summary>
        /// Expands a group by scanning every process's collected types for those whose group key
        /// equals group.ItemKey. Descriptions are deduplicated by ItemKey, so the result is the
        /// union across processes: a type present in two processes yields each series once, and a
        /// dispose or finalizer series appears if any matching type offers it.
        /// </summary>
        public override RealTimeSeriesDescription[] GetAvailableGroupSeries(
            RealTimeSource realTimeSource, RealTimeGroupDescription group, NameProvider nameProvider)
        {
            if (group.Factory == this && realTimeSource != null)
            {
                List<RealTimeSeriesDescription> seriesDescriptions = new List<RealTimeSeriesDescription>();
                foreach (RealTimeProcessSource processSource in realTimeSource.ProcessSources)
                {
                    ProcessRealTimeData realTimeData = processSource.ProcessRealTimeData;
                    if (realTimeData != null)
                    {
                        foreach (ManagedType type in realTimeData.GetCollectedTypes())
                        {
                            // This key is built from ManagedType formatting, while group keys in
                            // GetAvailableItemsAsync use the reflection name unchanged, so a group
                            // only finds its types when both give the same string.
                            string seriesTypeKey = GetSeriesTypeKey(type);
                            if (GetTypeSeriesKey(seriesTypeKey, GroupKey) == group.ItemKey)
                            {
                                foreach (var ts in CreateDefaultTypeSeries(seriesTypeKey, group, type))
                                {
                                    if(seriesDescriptions.Find(sd => sd.ItemKey == ts.ItemKey) == null)
                                    {
                                        seriesDescriptions.Add(ts);
                                    }
                                }
                            }
                        }
                    }
                }

                return seriesDescriptions.ToArray();
            }

            return ArrayUtilities<RealTimeSeriesDescription>.Empty;
        }

        /// <summary>
        /// Always six series: instance and byte totals, live counts, and the two allocation rates.
        /// Disposable types add disposed and undisposed counts and types with a finalizer add
        /// finalized counts, giving at most nine; a null type gets only the six.
        /// </summary>
        private IList<RealTimeSeriesDescription> CreateDefaultTypeSeries(string typeKey, RealTimeGroupDescription typeGroup, ManagedType type)
        {
            List<RealTimeSeriesDescription> seriesDescriptions = new List<RealTimeSeriesDescription>();
            seriesDescriptions.AddRange(new[] {
                CreateTypeSeriesDescription( typeKey, "TotalInstances", typeGroup),
                CreateTypeSeriesDescription( typeKey, "LiveInstances", typeGroup),
                CreateTypeSeriesDescription( typeKey, "TotalBytes", typeGroup),
                CreateTypeSeriesDescription( typeKey, "LiveBytes", typeGroup),
                CreateTypeSeriesDescription( typeKey, "Allocs", typeGroup),
                CreateTypeSeriesDescription( typeKey, "AllocedBytes", typeGroup)});

            if (type != null)
            {
                if (type.IsDisposable)
                {
                    seriesDescriptions.Add(CreateTypeSeriesDescription(typeKey, "DisposedInstances", typeGroup));
                    seriesDescriptions.Add(CreateTypeSeriesDescription(typeKey, "UndisposedInstances", typeGroup));
                }
                if (type.HasFinalizer)
                {
                    seriesDescriptions.Add(CreateTypeSeriesDescription(typeKey, "FinalizedInstances", typeGroup));
                }
            }

            return seriesDescriptions;
        }

        /// <summary>
        /// For example, a type formatted as System.String gives "(all)\System.String".
        /// </summary>
        internal static string GetGroupKey(ManagedType type)
        {
            return GetTypeSeriesKey(GetSeriesTypeKey(type), GroupKey);
        }

        /// <summary>
        /// Reflection names are used unchanged as the type part of a key.
        /// </summary>
        internal static string GetSeriesTypeKey(string reflectionTypeName) => reflectionTypeName;

        /// <summary>
        /// Formats with namespaces, qualified names and names in the default syntax language; the
        /// result is compared against keys built from reflection names.
        /// </summary>
        internal static string GetSeriesTypeKey(ManagedType type) => type.ToString(SyntaxLanguage.Default,
            TypeNameOptions.Namespaces | TypeNameOptions.QualifiedNames | TypeNameOptions.Names);

        /// <summary>
        /// True only when the key parses and its type part equals typeKey exactly; the series part
        /// is ignored, so the type's group key and all its series keys match.
        /// </summary>
        internal bool IsTypeSeriesKey(string fullSeriesKey, string typeKey)
        {
            return SplitKey(fullSeriesKey, out var foundTypeKey, out var _) && typeKey == foundTypeKey;
        }

        /// <summary>
        /// Maps a series name to its description; "Allocs" and "AllocedBytes" select the
        /// AllocsPerSec and BytesPerSec plot types. Count and byte series use SeriesValueType.Sum,
        /// the two allocation series Rate, and undisposed and finalized counts LastValue. An
        /// unknown name returns null, which GetItemDescription passes on.
        /// </summary>
        private RealTimeSeriesDescription CreateTypeSeriesDescription(string typeKey, string seriesKey, RealTimeGroupDescription typeGroup)
        {
            switch (seriesKey)
            {
                case "TotalInstances":
                    return new ManagedSeriesDescription(this, GetTypeSeriesKey(typeKey, "TotalInstances"), CategoryKey,
                        "Total instances", "Instances", SeriesValueType.Sum, RealTimePlotType.TotalInstances, null,
                        RealTimeColorIndex.AllocInstancesPlot, true, false, typeGroup, null, null, null,
                        "N0", NumericScaling.Normal, true, false, 0, 3, false, SeriesUpdate.Delta);
                case "LiveInstances":
                    return new ManagedSeriesDescription(this, GetTypeSeriesKey(typeKey, "LiveInstances"), CategoryKey,
                        "Live instances", "Instances", SeriesValueType.Sum, RealTimePlotType.LiveInstances, null,
                        RealTimeColorIndex.LiveInstancesPlot, false, false, typeGroup, null, null, null,
                        "N0", NumericScaling.Normal, true, true, 0, 3, false, SeriesUpdate.FullGC);
                case "TotalBytes":
                    return new ManagedSeriesDescription(this, GetTypeSeriesKey(typeKey, "TotalBytes"), CategoryKey,
                        "Total bytes", "Bytes", SeriesValueType.Sum, RealTimePlotType.TotalBytes, null,
                        RealTimeColorIndex.AllocBytesPlot, true, true, typeGroup, null, null, null,
                        "N0", NumericScaling.Byte, true, false, 0, 3, false, SeriesUpdate.Delta);
                case "LiveBytes":
                    return new ManagedSeriesDescription(this, GetTypeSeriesKey(typeKey, "LiveBytes"), CategoryKey,
                        "Live bytes", "Bytes", SeriesValueType.Sum, RealTimePlotType.LiveBytes, null,
                        RealTimeColorIndex.LiveBytesPlot, false, false, typeGroup, null, null, null,
                        "N0", NumericScaling.Byte, true, true, 0, 3, false, SeriesUpdate.FullGC);
                case "Allocs":
                    return new ManagedSeriesDescription(this, GetTypeSeriesKey(typeKey, "Allocs"), CategoryKey,
                        "Allocations", "Instances", SeriesValueType.Rate, RealTimePlotType.AllocsPerSec, null,
                        RealTimeColorIndex.AllocPlot, false, false, typeGroup, null,
                        "Allocations/{0}", "Instances/{0}",
                        "", NumericScaling.Normal, true, false, 0, 3, false, SeriesUpdate.Delta);
                case "AllocedBytes":
                    return new ManagedSeriesDescription(this, GetTypeSeriesKey(typeKey, "AllocedBytes"), CategoryKey,
                        "Alloced bytes", "Bytes", SeriesValueType.Rate, RealTimePlotType.BytesPerSec, null,
                         RealTimeColorIndex.BytesPerSec, false, true, typeGroup, null,
                        "Alloced bytes/{0}", "Bytes/{0}",
                        "N0", NumericScaling.Byte, true, false, 0, 3, false, SeriesUpdate.Delta);
                case "DisposedInstances":
                    return new ManagedSeriesDescription(this, GetTypeSeriesKey(typeKey, "DisposedInstances"), CategoryKey,
                        "Disposed instances", "Instances", SeriesValueType.Sum, RealTimePlotType.DisposedInstances, null,
                        RealTimeColorIndex.Disposing, true, false, typeGroup, null, null, null,
                        "N0", NumericScaling.Normal, true, false, 0, 3, false, SeriesUpdate.Delta);
                case "UndisposedInstances":
                    return new ManagedSeriesDescription(this, GetTypeSeriesKey(typeKey, "UndisposedInstances"), CategoryKey,
                        "Undisposed instances", "Instances", SeriesValueType.LastValue, RealTimePlotType.UndisposedInstances, null,
                        RealTimeColorIndex.UndisposedPlot, true, false, typeGroup, null, null, null,
                        "N0", NumericScaling.Normal, true, false, 0, 3, false, SeriesUpdate.Delta);
                case "FinalizedInstances":
                    return new ManagedSeriesDescription(this, GetTypeSeriesKey(typeKey, "FinalizedInstances"), CategoryKey,
                        "Finalized instances", "Instances", SeriesValueType.LastValue, RealTimePlotType.FinalizedInstances, null,
                        RealTimeColorIndex.FinalizedPlot, true, false, typeGroup, null, null, null,
                        "N0", NumericScaling.Normal, true, false, 0, 3, false, SeriesUpdate.Delta);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Completes synchronously; the description is computed before the task is returned.
        /// </summary>
        public override Task<RealTimeItemDescription> GetItemDescriptionAsync(RealTimeSource realTimeSource, string fullKey, NameProvider nameProvider)
        {
            return Task.FromResult(GetItemDescription(realTimeSource, fullKey, nameProvider));
        }

        /// <summary>
        /// The description is built from the key alone; realTimeSource isn't consulted about
        /// whether the type or series exists. For example "LiveBytes\System.String" yields a
        /// LiveBytes description whose group is the System.String group, while
        /// "(all)\System.String" yields that group itself.
        /// </summary>
        private RealTimeItemDescription GetItemDescription(RealTimeSource realTimeSource, string fullKey, NameProvider nameProvider)
        {
            if (SplitKey(fullKey, out string typeKey, out string seriesKey))
            {
                var groupDescr = GetGroupDescription(realTimeSource, typeKey, nameProvider);
                if (groupDescr != null)
                {
                    if (seriesKey == GroupKey)
                    {
                        return groupDescr;
                    }
                    else
                    {
                        return CreateTypeSeriesDescription(typeKey, seriesKey, groupDescr);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null instead of throwing when typeKey can't be parsed or formatted, because
        /// every exception in the block is caught and discarded.
        /// </summary>
        internal RealTimeGroupDescription GetGroupDescription(RealTimeSource realTimeSource, string typeKey, NameProvider nameProvider)
        {
            try
            {
                TypeName t = TypeName.FromReflectionTypeName(typeKey);

                string name = t.ToString(nameProvider.Language, TypeNameOptions.Culture | TypeNameOptions.Names);
                string longName = t.ToString(nameProvider.Language, TypeNameOptions.Culture |TypeNameOptions.Namespaces | TypeNameOptions.Names);

				// Builds the same key, names and palette key as the group descriptions listed by
				// GetAvailableItemsAsync.
				return new RealTimeGroupDescription(this, GetTypeSeriesKey(typeKey, GroupKey), CategoryKey, name, longName,
                    ClassPlotColorsKey, true);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// The series part comes first, e.g. ("System.String", "TotalBytes") gives
        /// "TotalBytes\System.String".
        /// </summary>
        private static string GetTypeSeriesKey(string typeKey, string seriesKey)
        {
            return seriesKey + KeySeparator + typeKey;
        }

        /// <summary>
        /// Splits at the first backslash, so the series part can't contain one while the type part
        /// keeps any later ones. Both parts must be non-empty: "abc" (pos -1), "\abc" (pos 0) and
        /// "abc\" (type length 0) all fail and set both outputs to null.
        /// </summary>
        private static bool SplitKey(string fullKey, out string typeName, out string seriesKey)
        {
            int pos = fullKey.IndexOf(KeySeparator);
            int typeNameLength = fullKey.Length - (pos + 1);

            if (pos < 1 || typeNameLength < 1)
            {
                typeName = null;
                seriesKey = null;
                return false;
            }

            seriesKey = fullKey.Substring(0, pos);
            typeName = fullKey.Substring(pos + 1);
            return true;
        }

        internal static readonly RealTimeSeriesFactoryId FactoryId;

        internal const string CategoryKey = "types";
        internal static readonly RealTimeSeriesCategory Category;

        /// <summary>
        /// Series part that marks a group key instead of a single series.
        /// </summary>
        private const string GroupKey = "(all)";
        private const char KeySeparator = '\\';

        private static readonly RealTimeColorPalette ClassPlotColors;

        public const string ClassPlotColorsKey = "ManagedTypeSeriesFactory_ClassPlotColors";
    }
}
