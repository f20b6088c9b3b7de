/*
 * Measures how much managed heap data ASP.NET in-process session state and ASP.NET cache entries
 * hold in a profiler snapshot, and reports it as analysis issues. Initialize matches the
 * System.Web types and fields involved and registers the instance types to collect. Analyse first
 * walks from each session state object through its item collection to the stored keys and values,
 * then walks from each cache entry's key and value. SessionObjectFinder callbacks decide which
 * reached instances to accept and pass them to the counting methods, which tag each instance, add
 * to count and size totals (all and new-only) and tally instances per type. Two shared instance
 * sets hold everything reachable from sessions and from cache entries; they exist only during
 * Analyse, so the callbacks only work inside it. After both walks, summary issues with per-type
 * links sorted by tally are added when there is something to report.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata.Managed;

#endregion
    
namespace GaltaVan.Profiler.Memory.Analysis
{
    using GaltaVan.Presenters;
    using System.Globalization;

	/// <summary>
	/// Analyser that tags ASP.NET session and cache keys and values. The static constructor
	/// registers the issue kinds it reports. The per-type tallies and the statistics structs are
	/// fields that the counting methods add to during a run.
	/// </summary>
	class EMS: IssueAnalyser
	{
        #region Nested classes

        /// <summary>
        /// Counts carried by session state issues. The summary prints all six fields. The
        /// per-session instance issue sets SessionCount to 1 and SessionNewCount to 1 or 0, and
        /// prints only the first four.
        /// </summary>
        private class SessionStateData
        {
            internal int TotalCount;
            internal int NewCount;

            internal long TotalSize;
            internal long NewSize;

            internal int SessionCount;
            internal int SessionNewCount;

            internal SessionStateData(int totalCount, int newCount, long totalSize, long newSize,
                int sessionCount, int sessionNewCount)
            {
                TotalCount = totalCount;
                NewCount = newCount;
                TotalSize = totalSize;
                NewSize = newSize;

                SessionCount = sessionCount;
                SessionNewCount = sessionNewCount;
            }
        }

        /// <summary>
        /// Summary-level issue for all session-held data. It produces text only at the Summary
        /// level, and its filter spans every instance tagged as a session key or session value.
        /// </summary>
        private class SessionStateSummaryIssue : AnalysisIssue
        {
            internal SessionStateSummaryIssue()
                : base(
                    SummaryIssueIds.SessionState,
                    AnalysisInfoLevel.Information,
                    100,
                    "ASP.NET session state summary",
                    null, null, null, true)
            {
            }

            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                FormattedText format;
                IssueDetailsLevel curLevel = foundIssue.DetailsLevel;

                switch( curLevel )
                {
                    case IssueDetailsLevel.Summary:
                        // Data is the SessionStateData built in Analyse; the cast throws
                        // InvalidCastException if anything else was stored.
                        SessionStateData tds = (SessionStateData)foundIssue.Data;
                        // Worked example under an en-US culture: 1234 instances of 56000 bytes, 10
                        // of them new with 800 bytes, in 3 sessions with 1 new, prints "1,234 (10
                        // new) instances using 56,000 (800 new) bytes are held by 3 (1 new)
                        // ASP.NET session states."
                        format = FormattedText.FromPlain(
                            String.Format(formatProvider,
                            "{0:N0} ({1:N0} new) instances using {2:N0} ({3:N0} new) bytes are held by {4:N0} ({5:N0} new) ASP.NET session states.\r\n" +
                            "Investigate the types below for more information.",
                            tds.TotalCount, tds.NewCount,
                            tds.TotalSize, tds.NewSize,
                            tds.SessionCount, tds.SessionNewCount));
                        break;
                    // IncludeLevel excludes every level except Summary, so other levels only get
                    // empty text.
                    default:
                        format = FormattedText.FromPlain("");
                        break;
                }

                return format;
            }

            public override bool IncludeLevel(IssueDetailsLevel level)
            {
                return level == IssueDetailsLevel.Summary;
            }

            public override bool CanCreateFilter
            {
                get
                {
                    return true;
                }
            }
            public override TypeInstancesFilterDefinition CreateFilter(PersistableType type)
            {
                // A summary filter is not bound to one type, so a non-null type is rejected. The
                // filter built below matches instances carrying either the session key or the
                // session value issue id.
                if (type != null)
                    throw new ArgumentException("AspSummaryFilterDefinition cannot filter on type", "type");

                return new AspSummaryFilterDefinition(
                    "ASP.NET session state instances",
                    InstanceIssueIds.SessionKey, InstanceIssueIds.SessionValue, type);
            }
        }

        /// <summary>
        /// Per-session issue that checkSessionObject adds for each session state instance whose
        /// item data can be read. It is also shown at type and filter level, where only the found
        /// count is used, not the data.
        /// </summary>
        private class SessionStateInstanceIssue : AnalysisIssue
        {
            internal SessionStateInstanceIssue()
                : base(
                    InstanceIssueIds.SessionState,
                    AnalysisInfoLevel.Information,
                    95,
                    "ASP.NET session state instance",
                    null, null, null, true)
            {
            }

            /// <summary>
            /// Instance level shows the singular title passed to the base constructor; grouped
            /// levels use the plural.
            /// </summary>
            public override string GetTitle(IssueDetailsLevel detailsLevel)
            {
                switch (detailsLevel)
                {
                    case IssueDetailsLevel.Instance:
                        return this.Title;
                    default:
                        return "ASP.NET session state instances";
                }
            }

            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                FormattedText format;

                IssueDetailsLevel curLevel = foundIssue.DetailsLevel;

                switch( curLevel )
                {
                    case IssueDetailsLevel.Type:
                    case IssueDetailsLevel.Filter:
                        // Type and filter views share one text and differ only in the noun, which
                        // is chosen from the current level.
                        format = FormattedText.FromPlain(
                            String.Format( formatProvider,
                            "This {0} has {1:N0} ASP.NET session state instances.\r\n" +
                            "Investigate the instances below for more information.",
                            curLevel == IssueDetailsLevel.Type ? "type" : "filter",
                            foundIssue.Count));
                        break;
                    case IssueDetailsLevel.Instance:
                        // At Instance level, Data holds one session's totals as collected by its
                        // SessionObjectFinder.
                        SessionStateData tds = (SessionStateData)foundIssue.Data;
                        format = FormattedText.FromPlain(
                            String.Format( formatProvider,
                            "This is an ASP.NET session state instance, which holds {0:N0} ({1:N0} new) session instances using {2:N0} ({3:N0} new) bytes.",
                            tds.TotalCount, tds.NewCount,
                            tds.TotalSize, tds.NewSize));
                        break;
                    default:
                        format = FormattedText.FromPlain("");
                        break;
                }

                return format;
            }

            public override bool IncludeLevel(IssueDetailsLevel level)
            {
                switch (level)
                {
                    case IssueDetailsLevel.Instance:
                    case IssueDetailsLevel.Type:
                    case IssueDetailsLevel.Filter:
                        return true;
                    default:
                        return false;
                }
            }

            public override bool CanCreateFilter
            {
                get
                {
                    return true;
                }
            }
            public override TypeInstancesFilterDefinition CreateFilter(PersistableType type)
            {
                // Unlike the summary issue, this filter accepts a type. Its title comes from
                // AnalysisInstancesFilterDefinition.GetTitle for this issue and that type.
                return new AspSummaryFilterDefinition(
                    AnalysisInstancesFilterDefinition.GetTitle(this, type),
                    InstanceIssueIds.SessionKey, InstanceIssueIds.SessionValue, type);
            }
        }

        /// <summary>
        /// Count and size totals for the cache summary. Unlike session data, there is no container
        /// count.
        /// </summary>
        private class CacheSummaryData
        {
            internal int TotalCount;
            internal int NewCount;

            internal long TotalSize;
            internal long NewSize;

            internal CacheSummaryData(int totalCount, int newCount, long totalSize, long newSize)
            {
                TotalCount = totalCount;
                NewCount = newCount;
                TotalSize = totalSize;
                NewSize = newSize;
            }
        }

        /// <summary>
        /// Summary-level issue for all cache-held data, built like the session summary but from
        /// CacheSummaryData.
        /// </summary>
        private class CacheSummaryIssue : AnalysisIssue
        {
            internal CacheSummaryIssue()
                : base(
                    SummaryIssueIds.CacheSummary,
                    AnalysisInfoLevel.Information,
                    90,
                    "ASP.NET cache summary",
                    null, null, null, true)
            {
            }

            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                FormattedText format;
                IssueDetailsLevel curLevel = foundIssue.DetailsLevel;

                switch( curLevel )
                {
                    case IssueDetailsLevel.Summary:
                        CacheSummaryData sms = (CacheSummaryData)foundIssue.Data;
                        format = FormattedText.FromPlain(
                            String.Format( formatProvider,
                            "{0:N0} ({1:N0} new) instances using {2:N0} ({3:N0} new) bytes are held by the ASP.NET cache.\r\n" +
                            "Investigate the types below for more information.",
                            sms.TotalCount, sms.NewCount,
                            sms.TotalSize, sms.NewSize ));
                        break;
                    default:
                        format = FormattedText.FromPlain("");
                        break;
                }

                return format;
            }

            public override bool IncludeLevel(IssueDetailsLevel level)
            {
                return level == IssueDetailsLevel.Summary;
            }

            public override bool CanCreateFilter
            {
                get
                {
                    return true;
                }
            }
            public override TypeInstancesFilterDefinition CreateFilter(PersistableType type)
            {
                // As with the session summary, the filter spans all cache key and value instances,
                // so a specific type is rejected.
                if (type != null)
                    throw new ArgumentException("AspSummaryFilterDefinition cannot filter on type", "type");

                return new AspSummaryFilterDefinition(
                    "ASP.NET cache instances",
                    InstanceIssueIds.CacheKey, InstanceIssueIds.CacheValue, type);
            }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Objects compared only by identity. Initialize registers instance types under them and
        /// GetInstances reads them back. SessionKey is paired with the cache entry type and
        /// SessionValue with the session state type.
        /// </summary>
        private static readonly object SessionKey = new object();
        private static readonly object SessionValue = new object();
        /// <summary>
        /// Number of tagged session keys and values seen per managed type. addType fills it, and
        /// Analyse uses it both for the summary links and for their order.
        /// </summary>
        private Dictionary<ManagedType, int> sessionTypes = new Dictionary<ManagedType, int>();
        /// <summary>
        /// Same tally for cache keys and values, filled by addCacheType.
        /// </summary>
        private Dictionary<ManagedType, int> cacheTypes = new Dictionary<ManagedType, int>();

        /// <summary>
        /// Matched System.Web types are null when the snapshot lacks them. Each instance set holds
        /// everything reachable from one kind of root and exists only while Analyse runs.
        /// </summary>
        private MatchedType inProcSessionStateType;
        private InstanceSet inProcSessionStateInstances;
        private MatchedType cacheEntryType;
        private InstanceSet cacheEntryTypeInstances;

        /// <summary>
        /// Session totals: the first struct counts every tagged instance, the second only new ones.
        /// Because these are struct fields, the ++ and += in the counting methods update them in
        /// place. Read through a property, they would be copies that C# refuses to modify.
        /// </summary>
        private InstanceStatistics sessionCount;
        private InstanceStatistics sessionNewCount;

        private InstanceStatistics cacheCount;
        private InstanceStatistics cacheNewCount;

        /// <summary>
        /// Chain of fields from a session state instance to the backing array of its item list;
        /// GetInProcSession walks it.
        /// </summary>
        private MatchedField sessionSessionStateField;
        private MatchedField sessionStateItemKeyField;
        private MatchedField sessionStateItemIdField;

        /// <summary>
        /// Fields named _key and _value on the cache entry type, found by name.
        /// </summary>
        private MatchedField cacheEntryCacheKeyField;
        private MatchedField cacheEntrySessionField;

        private IssueSource issueSource;

        /// <summary>
        /// One walker serves every traversal, so walks run one after another. walkReachable reads
        /// its visited set right after BeginVisit.
        /// </summary>
        private ReferenceWalker refWalker;

        #endregion

        #region Constructors
        public EMS() :base(
				"ASP.NET cache and session instances"
				)
		{
        }

        /// <summary>
        /// Registers the issue kinds once per type, before any instance exists, so results that use
        /// these ids can be rendered. Key and value kinds reuse the generic
        /// TypeInstancesAnalysisIssue with singular and plural texts. Summary and per-session kinds
        /// use the nested classes.
        /// </summary>
        static EMS()
        {
            AnalysisIssueManager.RegisterIssue(new TypeInstancesAnalysisIssue(
                InstanceIssueIds.SessionKey,
                AnalysisInfoLevel.Information,
                99,
                "ASP.NET session key",
                "ASP.NET session keys",
                new AnalysisIssueDescription(
                        "This {0} has one instance that is part of a key in an ASP.NET session.",
                        "This {0} has {1} instances that are part of a key in an ASP.NET session.",
                        false),
                new AnalysisIssueDescription("This instance is used as part of a key in an ASP.NET session.", true)));
            AnalysisIssueManager.RegisterIssue(new TypeInstancesAnalysisIssue(
                InstanceIssueIds.SessionValue,
                AnalysisInfoLevel.Information,
                98,
                "ASP.NET session value",
                "ASP.NET session values",
                new AnalysisIssueDescription(
                        "This {0} has one instance that is stored in an ASP.NET session.",
                        "This {0} has {1} instances that are stored in an ASP.NET session.",
                        false),
                new AnalysisIssueDescription("This instance is stored in an ASP.NET session.", true)));

            AnalysisIssueManager.RegisterIssue(new SessionStateSummaryIssue());
            AnalysisIssueManager.RegisterIssue(new SessionStateInstanceIssue());

            AnalysisIssueManager.RegisterIssue( new TypeInstancesAnalysisIssue(
                InstanceIssueIds.CacheKey,
                AnalysisInfoLevel.Information,
                89,
                "ASP.NET cache key",
                "ASP.NET cache keys",
                new AnalysisIssueDescription(
                        "This {0} has one instance that is part of a key in the ASP.NET cache.",
                        "This {0} has {1:N0} instances that are part of a key in the ASP.NET cache.",
                        false),
                new AnalysisIssueDescription("This instance is used as part of a key in the ASP.NET cache.", true)));
            AnalysisIssueManager.RegisterIssue( new TypeInstancesAnalysisIssue(
                InstanceIssueIds.CacheValue,
                AnalysisInfoLevel.Information,
                88,
                "ASP.NET cache value",
                "ASP.NET cache values",
                new AnalysisIssueDescription(
                        "This {0} has one instance that is stored in the ASP.NET cache.",
                        "This {0} has {1:N0} instances that are stored in the ASP.NET cache.",
                        false),
                new AnalysisIssueDescription("This instance is stored in the ASP.NET cache.", true)));

            AnalysisIssueManager.RegisterIssue(new CacheSummaryIssue());
        }
		#endregion
		
		#region Instance methods

        /// <summary>
        /// Type matching has to run first because the registrations and field lookups depend on it.
        /// A type absent from the snapshot is skipped, so nothing is registered under its token.
        /// </summary>
        protected override void Initialize()
        {
            this.detectTypes();

            if (cacheEntryType != null)
                this.RegisterInstancesTypes(SessionKey, cacheEntryType,false);
            if (inProcSessionStateType != null)
                this.RegisterInstancesTypes(SessionValue, inProcSessionStateType, false);

            // The walker and issue source are built from the Comparison, Process and OpToken that
            // the base analyser provides.
            this.refWalker = new ReferenceWalker(this.Comparison, null, this.OpToken);
            this.issueSource = new IssueSource(this.Process, this.Comparison);
        }

        /// <summary>
        /// Looks up the System.Web types by assembly-qualified name. The session field needs both
        /// the session state type and the item collection interface. The two collection fields come
        /// from framework types and are looked up regardless.
        /// </summary>
        private void detectTypes()
        {
            inProcSessionStateType = MatchType("System.Web.SessionState.InProcSessionState, System.Web");
            cacheEntryType = MatchType("System.Web.Caching.CacheEntry, System.Web");
            MatchedType sessionStateItemCollectionType = MatchType("System.Web.SessionState.ISessionStateItemCollection, System.Web");
            
            MatchType(typeof(System.Collections.Specialized.NameObjectCollectionBase));
            MatchedType arrayListType = MatchType(typeof(System.Collections.ArrayList));

            if ((inProcSessionStateType != null) && (sessionStateItemCollectionType != null))
                this.sessionSessionStateField = this.GetField(inProcSessionStateType, sessionStateItemCollectionType);

            this.sessionStateItemKeyField = this.GetField(typeof(System.Collections.Specialized.NameObjectCollectionBase), typeof(System.Collections.ArrayList));
            // The ArrayList backing field is chosen by a predicate, the field whose declared type
            // is an array, not by name.
            this.sessionStateItemIdField = this.GetField(arrayListType, delegate(StructuredField f) { return f.Field.FieldType.IsArray; });

            if (cacheEntryType != null)
            {
                this.cacheEntryCacheKeyField = this.GetField(cacheEntryType, "_key");
                this.cacheEntrySessionField = this.GetField(cacheEntryType, "_value");
            }
        }

        /// <summary>
        /// Sessions are handled before the cache. The cache callbacks skip anything in
        /// inProcSessionStateInstances, so data reachable from a session is charged to the session
        /// and not to the cache.
        /// </summary>
        public override void Analyse()
        {
            int sessionStateCount = 0;
            int newSessionStateCount = 0;

            try
            {
                // Both sets are created before either pass, since the cache pass also reads the
                // session set.
                this.inProcSessionStateInstances = this.Comparison.CreateInstanceSet();
                this.cacheEntryTypeInstances = this.Comparison.CreateInstanceSet();

                this.handleInProcSession(out sessionStateCount, out newSessionStateCount);

            this.handleCacheSessions();
            }
            finally
            {
                // The sets are released even when a pass throws, and set to null so Dispose does
                // not release them a second time.
                if( this.inProcSessionStateInstances != null )
                    this.inProcSessionStateInstances.Dispose();
                this.inProcSessionStateInstances = null;

                if( this.cacheEntryTypeInstances != null )
                    this.cacheEntryTypeInstances.Dispose();
                this.cacheEntryTypeInstances = null;
            }

            // A summary is added only if something was counted. In only-new mode, some of it must
            // also be new. An ignored issue id suppresses the summary.
            if( this.sessionCount.InstanceCount > 0 )
            {
            if ((!this.Analyser.OnlyNew) || 
                    (this.sessionNewCount.InstanceCount > 0))
            {
                if (!this.IsIssueIgnored(SummaryIssueIds.SessionState, null))
                {
                        // The keys are copied into an array so the session comparer can sort them:
                        // the session state type comes first, then higher tallies.
                        ManagedType[] typeIds = new List<ManagedType>(sessionTypes.Keys).ToArray();
                        Array.Sort(typeIds, this.compareSessionTypesById);

                        List<IssueLink> links = new List<IssueLink>();
                        links.AddRange( Array.ConvertAll(
                            typeIds,
                            delegate(ManagedType typeId) { return new TypeIssueLink(typeId); }) );
                    SessionStateData tds = new SessionStateData(
                            this.sessionCount.InstanceCount, this.sessionNewCount.InstanceCount,
                            this.sessionCount.TotalSize, this.sessionNewCount.TotalSize,
                            sessionStateCount, newSessionStateCount);
                        // The summary has no owning instance; each link points to one tallied
                        // type.
                        this.Result.AddGeneralIssue(SummaryIssueIds.SessionState, tds, links.ToArray());
                }
            }
            }

            if( this.cacheCount.InstanceCount > 0 )
            {
            if ((!this.Analyser.OnlyNew) || 
                    (this.cacheNewCount.InstanceCount > 0))
            {
                if (!this.IsIssueIgnored(SummaryIssueIds.CacheSummary, null))
                {
                        // Cache types are sorted by tally alone, highest first.
                        ManagedType[] typeIds = new List<ManagedType>(cacheTypes.Keys).ToArray();
                        Array.Sort(typeIds, this.compareCacheTypesById);

                    CacheSummaryData sms = new CacheSummaryData( this.cacheCount.InstanceCount, this.cacheNewCount.InstanceCount,
                        this.cacheCount.TotalSize, this.cacheNewCount.TotalSize );
                        this.Result.AddGeneralIssue(SummaryIssueIds.CacheSummary, sms,
                            Array.ConvertAll(
                                typeIds,
                            delegate(ManagedType typeId) { return new TypeIssueLink(typeId); }));
                }
            }
            }
        }

        /// <summary>
        /// Walks every session state instance and returns how many there are and how many of them
        /// are new; the reported session count comes from these values.
        /// </summary>
        private void handleInProcSession(out int sessionStateCount, out int newSessionStateCount)
        {
            ICollection<TypeInstanceId> typeInstances = this.GetInstances(SessionValue);

                // childrenIgnore holds just the session state instances and is the start set of
                // the reachability walk.
                using (InstanceSet childrenIgnore = this.Comparison.CreateInstanceSet(typeInstances) )
                {

                    sessionStateCount = typeInstances.Count;
                    newSessionStateCount = 0;

                    // These two sets are shared by every session in the loop. An object reachable
                    // from several sessions is therefore tagged and counted in a given role only
                    // under the first session whose walk reaches it.
                    using( InstanceSet generalSessionIgnore = this.Comparison.CreateInstanceSet() )
            {
                        using( InstanceSet cacheEntryIgnore = this.Comparison.CreateInstanceSet() )
                {

                            // Fills the session set with every object reachable from any session
                            // state instance. This has to happen before the loop, because the key
                            // and value callbacks accept only members of that set.
                            this.walkReachable(childrenIgnore, this.inProcSessionStateInstances);

                            foreach (TypeInstanceId instance in typeInstances)
                    {
                                TypeInstanceAccessor typeInstanceAccessor = this.GetTypeInstanceAccessor(instance );

                                if (typeInstanceAccessor.IsNew)
                            newSessionStateCount++;

                                // We have to add all instances in the typeInstances to inProcSessionStateInstances as we need to know
                                // all the ones that have been analysed in here.
                                this.inProcSessionStateInstances.Add(instance);

                                // Tags and counts this session's keys and values and adds its
                                // instance issue.
                                this.checkSessionObject(instance, generalSessionIgnore,cacheEntryIgnore);
                            }
                }
            }
        }
        }

        /// <summary>
        /// Fills <paramref name="reached"/> with the instances reachable from the start instances,
        /// the start instances included.
        /// </summary>
        private void walkReachable(IEnumerable<TypeInstanceId> startIds, InstanceSet reached)
        {
            this.refWalker.BeginVisit(startIds, true, id => ReferenceWalkerAction.Follow);
            reached.UnionWith(this.refWalker.CreateVisitedSet());
        }

        private void checkSessionObject(TypeInstanceId instance, InstanceSet generalSessionIgnore, InstanceSet cacheEntryIgnore)
        {
            // A new finder per session keeps the per-session totals separate. The ignore sets it
            // receives are shared across sessions.
            SessionObjectFinder soCallback = new SessionObjectFinder();

            soCallback.AspCache = this;

            soCallback.GeneralSessionIgnore = generalSessionIgnore;
            soCallback.CacheEntryIgnore = cacheEntryIgnore;

            // Follows the field chain to the item array. The accessor carries no instance data
            // when any link is missing, and then the session is skipped.
            TypeInstanceAccessor instanceAccessor = this.GetInProcSession(instance);

            if( instanceAccessor.HasInstanceData )
            {
                soCallback.TotalCount = 0;
                soCallback.NewCount = 0;
                soCallback.TotalSize = 0;
                soCallback.NewSize = 0;

                // Each array element is an entry object whose Key and Value fields are read by
                // name. The Key walk is skipped for an empty reference.
                foreach (TypeInstanceId soStorage in instanceAccessor.GetReferences(null))
                {
                    TypeInstanceId key = this.GetReferencedInstance(soStorage, "Key");
                    if (key != TypeInstanceId.Empty)
                        this.refWalker.WalkReferences(key, true, new ReferenceWalkerCallback(soCallback.CallbackKey));

                    TypeInstanceId value = this.GetReferencedInstance(soStorage, "Value");
                    this.refWalker.WalkReferences(value, true, new ReferenceWalkerCallback(soCallback.CallbackValue));
                }

                // Adds one instance issue per readable session with that session's totals. The
                // container counts are 1 and 1 or 0, so summing them over sessions yields the
                // session counts.
                this.Result.AddInstanceIssue(
                    InstanceIssueIds.SessionState,
                    instance,
                    null,
                    null,
                    0,
                    new SessionStateData(
                        soCallback.TotalCount, soCallback.NewCount,
                        soCallback.TotalSize, soCallback.NewSize,
                        1, ( instanceAccessor.IsNew ? 1 : 0 )));
            }
        }

        /// <summary>
        /// The cache pass adds no per-entry issue. Its results go into cacheCount, cacheNewCount
        /// and the cache type tally.
        /// </summary>
        private void handleCacheSessions()
        {
            ICollection<TypeInstanceId> typeInstances = this.GetInstances(SessionKey);

            // Gathers everything reachable from cache entry instances. The cache callbacks accept
            // only instances in this set that are not also in the session set.
            this.walkReachable(this.Comparison.CreateInstanceSet(typeInstances), this.cacheEntryTypeInstances);

            // The ignore sets are local to the cache pass, so a role recorded during the session
            // pass does not carry over here.
            using (InstanceSet generalSessionIgnore = this.Comparison.CreateInstanceSet())
            {
                using (InstanceSet cacheEntryIgnore = this.Comparison.CreateInstanceSet())
                {
                    foreach (TypeInstanceId instance in typeInstances)
                    {
                        this.checkCacheEntry(instance, generalSessionIgnore, cacheEntryIgnore);
                    }
                }
            }
        }

        private void checkCacheEntry(TypeInstanceId instance, InstanceSet generalSessionIgnore, InstanceSet cacheEntryIgnore)
        {
            SessionObjectFinder soCallback = new SessionObjectFinder();

            soCallback.AspCache = this;

            soCallback.GeneralSessionIgnore = generalSessionIgnore;
            soCallback.CacheEntryIgnore = cacheEntryIgnore;

            // Key and value are read through the fields found by name. An empty reference means no
            // walk for that side.
            TypeInstanceId key = this.GetReferencedInstance(instance, this.cacheEntryCacheKeyField);
            if (key != TypeInstanceId.Empty)
                this.refWalker.WalkReferences(key, true, new ReferenceWalkerCallback(soCallback.NewCallbackKey));

            TypeInstanceId value = this.GetReferencedInstance(instance, this.cacheEntrySessionField);
            if (value != TypeInstanceId.Empty)
                this.refWalker.WalkReferences(value, true, new ReferenceWalkerCallback(soCallback.NewCallbackValue));
        }

        /// <summary>
        /// Returns an accessor for the backing array of a session's item list. It returns a default
        /// accessor if the session field was not matched or if any referenced instance along the
        /// chain is empty.
        /// </summary>
        private TypeInstanceAccessor GetInProcSession(TypeInstanceId instance)
        {
            if (this.sessionSessionStateField != null)
            {
                TypeInstanceId inProcSessionStateTypeId = this.GetReferencedInstance(instance, this.sessionSessionStateField);

                if (inProcSessionStateTypeId != TypeInstanceId.Empty)
                {
                    TypeInstanceId sessionStateItemCollection = this.GetReferencedInstance(inProcSessionStateTypeId, this.sessionStateItemKeyField);
                    if (sessionStateItemCollection != TypeInstanceId.Empty)
                    {
                        return GetTypeInstanceAccessor(GetReferencedInstance(sessionStateItemCollection, sessionStateItemIdField));
                    }
                }
            }

            return default(TypeInstanceAccessor);
        }

        /// <summary>
        /// Records an instance reached as a session key. Key totals always grow. InstanceCount and
        /// TotalSize grow only if the instance was not already counted as a value. Returns true
        /// when it added to InstanceCount, and the finder then adds the same instance to its own
        /// totals.
        /// </summary>
        private bool generalSession(TypeInstanceId instance, InstanceSet generalSessionIgnores, InstanceSet cacheEntryIgnore)
        {
            AddInstanceIssue(InstanceIssueIds.SessionKey, instance);
            // Adding to the ignore set before counting keeps CallbackKey from counting this
            // instance as a key again.
            generalSessionIgnores.Add(instance);

            TypeInstanceAccessor instanceAccessor = this.GetTypeInstanceAccessor(instance);
            bool isNew = instanceAccessor.IsNew;
            long size = instanceAccessor.Size;

            this.addType(instanceAccessor.TypeId);

            this.sessionCount.KeyCount++;
            this.sessionCount.KeySize += size;
            if (isNew)
            {
                this.sessionNewCount.KeyCount++;
                this.sessionNewCount.KeySize += size;
            }

            // Example: an object of 40 bytes reached first as a value has InstanceCount 1 and
            // TotalSize 40 and sits in cacheEntryIgnore. Reached later as a key, KeyCount and
            // KeySize grow by 1 and 40, but InstanceCount stays 1 and this returns false.
            if (!cacheEntryIgnore.Contains(instance))
            {
                this.sessionCount.InstanceCount++;
                this.sessionCount.TotalSize += size;
                if (isNew)
                {
                    this.sessionNewCount.InstanceCount++;
                    this.sessionNewCount.TotalSize += size;
                }

                return true;
            }
            
            return false;
        }
        /// <summary>
        /// Mirror of generalSession for an instance reached as a session value. It adds to the
        /// value totals, and adds to the instance totals only if the instance was not already
        /// counted as a key.
        /// </summary>
        private bool sessionObject(TypeInstanceId instance, InstanceSet generalSessionIgnore, InstanceSet cacheEntryIgnore)
        {
            AddInstanceIssue(InstanceIssueIds.SessionValue, instance);
            // Despite its name, cacheEntryIgnore marks instances already seen as values in the
            // current pass.
            cacheEntryIgnore.Add(instance);

            TypeInstanceAccessor instanceAccessor = this.GetTypeInstanceAccessor(instance);
            bool isNew = instanceAccessor.IsNew;
            long size = instanceAccessor.Size;

            this.addType(instanceAccessor.TypeId);

            this.sessionCount.ValueCount++;
            this.sessionCount.ValueSize += size;
            if (isNew)
            {
                this.sessionNewCount.ValueCount++;
                this.sessionNewCount.ValueSize += size;
            }

            if(!generalSessionIgnore.Contains(instance))
            {
                this.sessionCount.InstanceCount++;
                this.sessionCount.TotalSize += size;
                if (isNew)
                {
                    this.sessionNewCount.InstanceCount++;
                    this.sessionNewCount.TotalSize += size;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds one to the tally of the instance's managed type. TryGetValue leaves count at 0 for
        /// a type not yet seen, so the first hit stores 1.
        /// </summary>
        private void addType( RuntimeTypeId typeId )
        {
            ManagedType type = this.Process.GetRuntimeType( typeId ).ManagedType;

            int count;
            this.sessionTypes.TryGetValue( type, out count );
            count++;
            this.sessionTypes[type] = count;
        }

        /// <summary>
        /// Cache counterpart of generalSession. It returns nothing because its finder keeps no
        /// per-entry totals.
        /// </summary>
        private void cacheEntry( TypeInstanceId instance, InstanceSet generalSessionIgnore, InstanceSet cacheEntryIgnore )
		{
            AddInstanceIssue(InstanceIssueIds.CacheKey, instance);
            generalSessionIgnore.Add(instance);

            TypeInstanceAccessor instanceAccessor = this.GetTypeInstanceAccessor(instance);
            this.addCacheType(instanceAccessor.TypeId);
            bool isNew = instanceAccessor.IsNew;
            long size = instanceAccessor.Size;

                this.cacheCount.KeyCount++;
                this.cacheCount.KeySize += size;
                if (isNew)
                {
                    this.cacheNewCount.KeyCount++;
                    this.cacheNewCount.KeySize += size;
                }

            // An instance seen as both key and value adds to both role totals but only once to
            // InstanceCount and TotalSize.
            if (!cacheEntryIgnore.Contains(instance))
            {
                this.cacheCount.InstanceCount++;
                this.cacheCount.TotalSize += size;
                if (isNew)
                {
                    this.cacheNewCount.InstanceCount++;
                    this.cacheNewCount.TotalSize += size;
                }
            }
        }

        /// <summary>
        /// Cache counterpart of sessionObject, deduplicated against keys through
        /// generalSessionIgnore.
        /// </summary>
        private void cacheValue(TypeInstanceId instance, InstanceSet generalSessionIgnore, InstanceSet cacheEntryIgnore)
        {
            AddInstanceIssue(InstanceIssueIds.CacheValue, instance);
            cacheEntryIgnore.Add(instance);

            TypeInstanceAccessor instanceAccessor = this.GetTypeInstanceAccessor(instance);
            this.addCacheType(instanceAccessor.TypeId);
            bool isNew = instanceAccessor.IsNew;
            long size = instanceAccessor.Size;

                this.cacheCount.ValueCount++;
                this.cacheCount.ValueSize += size;
                if (isNew)
                {
                    this.cacheNewCount.ValueCount++;
                    this.cacheNewCount.ValueSize += size;
                }

            if( !generalSessionIgnore.Contains( instance ) )
            {
                this.cacheCount.InstanceCount++;
                this.cacheCount.TotalSize += size;
                if (isNew)
                {
                    this.cacheNewCount.InstanceCount++;
                    this.cacheNewCount.TotalSize += size;
                }
            }
        }

        /// <summary>
        /// Same tally as addType but for cache types. It resolves the managed type through
        /// GetManagedType.
        /// </summary>
        private void addCacheType( RuntimeTypeId typeId )
        {
            ManagedType type = this.Process.GetManagedType(typeId);

            int count;
            this.cacheTypes.TryGetValue(type, out count);
            count++;
            this.cacheTypes[type] = count;
        }

        #endregion

        #region Nested classes
        /// <summary>
        /// Callback target for the reference walker. It carries one root's totals and the shared
        /// ignore sets, and calls back into the analyser's private counting methods.
        /// </summary>
        private class SessionObjectFinder
        {
            public int TotalCount;
            public long TotalSize;
            public int NewCount;
            public long NewSize;

            public EMS AspCache;

            public InstanceSet GeneralSessionIgnore;
            public InstanceSet CacheEntryIgnore;

			public ReferenceWalkerAction CallbackKey( TypeInstanceId id )
			{
                // Checking for cancellation here lets a long key walk stop between instances.
                this.AspCache.CheckCancelled();
                // Only objects reachable from a session state instance and not yet seen as a key
                // are accepted; accepted instances have their references walked too.
                if (this.AspCache.inProcSessionStateInstances.Contains(id) &&
                    (!this.GeneralSessionIgnore.Contains(id)))
                {
                    // The finder's totals grow only when generalSession added to the overall
                    // InstanceCount, so per-session and overall instance totals count the same
                    // instances.
                    if (this.AspCache.generalSession(id, this.GeneralSessionIgnore, this.CacheEntryIgnore))
                    {
                        this.TotalCount++;
                        this.TotalSize += this.AspCache.GetTypeInstanceAccessor(id).Size;
                        if (this.AspCache.GetTypeInstanceAccessor(id).IsNew)
                        {
                            this.NewCount++;
                            this.NewSize += this.AspCache.GetTypeInstanceAccessor(id).Size;
                        }
                    }

                    return ReferenceWalkerAction.Follow;
                }
                else
                {
                    return ReferenceWalkerAction.NoFollow;
                }
            }

            public ReferenceWalkerAction CallbackValue( TypeInstanceId id )
            {
                // Only look at it if we haven't already checked it, and it's a children of the session object
                if ( this.AspCache.inProcSessionStateInstances.Contains(id) &&
                    (!this.CacheEntryIgnore.Contains(id)))
                {
                    // Same bookkeeping as CallbackKey, with value roles: an object already counted
                    // as a key is tagged as a value but not added to the totals again.
                    if (this.AspCache.sessionObject(id, this.GeneralSessionIgnore, this.CacheEntryIgnore))
                    {
                        this.TotalCount++;
                        this.TotalSize += this.AspCache.GetTypeInstanceAccessor(id).Size;
                        if (this.AspCache.GetTypeInstanceAccessor(id).IsNew)
                        {
                            this.NewCount++;
                            this.NewSize += this.AspCache.GetTypeInstanceAccessor(id).Size;
                        }
                    }

                    return ReferenceWalkerAction.Follow;
                }
                else
                {
                    return ReferenceWalkerAction.NoFollow;
                }
            }

            /// <summary>
            /// Accepts instances reachable from cache entries, but not those also reachable from
            /// sessions, and not those already seen as cache keys.
            /// </summary>
            public ReferenceWalkerAction NewCallbackKey( TypeInstanceId id )
            {
                if (this.AspCache.cacheEntryTypeInstances.Contains(id) && 
                    (!this.AspCache.inProcSessionStateInstances.Contains(id)) &&
                    (!this.GeneralSessionIgnore.Contains(id)))
                {
                    this.AspCache.cacheEntry(id, this.GeneralSessionIgnore, this.CacheEntryIgnore);
                    return ReferenceWalkerAction.Follow;
                }
                else
                {
                    return ReferenceWalkerAction.NoFollow;
                }
            }

            public ReferenceWalkerAction NewCallbackValue( TypeInstanceId id )
            {
                // Accepts values on the same terms as NewCallbackKey, using the value ignore set
                // instead of the key set.
                if (this.AspCache.cacheEntryTypeInstances.Contains(id) &&
                    (!this.AspCache.inProcSessionStateInstances.Contains(id)) &&
                    (!this.CacheEntryIgnore.Contains(id)))
                {
                    this.AspCache.cacheValue(id, this.GeneralSessionIgnore, this.CacheEntryIgnore);
                    return ReferenceWalkerAction.Follow;
                }
                else
                {
                    return ReferenceWalkerAction.NoFollow;
                }
            }
        }
        #endregion

        #region Cleanup methods
        /// <summary>
        /// Running totals for one scope. InstanceCount and TotalSize count each instance once, even
        /// when it is both a key and a value; the Key and Value fields count per role.
        /// </summary>
        private struct InstanceStatistics
        {
            internal int InstanceCount;
            internal long TotalSize;
            internal int KeyCount;
            internal long KeySize;
            internal int ValueCount;
            internal long ValueSize;
        }

        /// <summary>
        /// Releases the instance sets if Analyse did not run to its finally block; after a
        /// completed Analyse they are already null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

        {
                if (this.inProcSessionStateInstances != null)
                    this.inProcSessionStateInstances.Dispose();
            this.inProcSessionStateInstances = null;

                if (this.cacheEntryTypeInstances != null)
                    this.cacheEntryTypeInstances.Dispose();
            this.cacheEntryTypeInstances = null;
        }
        }
      #endregion

      #region Comparison methods
      // Sorts in descending order (reversed from normal Compare) so that biggest ones are in the beginning
      private int compareSessionTypesById( ManagedType t1, ManagedType t2 )
      {
          // Comparing a type with itself returns 0 through a reference check.
          if ((object)t1 == (object)t2 )
              return 0;

            
          // The session state type sorts ahead of every other type, whatever its tally.
          if( this.inProcSessionStateType.IsType(t1) )
          {
              if( ! this.inProcSessionStateType.IsType(t2) )
                  return -1;
          } else if ( this.inProcSessionStateType.IsType(t2) )
          {
              return 1;
          }

          // Example: with tallies A=5 and B=2, 5.CompareTo(2) is 1, negated to -1, so A sorts
          // before B.
          return -sessionTypes[t1].CompareTo(sessionTypes[t2]);
      }
      // Sorts in descending order (reversed from normal Compare) so that biggest ones are in the beginning
      private int compareCacheTypesById( ManagedType t1, ManagedType t2 )
      {
          // Highest tally first: tallies 3 and 7 give -(3.CompareTo(7)) = 1, so the type with 7
          // comes first.
          return -cacheTypes[t1].CompareTo(cacheTypes[t2]);
      }
      #endregion Comparison methods
    }
}
