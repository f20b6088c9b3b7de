/*
 * Exposes performance counters as real-time series. It lists counter categories and counters from
 * a provider and turns counter metadata into item, group and series descriptions. It also builds
 * live series from counter data already collected for a source. Public members first check
 * AllowPerfCounters, except PrepareAddSeriesAsync, and then get a provider through
 * GetPerfCountersProvider, which picks a session provider or a local one. Bit fields of the
 * counter type decide value type, numeric scaling, unit and display format, while
 * ParsePerfCounterName finds a unit inside the counter name so ReplaceUnit can rewrite names for
 * per-time display. Named counters become groups, and GetAvailableGroupSeries expands their
 * instances on demand, adding a profiled-process entry when the counter has a process-id counter
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.PerfCounters;
using GaltaVan.Profiler.Providers;
using GaltaVan.Diagnostics;
using GaltaVan.Collections;
using GaltaVan.Threading;
using GaltaVan.Metadata;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Exported through MEF under the base type, so a composition container can discover it next to
    /// other real-time series factories.
    /// </summary>
    [Export(typeof(RealTimeSeriesFactory))]
    public class PerformanceCounterSeriesFactory : RealTimeSeriesFactory
    {
        /// <summary>
        /// In this file it is used only to log non-fatal failures while GetAvailableGroupSeries
        /// expands a group's instances.
        /// </summary>
        public static ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.Profiler.RealTime.Series.PerformanceCounterSeriesFactory");

        /// <summary>
        /// Passed to the base constructor and also stamped into every category and matching-series
        /// key this factory builds.
        /// </summary>
        public static readonly RealTimeSeriesFactoryId FactoryId = KnownRealTimeSeriesFactories.PerfCounters;

        /// <summary>
        /// Registered under PerfCounterColorsKey by the static constructor; descriptions refer to
        /// it only through that key, never through this instance.
        /// </summary>
        private static readonly RealTimeColorPalette PerfCounterColors = new FixedRealTimeColorPalette(
                System.Windows.Media.Color.FromRgb(0xBD, 0x00, 0x26),//Color.Red,
                System.Windows.Media.Color.FromRgb(0xF0, 0x3B, 0x20),//Color.DarkRed,
                System.Windows.Media.Color.FromRgb(0xFD, 0x8D, 0x3C),//Color.Yellowish,
                System.Windows.Media.Color.FromRgb(0xFE, 0xCC, 0x5C),//Color.Yellow,

                System.Windows.Media.Color.FromRgb(0x00, 0x6D, 0x2C),//Color.DarkGreen,
                System.Windows.Media.Color.FromRgb(0x2C, 0xA2, 0x5F),//Color.Green,

                System.Windows.Media.Color.FromRgb(0x7A, 0x01, 0x77),//Color.DarkPurple,
                System.Windows.Media.Color.FromRgb(0xC5, 0x1B, 0x8A),//Color.Purple,

                System.Windows.Media.Color.FromRgb(0x04, 0x5A, 0x8D),//Color.DarkBlue,
                System.Windows.Media.Color.FromRgb(0x2B, 0x8C, 0xBE),//Color.LightBlue,
                System.Windows.Media.Color.FromRgb(0x74, 0xA9, 0xCF),//Color.PaleBlue,

                System.Windows.Media.Color.FromRgb(0xA6, 0x36, 0x03),//Color.DarkYellowish,
                System.Windows.Media.Color.FromRgb(0xE6, 0x55, 0x0D),
                System.Windows.Media.Color.FromRgb(0xfD, 0x8D, 0x3C),
                System.Windows.Media.Color.FromRgb(0xFD, 0xBE, 0x85)
                );

        /// <summary>
        /// Row i lists the spellings that map to (KnownUnit)i, so row order must match the enum
        /// values. Row 0 stays empty because None has no spelling, and ParsePerfCounterName starts
        /// scanning at row 1.
        /// </summary>
        private static readonly string[][] KnownUnits =
        {
            new string[0],
            new string[] { "bytes" },
            new string[] { "bytes/second", "bytes/sec", "bytes/s" },
            new string[] { "/sec", "/s" },
        };

        /// <summary>
        /// Each value must equal its row index in KnownUnits, because ParsePerfCounterName casts
        /// the row index straight to this enum.
        /// </summary>
        internal enum KnownUnit
        {
            None = 0,
            Bytes = 1,
            BytesPerSec = 2,
            PerSec = 3,
        }

        /// <summary>
        /// Standalone series and group descriptions carry this key, while series that belong to a
        /// group have it cleared.
        /// </summary>
        public const string PerfCounterColorsKey = "PerformanceCounterSeriesFactory_PerfCounterColors";

        /// <summary>
        /// The type initializer runs before the type is first used, so the palette is registered
        /// before any description that names its key can be handed out.
        /// </summary>
        static PerformanceCounterSeriesFactory()
        {
            RealTimeColorPaletteProvider.Default.RegisterPalette(PerfCounterColorsKey, PerfCounterColors);
        }

        /// <summary>
        /// If a caller injects null here, GetPerfCountersProvider always returns null and every
        /// listing or lookup reports nothing.
        /// </summary>
        private IPerfCountersProviderFactory perfCountersProviderFactory;

        /// <summary>
        /// The parameterless constructor uses the standard provider factory; the other constructor
        /// lets a caller supply its own.
        /// </summary>
        public PerformanceCounterSeriesFactory() : base(FactoryId)
        {
            this.perfCountersProviderFactory = new StdPerfCountersProviderFactory();
        }

        public PerformanceCounterSeriesFactory(Profiler.Providers.IPerfCountersProviderFactory perfCountersProviderFactory) :
            base(FactoryId)
        {
            this.perfCountersProviderFactory = perfCountersProviderFactory;
        }

        /// <summary>
        /// Any edition other than Professional makes the listing, lookup and creation members
        /// return empty arrays, null or false.
        /// </summary>
        public bool AllowPerfCounters
        {
            get
            {
                return GaltaVan.Profiler.ProfilerSettings.Edition == ProfilerEdition.Professional;
            }
        }

        /// <summary>
        /// Reports true only when counters are allowed, a provider can be obtained synchronously
        /// for the source, and the key parses as a counter path. Whether that counter actually
        /// exists is not checked.
        /// </summary>
        public override bool IsItemAvailable(RealTimeSource realTimeSource, string itemKey)
        {
            if (AllowPerfCounters)
            {
                var session = realTimeSource?.Session;
                // A null source stands for the local machine; a real source must have a session
                // whose session file enables real-time collection.
                if (realTimeSource == null || session != null && session.SessionFile.CollectRealTime)
                {
                    // Passing false asks the provider factory for a provider without asynchronous
                    // setup, since this method is synchronous.
                    var provider = GetPerfCountersProvider(realTimeSource, false);

                    if (provider != null)
                    {
                        // A key that does not parse gives null here, and the item is then reported
                        // as unavailable.
                        var itemPath = PerfCounterPath.Parse(itemKey, false);
                        return itemPath != null;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Registers the counter with a live session before its series is added. Non-active
        /// sessions do nothing, and a null source throws. Unlike the other members, this one does
        /// not check AllowPerfCounters.
        /// </summary>
        public override async Task PrepareAddSeriesAsync(RealTimeSource realTimeSource, RealTimeSeriesDescription seriesDescription)
        {
            ArgumentChecker.NotNull(realTimeSource, nameof(realTimeSource));

            if (realTimeSource.Session is ActiveSession session)
            {
                await session.AddPerfCounterAsync(seriesDescription.ItemKey, OpInfoToken.Empty);
            }
        }

        /// <summary>
        /// Builds series only from counter data the source has already collected. A
        /// process-instance key yields one series per profiled process that has a buffer; any other
        /// key yields at most one series per matching collected counter. When nothing matches, the
        /// result is an empty array.
        /// </summary>
        public override RealTimeSeries[] CreateSeries(RealTimeSource realTimeSource, string seriesKey, bool isDiscrete)
        {
            List <RealTimeSeries> series = new List<RealTimeSeries>();

            if (AllowPerfCounters)
            {
                var perfCountersData = realTimeSource.PerfCounters;
                if (perfCountersData != null)
                {
                    // The read lock is held for the whole scan so the collected counters and their
                    // buffers cannot change underneath it; disposing the handle releases it.
                    using (perfCountersData.EnterRead())
                    {
                        var reportTimes = perfCountersData.ReportTimes;

                        var itemPath = PerfCounterPath.Parse(seriesKey, false);
                        if (itemPath != null)
                        {
                            foreach (var perfCounter in perfCountersData.CollectedCounters)
                            {
                                // Only the counter part of the key is compared, so every instance
                                // of a counter matches here, and the branches below pick the
                                // buffer.
                                if (perfCounter.Path == itemPath.CounterPath)
                                {
                                    // Processes with no buffer for this counter are skipped
                                    // silently rather than producing an empty series.
                                    if (itemPath.InstanceType == PerfCounterInstanceType.Process)
                                    {
                                        foreach (var process in realTimeSource.Session.GetProfiledProcesses())
                                        {
                                            if (perfCounter.GetProcessBuffer(process.Id) is { } counterBuffer)
                                            {
                                                series.Add(realTimeSource.PerfCounterSeriesProvider.CreateSeries(counterBuffer));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        IPerfCounterBuffer counterBuffer;
                                        // The collected counter's own instance type, not the
                                        // key's, decides whether the key's instance name is used
                                        // to find the buffer.
                                        if (perfCounter.CounterInfo.InstanceType == PerfCounterInstanceType.Named)
                                        {
                                            counterBuffer = perfCounter.GetInstanceBuffer(itemPath.Instance);
                                        }
                                        else
                                        {
                                            counterBuffer = perfCounter.SingleBuffer;
                                        }

                                        // A null buffer, such as an instance that was never
                                        // collected, adds no series.
                                        if (counterBuffer != null)
                                        {
                                            series.Add(realTimeSource.PerfCounterSeriesProvider.CreateSeries(counterBuffer));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return series.ToArray();
        }

        /// <summary>
        /// Lists a category's counters. Single counters become series descriptions, named counters
        /// become groups, and other instance types are dropped. Singles sorted by name come first,
        /// then groups sorted by name; for example, single "B", named "A" and single "C" give [B,
        /// C, A].
        /// </summary>
        public override async Task<RealTimeItemDescription[]> GetAvailableItemsAsync(RealTimeSource realTimeSource, string categoryKey, NameProvider? nameProvider, CancellationToken cancellationToken)
        {
            if (AllowPerfCounters)
            {
                // Passing true lets the provider factory return a provider that may finish its
                // setup asynchronously.
                var perfCountersProvider = GetPerfCountersProvider(realTimeSource, true);

                if (perfCountersProvider != null)
                {
                    List<RealTimeSeriesDescription> baseList = new List<RealTimeSeriesDescription>();
                    List<RealTimeGroupDescription> result = new List<RealTimeGroupDescription>();

                    var counterInfos = await perfCountersProvider.GetAvailableCountersAsync(categoryKey, cancellationToken)
                        .ConfigureAwait(false);
                    foreach (var pcCounter in counterInfos)
                    {
                        if (pcCounter.InstanceType == PerfCounterInstanceType.Named)
                        {
                            bool hasProcessCounter = !string.IsNullOrEmpty(pcCounter.ProcessIdCounterName);

                            var groupData = this.CreateGroupDescriptionData(categoryKey, pcCounter);
                            // A named counter whose type bits map to no value type is left out,
                            // because CreateGroupDescriptionData returns null for it.
                            if (groupData != null)
                            {
                                var group =
                                    new PerfGroupDescription(groupData, pcCounter);

                                result.Add(group);
                            }
                        }
                        else if (pcCounter.InstanceType == PerfCounterInstanceType.Single)
                        {
                            // Built straight from the counter info with a value type from
                            // GetPerfCounterValueType, so none of the name, scaling or unit
                            // rewriting in UpdatPerfCounterItemDescription applies to these
                            // entries.
                            RealTimeSeriesDescription seriesDescription = new RealTimeSeriesDescription(
                                this,
                                pcCounter.Path,
                                categoryKey,
                                pcCounter.Name,
                                GetPerfCounterValueType(pcCounter),
                                PerfCounterColorsKey,
                                null);
                            baseList.Add(seriesDescription);
                        }
                    }

                    // string.CompareTo compares using the current culture, so the order of names
                    // can change with the UI culture.
                    result.Sort((x, y) => x.Name.CompareTo(y.Name));
                    baseList.Sort((x, y) => x.Name.CompareTo(y.Name));

                    // Sized to hold both lists exactly; the index i fills the singles first and
                    // then the groups.
                    RealTimeItemDescription[] arrResult = new RealTimeItemDescription[result.Count + baseList.Count];
                    int i = 0;
                    foreach (var seriesDescription in baseList)
                    {
                        arrResult[i++] = seriesDescription;
                    }
                    foreach (var groupDescription in result)
                    {
                        arrResult[i++] = groupDescription;
                    }
                    return arrResult;
                }
            }

            return ArrayUtilities<RealTimeItemDescription>.Empty;
        }

        /// <summary>
        /// Returns null when UpdatPerfCounterItemDescription reports that the counter type maps to
        /// no value type, even though the data object has already been filled.
        /// </summary>
        private RealTimeGroupDescriptionData CreateGroupDescriptionData(string categoryKey, PerformanceCounterInfo pcCounter )
        {
            var groupData = new RealTimeGroupDescriptionData();
            if (this.UpdatPerfCounterItemDescription(pcCounter, categoryKey, pcCounter.Path, groupData))
            {
                return groupData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A source with a session gets that session's provider, and a null source gets the local
        /// machine provider. A source without a session, or a null provider factory, gives null.
        /// allowAsync is forwarded unchanged.
        /// </summary>
        private IPerfCountersProvider GetPerfCountersProvider(RealTimeSource realTimeSource, bool allowAsync)
        {
            IPerfCountersProvider provider = null;

            var session = realTimeSource?.Session;


            if (this.perfCountersProviderFactory != null)
            {
                if (realTimeSource == null || session != null)
                {
                    if (session != null)
                    {
                        provider = perfCountersProviderFactory.GetSessionPerfCountersProvider(session, allowAsync);
                    }
                    else
                    {
                        provider = perfCountersProviderFactory.GetLocalPerfCountersProvider(allowAsync);
                    }
                }
            }

            return provider;
        }

        /// <summary>
        /// Turns each provider category into a performance-counter category of this factory,
        /// keeping the provider's name and key, and returns them sorted by name. It returns an
        /// empty array when counters are not allowed or no provider is found.
        /// </summary>
        public override async Task<RealTimeSeriesCategory[]> GetAvailableCategoriesAsync(RealTimeSource realTimeSource, CancellationToken cancellationToken)
        {
            if (this.AllowPerfCounters)
            {
                var perfCountersProvider = this.GetPerfCountersProvider(realTimeSource, true);

                if (perfCountersProvider != null)
                {

                    var categoryInfos = await perfCountersProvider.GetAvailableCategoriesAsync(cancellationToken).ConfigureAwait(false);
                    List<RealTimeSeriesCategory> result = new List<RealTimeSeriesCategory>();
                    foreach (var cat in categoryInfos)
                    {
                        result.Add(new RealTimeSeriesCategory(FactoryId, RealTimeSeriesCategoryType.PerformanceCounters,
                            cat.Name, cat.Key));
                    }
                    result.Sort((x, y) => x.Name.CompareTo(y.Name));

                    return result.ToArray();
                }
            }

            return ArrayUtilities<RealTimeSeriesCategory>.Empty;
        }

        /// <summary>
        /// Expands a counter group into one series per instance. Groups of another type, or
        /// counters without instance names, give an empty array. A non-fatal exception is logged,
        /// and the series built before it are still returned.
        /// </summary>
        public override RealTimeSeriesDescription[] GetAvailableGroupSeries(RealTimeSource realTimeSource, RealTimeGroupDescription group, NameProvider? nameProvider)
        {
            var result = new List<RealTimeSeriesDescription>();

            if (this.AllowPerfCounters)
            {
                var countersProvider = this.GetPerfCountersProvider(realTimeSource, true);
                if (countersProvider != null)
                {
                    PerfGroupDescription pcGroup = group as PerfGroupDescription;
                    if (pcGroup != null)
                    {
                        var info = pcGroup.CounterInfo;
                        if (info.InstanceNames != null && info.InstanceNames.Length > 0)
                        {
                            try
                            {
                                // Exceptions from parsing the group key or building instance paths
                                // are caught below, so a bad key yields an empty or partial list
                                // rather than an error.
                                var countersPath = GaltaVan.Profiler.RealTime.PerfCounters.PerfCounterPath.Parse(group.ItemKey, true);

                                // When the counter has a process-id counter name, a special
                                // "__process__" instance is placed first, labelled "[Profiled
                                // process]" and marked as the default series.
                                if (!string.IsNullOrEmpty(info.ProcessIdCounterName))
                                {
                                    var processSeriesData = new RealTimeSeriesDescriptionData();
                                    var processItemPath = countersPath.CreateInstancePath("__process__").InstancePath;

                                    if (this.UpdatPerfCounterSeriesDescription(info, "[Profiled process]", group.CategoryKey, processItemPath, processSeriesData))
                                    {
                                        processSeriesData.IsDefault = true;
                                        // Series inside a group drop the palette key that
                                        // UpdatPerfCounterItemDescription set and point back to
                                        // their group.
                                        processSeriesData.ColorPaletteKey = null;
                                        processSeriesData.Group = group;

                                        RealTimeSeriesDescription processSeriesDescription = new RealTimeSeriesDescription(processSeriesData);

                                        result.Add(processSeriesDescription);
                                    }
                                }

                                foreach (var instanceName in info.InstanceNames)
                                {
                                    var seriesData = new RealTimeSeriesDescriptionData();
                                    var itemPath = countersPath.CreateInstancePath(instanceName).InstancePath;

                                    // hasValue depends only on the counter info, so this check
                                    // keeps or drops every instance of the group together.
                                    if (this.UpdatPerfCounterSeriesDescription(info, instanceName, group.CategoryKey, itemPath, seriesData))
                                    {
                                        seriesData.IsDefault = false;
                                        seriesData.ColorPaletteKey = null;
                                        seriesData.Group = group;

                                        RealTimeSeriesDescription seriesDescription = new RealTimeSeriesDescription(seriesData);

                                        result.Add(seriesDescription);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Fatal exceptions are rethrown; any other failure is logged with
                                // the group key, and the partial result is returned.
                                if (ExceptionManager.IsFatalException(ex))
                                    throw;

                                DbgLogger.Error("Failed to retrieve performance counter: " + group.ItemKey, ex);
                            }
                        }
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Rebuilds a description from a key alone. A key for a named counter without an instance
        /// gives a group description; any other key gives a series description, with a parent group
        /// when the counter is named. The result is null when counters are not allowed, no provider
        /// exists, the counter info is not found, or an instance-less key turns out not to be a
        /// named counter.
        /// </summary>
        public override async Task<RealTimeItemDescription> GetItemDescriptionAsync(RealTimeSource realTimeSource, string itemKey, NameProvider? nameProvider)
        {
            if (AllowPerfCounters)
            {
                var provider = GetPerfCountersProvider(realTimeSource, false);
                if (provider != null)
                {
                    var itemPath = PerfCounterPath.Parse(itemKey, true);
                    if (itemPath.InstanceType == PerfCounterInstanceType.Named
                        && string.IsNullOrEmpty(itemPath.Instance))
                    {
                        // CancellationToken.None means this lookup cannot be cancelled by the
                        // caller.
                        var info =
                            await provider.GetPerfCounterInfoAsync(itemKey, false, CancellationToken.None).ContextFree();
                        if (info != null)
                        {
                            // The counter's category string serves as both the category's name and
                            // its key.
                            RealTimeSeriesCategory category = new RealTimeSeriesCategory(FactoryId, RealTimeSeriesCategoryType.PerformanceCounters,
                                info.Category, info.Category);

                            if (info.InstanceType == PerfCounterInstanceType.Named)
                            {
                                var groupData = this.CreateGroupDescriptionData(category.Key, info);
                                var group = new PerfGroupDescription(groupData, info);
                                return group;
                            }
                        }
                    }
                    else
                    {
                        var info =
                            await provider.GetPerfCounterInfoAsync(itemKey, false, CancellationToken.None).ContextFree();
                        
                        if (info != null)
                        {
                            RealTimeSeriesCategory category = new RealTimeSeriesCategory(FactoryId, RealTimeSeriesCategoryType.PerformanceCounters,
                                info.Category, info.Category);

                            RealTimeGroupDescription? parentGroup = null;
                            string itemName = info.Name;
                            if (info.InstanceType == PerfCounterInstanceType.Named)
                            {
                                var groupData = this.CreateGroupDescriptionData(category.Key, info);
                                parentGroup = new PerfGroupDescription(groupData, info);

                                // Uses the same "[Profiled process]" label as
                                // GetAvailableGroupSeries, so a description rebuilt from a key
                                // matches the listed one.
                                if (itemPath.InstanceType == PerfCounterInstanceType.Process)
                                {
                                    itemName = "[Profiled process]";
                                }
                                else
                                {
                                    itemName = itemPath.Instance;
                                }
                            }

                            RealTimeSeriesDescriptionData seriesData = new RealTimeSeriesDescriptionData();
                            // Unlike the listing paths, the result of this call is not checked, so
                            // a description is returned even when the counter type maps to no
                            // value type.
                            UpdatPerfCounterSeriesDescription(info, itemName, category.Key, itemKey,
                                seriesData );
                            // Only a standalone series keeps the palette key; a series that has a
                            // parent group gets none, as in GetAvailableGroupSeries.
                            seriesData.ColorPaletteKey = parentGroup == null ? PerfCounterColorsKey : null;
                            seriesData.Group = parentGroup;
                            return new RealTimeSeriesDescription(seriesData);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Scans the name for every spelling in rows 1 onward, matching case-insensitively in the
        /// current culture. It looks only at the first occurrence of each spelling and keeps the
        /// longest one that has no letter directly before or after it. For example, "Disk
        /// Bytes/sec" first matches "bytes" at 5..10 and then the longer "bytes/sec" at 5..14,
        /// giving BytesPerSec with span 5..14. With no match, both indices end up -1.
        /// </summary>
        private static ParsedName ParsePerfCounterName(string name)
        {
            KnownUnit knownUnit = KnownUnit.None;

            int matchIndex = -1;
            int matchLength = 0;
            for (int ofs = 1; ofs < KnownUnits.Length; ofs++)
            {
                foreach (string unit in KnownUnits[ofs])
                {
                    int matchStart = name.IndexOf(unit, StringComparison.CurrentCultureIgnoreCase);
                    // Because the length must be strictly greater, the first spelling found at a
                    // given length wins over later ones of equal length.
                    if (matchStart >= 0 && unit.Length > matchLength)
                    {
                        var matchEnd = matchStart + unit.Length;
                        if (matchStart == 0 || !char.IsLetter(name[matchStart - 1]))
                        {
                            if (matchEnd == name.Length || !char.IsLetter(name[matchEnd]))
                            {
                                matchIndex = matchStart;
                                matchLength = unit.Length;
                                knownUnit = (KnownUnit)ofs;
                            }
                        }
                    }
                }
            }
            return new ParsedName(name, knownUnit, matchIndex, matchIndex + matchLength);
        }

        /// <summary>
        /// Fills the shared fields and then sets scaling, name rewrites and value type from the
        /// counter-type bit fields. It returns false when the display kind or the counter type
        /// falls outside the handled cases, but all fields written before that point stay set.
        /// </summary>
        private bool UpdatPerfCounterItemDescription(PerformanceCounterInfo counterInfo, string categoryKey, string itemKey, RealTimeItemDescriptionData itemDescription)
        {
            bool hasValue = true;

            var data = itemDescription;
            itemDescription.Factory = this;
            itemDescription.ItemKey = itemKey;
            itemDescription.CategoryKey = categoryKey;
            itemDescription.Name = counterInfo.Name;
            itemDescription.ColorPaletteKey = PerfCounterColorsKey;
            // The lookup key joins this factory's id with the item key, so the same counter path
            // under another factory would not match.
            itemDescription.MatchingProfilerSeries = MatchingProfilerSeries.GetMatchingProfilerSeries(new FullRealTimeItemKey(FactoryId, itemKey));


            bool isCumulative = false;

            var parsedName = ParsePerfCounterName(counterInfo.Name);

            // Name and NamePerTimeUnit both start as the raw counter name; the display switch
            // below may rewrite one or both.
            data.Name = data.NamePerTimeUnit = counterInfo.Name;
            // A percent display only marks the counter as cumulative, which affects only rate
            // counters in the type switch below.
            switch ((int)counterInfo.CounterType & PerfCounterFlags.PERF_DISPLAY_MASK)
            {
                case PerfCounterFlags.PERF_DISPLAY_PERCENT:
                    isCumulative = true;
                    break;
                case PerfCounterFlags.PERF_DISPLAY_SECONDS:
                    data.NumericScaling = NumericScaling.Time;
                    break;
                case PerfCounterFlags.PERF_DISPLAY_PER_SEC:
                    // Only a bytes-per-second unit gets byte scaling here. For example, "Disk
                    // Bytes/sec" becomes "Disk Bytes" and "Disk Bytes/{0}", with the capital B
                    // kept by ReplaceUnit.
                    if (parsedName.KnownUnit == KnownUnit.BytesPerSec)
                    {
                        data.NumericScaling = NumericScaling.Byte;
                        data.Name = parsedName.ReplaceUnit("bytes");
                        data.NamePerTimeUnit = parsedName.ReplaceUnit("bytes/{0}");
                    }
                    else if (parsedName.KnownUnit == KnownUnit.PerSec)
                    {
                        // A bare "/sec" is dropped from Name and becomes "/{0}" in NamePerTimeUnit.
                        // For example, "Pages/sec" gives "Pages" and "Pages/{0}".
                        data.Name = parsedName.ReplaceUnit("");
                        data.NamePerTimeUnit = parsedName.ReplaceUnit("/{0}");
                    }
                    break;
                case PerfCounterFlags.PERF_DISPLAY_NO_SUFFIX:
                // Hidden counters are treated the same as counters without a suffix for naming and
                // scaling.
                case PerfCounterFlags.PERF_DISPLAY_NOSHOW:
                    // Here a plain "bytes" unit is required, so a bytes-per-second name with this
                    // display kind keeps its original text and gets no byte scaling.
                    if (parsedName.KnownUnit == KnownUnit.Bytes)
                    {
                        data.NumericScaling = NumericScaling.Byte;
                        data.Name = parsedName.ReplaceUnit("bytes");
                        data.NamePerTimeUnit = parsedName.ReplaceUnit("bytes/{0}");
                    }
                    else if (parsedName.KnownUnit == KnownUnit.PerSec)
                    {
                        data.Name = parsedName.ReplaceUnit("");
                        data.NamePerTimeUnit = parsedName.ReplaceUnit("/{0}");
                    }
                    break;
                // Other display kinds still get byte scaling for a plain "bytes" unit, but the
                // counter is reported as having no usable value.
                default:
                    if (parsedName.KnownUnit == KnownUnit.Bytes)
                    {
                        data.NumericScaling = NumericScaling.Byte;
                    }
                    hasValue = false;
                    break;
            }

            // Type: Count/ Value
            switch ((int)counterInfo.CounterType & PerfCounterFlags.PERF_TYPE_MASK)
            {
                // Rate counters become Long, or CumulativeLong when displayed as a percent.
                // Fractions become Percentage only with a percent display and HexInteger
                // otherwise. Plain values and elapsed counters become Integer.
                case PerfCounterFlags.PERF_TYPE_COUNTER:
                    switch ((int)counterInfo.CounterType & PerfCounterFlags.PERF_COUNTER_MASK)
                    {
                        case PerfCounterFlags.PERF_COUNTER_RATE:
                            data.ValueType = isCumulative ? SeriesValueType.CumulativeLong : SeriesValueType.Long;
                            break;
                        case PerfCounterFlags.PERF_COUNTER_FRACTION:
                            if (((int)counterInfo.CounterType & PerfCounterFlags.PERF_DISPLAY_MASK) == PerfCounterFlags.PERF_DISPLAY_PERCENT)
                            {
                                data.ValueType = SeriesValueType.Percentage;
                            }
                            else
                            {
                                data.ValueType = SeriesValueType.HexInteger;
                            }
                            break;
                        case PerfCounterFlags.PERF_COUNTER_VALUE:
                        case PerfCounterFlags.PERF_COUNTER_ELAPSED:
                            data.ValueType = SeriesValueType.Integer;
                            break;
                        default:
                            hasValue = false;
                            break;
                    }
                    break;
                // Number-type counters are shown as Percentage whatever their display kind.
                case PerfCounterFlags.PERF_TYPE_NUMBER:
                    data.ValueType = SeriesValueType.Percentage;
                    break;
                default:
                    hasValue = false;
                    break;
            }

            return hasValue;
        }

        /// <summary>
        /// Applies the item rules and then replaces both names with the given label when it is
        /// non-empty, which discards any unit rewriting done above. It then sets Unit,
        /// UnitPerTimeUnit and DisplayFormat from the display bits. Hidden and unhandled display
        /// kinds leave those unit fields untouched.
        /// </summary>
        private bool UpdatPerfCounterSeriesDescription(PerformanceCounterInfo counterInfo, string name, string categoryKey, string itemKey, RealTimeSeriesDescriptionData seriesDescription )
        {
            var hasValue = this.UpdatPerfCounterItemDescription(counterInfo, categoryKey, itemKey, seriesDescription);

            if (!string.IsNullOrEmpty(name))
            {
                seriesDescription.Name = seriesDescription.NamePerTimeUnit = name;
            }


            var data = seriesDescription;
            // The unit is detected from the counter's own name, not from the label, so an instance
            // name such as "_Total" does not affect it.
            var parsedName = ParsePerfCounterName(counterInfo.Name);
            switch ((int)counterInfo.CounterType & PerfCounterFlags.PERF_DISPLAY_MASK)
            {
                case PerfCounterFlags.PERF_DISPLAY_PERCENT:
                    // For example, a percent counter shows "%" for both units, formatted with one
                    // decimal place.
                    data.Unit = data.UnitPerTimeUnit = "%";
                    data.DisplayFormat = "N1";
                    break;
                case PerfCounterFlags.PERF_DISPLAY_PER_SEC:
                    if (parsedName.KnownUnit == KnownUnit.BytesPerSec)
                    {
                        data.Unit = "Bytes";
                        // This branch uses a fixed "/sec" suffix, while the count branch below
                        // leaves a {0} placeholder in its per-time unit.
                        data.UnitPerTimeUnit = "Bytes/sec";
                    }
                    else
                    {
                        data.Unit = "Count";
                        data.UnitPerTimeUnit = "Count/{0}";
                    }
                    data.DisplayFormat = "";
                    break;
                case PerfCounterFlags.PERF_DISPLAY_SECONDS:
                    data.Unit = data.UnitPerTimeUnit = "{0}";
                    data.DisplayFormat = "";
                    break;
                // Only Unit is set here; UnitPerTimeUnit keeps whatever value the data object
                // already had.
                case PerfCounterFlags.PERF_DISPLAY_NO_SUFFIX:
                    if (parsedName.KnownUnit == KnownUnit.Bytes)
                    {
                        data.Unit = "Bytes";
                    }
                    else
                    {
                        data.Unit = "Count";
                    }
                    data.DisplayFormat = "N0";
                    break;
            }

            return hasValue;
        }

        /// <summary>
        /// Used only for single counters in GetAvailableItemsAsync. It is a simpler mapping than
        /// the one in UpdatPerfCounterItemDescription: rates give CumulativeLong and fractions give
        /// HexInteger whatever the display kind, and every other type, including value and elapsed
        /// counters, gives Percentage.
        /// </summary>
        private static SeriesValueType GetPerfCounterValueType(PerformanceCounterInfo counterInfo)
        {
            // Type: Count/ Value
            switch ((int)counterInfo.CounterType & PerfCounterFlags.PERF_TYPE_MASK)
            {
                case PerfCounterFlags.PERF_TYPE_COUNTER:
                    switch ((int)counterInfo.CounterType & PerfCounterFlags.PERF_COUNTER_MASK)
                    {
                        case PerfCounterFlags.PERF_COUNTER_RATE:
                            return SeriesValueType.CumulativeLong;
                        case PerfCounterFlags.PERF_COUNTER_FRACTION:
                            return SeriesValueType.HexInteger;
                    }
                    // Any other counter subtype breaks out and falls through to the Percentage
                    // default below.
                    break;
            }

            return SeriesValueType.Percentage;
        }

        /// <summary>
        /// Holds a counter name and the span of the unit found in it; both indices are -1 when no
        /// unit was found.
        /// </summary>
        internal class ParsedName
        {
            internal readonly string Name;
            internal readonly KnownUnit KnownUnit;
            internal readonly int UnitMatchStartIndex;
            internal readonly int UnitMatchEndIndex;

            internal ParsedName(string name, KnownUnit knownUnit, int unitMatchStartIndex, int unitMatchEndIndex)
            {
                Name = name;
                KnownUnit = knownUnit;
                UnitMatchStartIndex = unitMatchStartIndex;
                UnitMatchEndIndex = unitMatchEndIndex;
            }

            /// <summary>
            /// Puts newUnit in place of the matched span and keeps the text before and after it.
            /// The first letter of newUnit is capitalized when the matched text began with an
            /// upper-case letter. Without a match, the name is returned unchanged.
            /// </summary>
            internal string ReplaceUnit(string newUnit)
            {
                if (UnitMatchStartIndex >= 0)
                {
                    // The empty replacement is used only for PerSec matches, whose spellings begin
                    // with '/', which is not upper case, so newUnit[0] is never read for an empty
                    // string from this file.
                    if (char.IsUpper(Name[UnitMatchStartIndex]))
                    {
                        newUnit = char.ToUpper(newUnit[0], CultureInfo.CurrentCulture) + newUnit.Substring(1);
                    }

                    string newName = Name.Substring(0, UnitMatchStartIndex) + newUnit;
                    // This appends whatever follows the unit; for example, "Bytes Sent" matched on
                    // "Bytes" keeps " Sent" after the replacement.
                    if (UnitMatchEndIndex < Name.Length)
                    {
                        newName += Name.Substring(UnitMatchEndIndex);
                    }
                    return newName;
                }
                else
                {
                    return Name;
                }
            }
        }
    }
}
