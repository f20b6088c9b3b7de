/*
 * Scans a memory snapshot for objects reached from ASP.NET in-process session states and ASP.NET
 * cache entries. It tags each object the reference walker reaches from a key or a value as a key
 * or value issue, records a per-session issue, and builds overall summaries. Initialize resolves
 * the runtime types and the field chains from a session state to its bucket array and from a cache
 * entry to its key and value. It also registers the session-state and cache-entry types so their
 * instances can be fetched later. Analyse walks sessions first and caches second, and
 * sessionStateUsedInstances keeps anything attributed to a session out of the cache walk. Counter
 * totals and per-type tallies build up across both walks and become summary issues whose type
 * links are sorted.
 */
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The counters and type dictionaries are never reset, so they keep adding up over every
    /// Analyse call made on the same instance.
    /// </summary>
    internal class AspNetAnalyser : IssueAnalyser
    {
        /// <summary>
        /// Identity tokens: separate objects compared by reference, used only to register and later
        /// fetch the cache-entry and session-state instance lists.
        /// </summary>
        private static readonly object CacheIssueTypeId = new object();
        private static readonly object SessionIssueTypeId = new object();

        /// <summary>
        /// Runs once before the class is first used, so these seven issue definitions are
        /// registered a single time however many analysers are created.
        /// </summary>
        static AspNetAnalyser()
        {
            // The first description holds a one-instance sentence and a many-instances sentence
            // that takes a {1} count. The second is the sentence used for a single instance.
            AnalysisIssueManager.RegisterIssue(new OAU(InstanceIssueIds.SessionKey, AnalysisInfoLevel.Information, 99,
                "ASP.NET session key", "ASP.NET session keys",
                new AnalysisIssueDescription("This {0} has one instance that is part of a key in an ASP.NET session.",
                  "This {0} has {1} instances that are part of a key in an ASP.NET session.", false),           
                  new AnalysisIssueDescription("This instance is used as part of a key in an ASP.NET session.", true)
                  ));

            AnalysisIssueManager.RegisterIssue(new OAU(InstanceIssueIds.SessionValue, AnalysisInfoLevel.Information, 98,
                "ASP.NET session value", "ASP.NET session values",
                new AnalysisIssueDescription("This {0} has one instance that is stored in an ASP.NET session.",
                  "This {0} has {1} instances that are stored in an ASP.NET session.", false),
                  new AnalysisIssueDescription("This instance is stored in an ASP.NET session.", true)
                  ));

            AnalysisIssueManager.RegisterIssue(new SummaryAnalysisIssue());
            AnalysisIssueManager.RegisterIssue(new AspInstanceIssue());

            AnalysisIssueManager.RegisterIssue(new OAU(InstanceIssueIds.CacheKey, AnalysisInfoLevel.Information, 89,
                "ASP.NET cache key", "ASP.NET cache keys",
                new AnalysisIssueDescription("This {0} has one instance that is part of a key in the ASP.NET cache.",
                  "This {0} has {1:N0} instances that are part of a key in the ASP.NET cache.", false),
                  new AnalysisIssueDescription("This instance is used as part of a key in the ASP.NET cache.", true)
                  ));

            AnalysisIssueManager.RegisterIssue(new OAU(InstanceIssueIds.CacheValue, AnalysisInfoLevel.Information, 88,
                "ASP.NET cache value", "ASP.NET cache values",
                new AnalysisIssueDescription("This {0} has one instance that is stored in the ASP.NET cache.",
                  "This {0} has {1:N0} instances that are stored in the ASP.NET cache.", false),
                  new AnalysisIssueDescription("This instance is stored in the ASP.NET cache.", true)
                  ));

            AnalysisIssueManager.RegisterIssue(new AspCacheSummaryIssue());

        }

        /// <summary>
        /// Summary-level issue covering all session states. The ASP* fields of its data hold the
        /// distinct objects counted across every session, and InstanceCount/NewInstanceCount hold
        /// the number of session states found.
        /// </summary>
        private class SummaryAnalysisIssue : AnalysisIssue
        {
            internal SummaryAnalysisIssue()
                : base(SummaryIssueIds.SessionState, AnalysisInfoLevel.Information, 100,
                    "ASP.NET session state summary", null, null, null, true)
            { }

            /// <summary>
            /// Any level other than Summary gives empty text, which matches IncludeLevel admitting
            /// only Summary.
            /// </summary>
            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                IssueDetailsLevel details = foundIssue.DetailsLevel;
                switch (details)
                {
                    case IssueDetailsLevel.Summary:
                    {
                        // The cast relies on the data recorded under SummaryIssueIds.SessionState
                        // being UsedSummaryData, as Analyse records it; any other object would
                        // throw InvalidCastException.
                        UsedSummaryData data = (UsedSummaryData)foundIssue.Data;

                        // Example: 40 counted objects (5 new) of 12,800 bytes (1,600 new) held by
                        // 3 session states (1 new) read "40 (5 new) instances using 12,800 (1,600
                        // new) bytes are held by 3 (1 new) ASP.NET session states." under an
                        // English culture, because N0 adds group separators and no decimals.
                        return FormattedText.FromPlain(string.Format(formatProvider,
                          "{0:N0} ({1:N0} new) instances using {2:N0} ({3:N0} new) bytes are held by {4:N0} ({5:N0} new) ASP.NET session states.\r\nInvestigate the types below for more information.",
                          data.ASPInstanceCount, data.ASPInstanceNewCount, data.ASPInstanceSize, data.ASPInstanceNewSize,
                          data.InstanceCount, data.NewInstanceCount));
                    }
                    default:
                        return FormattedText.FromPlain("");
                }
            }

            public override bool IncludeLevel(IssueDetailsLevel level)
            {
                return level == IssueDetailsLevel.Summary;
            }

            public override bool CanCreateFilter => true;

            /// <summary>
            /// A summary filter has no per-type form, so a non-null type is rejected. The filter
            /// passed on therefore always gets a null type and spans instances tagged with the
            /// session key and session value issues.
            /// </summary>
            public override TypeInstancesFilterDefinition CreateFilter(PersistableType type)
            {
                if (type != null)
                {
                    throw new ArgumentException("AspSummaryFilterDefinition cannot filter on type", "type");
                }

                return new AspSummaryFilterDefinition("ASP.NET session state instances", InstanceIssueIds.SessionKey, InstanceIssueIds.SessionValue, type);
            }
        }

        /// <summary>
        /// Per-session-state issue recorded by WalkSessionState for each session whose bucket
        /// accessor passes its check. At Instance level it reports that one session's own counts,
        /// while Type and Filter levels report foundIssue.Count.
        /// </summary>
        private class AspInstanceIssue : AnalysisIssue
        {
            internal AspInstanceIssue()
                : base(InstanceIssueIds.SessionState, AnalysisInfoLevel.Information, 95,
                    "ASP.NET session state instance", null, null, null, true)
            { }

            /// <summary>
            /// Instance level keeps the singular Title given to the constructor; every other level
            /// gets the plural heading.
            /// </summary>
            public override string GetTitle(IssueDetailsLevel detailsLevel)
            {
                if (detailsLevel == IssueDetailsLevel.Instance)
                    return this.Title;

                return "ASP.NET session state instances";
            }

            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                IssueDetailsLevel details = foundIssue.DetailsLevel;
                switch (details)
                {
                    case IssueDetailsLevel.Instance:
                    {
                        UsedSummaryData data = (UsedSummaryData)foundIssue.Data;

                        return FormattedText.FromPlain(string.Format(formatProvider,
                          "This is an ASP.NET session state instance, which holds {0:N0} ({1:N0} new) session instances using {2:N0} ({3:N0} new) bytes.",
                          data.ASPInstanceCount, data.ASPInstanceNewCount, data.ASPInstanceSize, data.ASPInstanceNewSize));
                        }                      
                    case IssueDetailsLevel.Type:
                    case IssueDetailsLevel.Filter:
                        // details is Type or Filter here, so the first placeholder becomes the
                        // word "type" or "filter". For example, a Type-level issue with Count 3
                        // reads "This type has 3 ASP.NET session state instances."
                        return FormattedText.FromPlain(string.Format(formatProvider,
                          "This {0} has {1:N0} ASP.NET session state instances.\r\nInvestigate the instances below for more information.",
                          details == IssueDetailsLevel.Type ? "type" : "filter", foundIssue.Count));
                default:
                        return FormattedText.FromPlain("");
                }
            }

            public override bool IncludeLevel(IssueDetailsLevel level)
            {
                switch (level)
                {
                    case IssueDetailsLevel.Filter:
                    case IssueDetailsLevel.Type:
                    case IssueDetailsLevel.Instance:
                        return true;
                }

                return false;
            }

            public override bool CanCreateFilter => true;

            /// <summary>
            /// Unlike the two summary issues, this filter accepts a type and passes it on, along
            /// with a title built from this issue and that type.
            /// </summary>
            public override TypeInstancesFilterDefinition CreateFilter(PersistableType type)
            {
                return new AspSummaryFilterDefinition(AnalysisInstancesFilterDefinition.GetTitle(this, type), InstanceIssueIds.SessionKey, InstanceIssueIds.SessionValue, type);
            }
        }

        /// <summary>
        /// Cache counterpart of SummaryAnalysisIssue: Summary level only, with CacheSummaryData
        /// carrying the distinct cached object count and bytes, both total and new.
        /// </summary>
        private class AspCacheSummaryIssue : AnalysisIssue
        {
            internal AspCacheSummaryIssue()
                : base(SummaryIssueIds.CacheSummary, AnalysisInfoLevel.Information, 90,
                    "ASP.NET cache summary", null, null, null, true)
            { }

            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                IssueDetailsLevel details = foundIssue.DetailsLevel;
                switch (details)
                {
                    case IssueDetailsLevel.Summary:
                    {
                        // Holds as long as the data recorded under SummaryIssueIds.CacheSummary is
                        // CacheSummaryData, which is what Analyse passes.
                        CacheSummaryData data = (CacheSummaryData)foundIssue.Data;

                        return FormattedText.FromPlain(string.Format(formatProvider,
                          "{0:N0} ({1:N0} new) instances using {2:N0} ({3:N0} new) bytes are held by the ASP.NET cache.\r\nInvestigate the types below for more information.",
                          data.InstanceCount, data.NewInstanceCount, data.InstanceSize, data.NewInstanceSize));
                    }
                    default:
                        return FormattedText.FromPlain("");
                }
            }

            public override bool IncludeLevel(IssueDetailsLevel level)
            {
                return level == IssueDetailsLevel.Summary;
            }

            public override bool CanCreateFilter => true;

            public override TypeInstancesFilterDefinition CreateFilter(PersistableType type)
            {
                if (type != null)
                {
                    throw new ArgumentException("AspSummaryFilterDefinition cannot filter on type", "type");
                }

                return new AspSummaryFilterDefinition("ASP.NET cache instances", InstanceIssueIds.CacheKey, InstanceIssueIds.CacheValue, type);
            }
        }

        /// <summary>
        /// Running tallies for one area (session or cache) and one population (all or new). Count
        /// and Size count each object once even when it is both a key and a value, while KeyCount
        /// and ValueCount count each role separately. Only Count and Size reach the summaries.
        /// </summary>
        private struct Counter
        {
            /// <summary>
            /// These are fields of a struct held in fields, so statements like
            /// this.totalSessionCounter.Count++ update them in place; copying the struct to a local
            /// first would update only the copy.
            /// </summary>
            internal int Count;
            internal long Size;
            internal int KeyCount;
            internal long KeySize;
            internal int ValueCount;
            internal long ValueSize;
        };

        /// <summary>
        /// Serves both the session summary and each per-session issue. The ASP* fields describe
        /// walked objects, and InstanceCount/NewInstanceCount describe session states: the totals
        /// for the summary, or 1 and 0 or 1 for a single session.
        /// </summary>
        private class UsedSummaryData
        {
            internal int ASPInstanceCount;
            internal int ASPInstanceNewCount;
            internal long ASPInstanceSize;
            internal long ASPInstanceNewSize;
            internal int InstanceCount;
            internal int NewInstanceCount;

            internal UsedSummaryData(int aspInstanceCount, int aspInstanceNewCount, long aspInstanceSize, long aspInstanceNewSize, int instanceCount, int newInstanceCount)
            {
                this.ASPInstanceCount = aspInstanceCount;
                this.ASPInstanceNewCount = aspInstanceNewCount;
                this.ASPInstanceSize = aspInstanceSize;
                this.ASPInstanceNewSize = aspInstanceNewSize;
                this.InstanceCount = instanceCount;
                this.NewInstanceCount = newInstanceCount;
            }
        }

        private class CacheSummaryData
        {
            internal int InstanceCount;
            internal int NewInstanceCount;
            internal long InstanceSize;
            internal long NewInstanceSize;

            internal CacheSummaryData(int instanceCount, int newInstanceCount, long instanceSize, long newInstanceSize)
            {
                this.InstanceCount = instanceCount;
                this.NewInstanceCount = newInstanceCount;
                this.InstanceSize = instanceSize;
                this.NewInstanceSize = newInstanceSize;
            }
        }

        /// <summary>
        /// Number of key or value taggings per managed type in the session walks, so an object that
        /// is both key and value adds 2 to its type. The keys become the summary's type links,
        /// ordered by CompareSessionSize.
        /// </summary>
        private Dictionary<ManagedType, int> sessionTypes = new Dictionary<ManagedType,int>();
        
        /// <summary>
        /// Same tally for the cache walks, ordered by CompareCacheSize.
        /// </summary>
        private Dictionary<ManagedType, int> cacheTypes = new Dictionary<ManagedType, int>();

        private MatchedType sessionStateItemType;
        /// <summary>
        /// Limits which instances the session walks follow. It is created in Analyse and disposed
        /// and nulled in its finally block, so it is non-null only during a run, and the cache walk
        /// reads it to leave session-held objects out.
        /// </summary>
        private InstanceSet sessionStateUsedInstances;

        private MatchedType cacheEntryType;

        /// <summary>
        /// Same lifetime as sessionStateUsedInstances; limits which instances the cache walks
        /// follow.
        /// </summary>
        private InstanceSet cacheUsedInstances;
        
        private Counter totalSessionCounter;
        private Counter newSessionCounter;

        private Counter totalCacheCounter;
        private Counter newCacheCounter;

        /// <summary>
        /// First link of the chain that GetHashtableBuckets follows in order, with
        /// hashtableBucketsField and bucketArrayField. It stays null unless both the session-state
        /// type and the item-collection type were resolved.
        /// </summary>
        private MatchedField sessionStateHashtableField;
        private MatchedField hashtableBucketsField;
        private MatchedField bucketArrayField;

        /// <summary>
        /// Stay null when no cache-entry type was resolved.
        /// </summary>
        private MatchedField cacheEntryKeyField;
        private MatchedField cacheEntryValueField;

        private IssueSource issueSource;


        private SZU setOperations;
        private ReferenceWalker treeWalker;

        public AspNetAnalyser()
            : base("ASP.NET cache and session instances")
        { }

        /// <summary>
        /// SetupAspTypes must run first because the null checks below depend on the types it
        /// resolves. A type not resolved stays null and is simply not registered.
        /// </summary>
        protected override void Initialize()
        {
            this.SetupAspTypes();

            if (this.cacheEntryType != null)
                RegisterInstancesTypes(CacheIssueTypeId, this.cacheEntryType, false);
            if (this.sessionStateItemType != null)
                RegisterInstancesTypes(SessionIssueTypeId, this.sessionStateItemType, false);

            // The walker and setOperations are built once here and reused by every walk in
            // Analyse.
            this.treeWalker = new ReferenceWalker(this.Comparison, null, this.DS);
            this.setOperations = new SZU(this.Comparison, this.DS);

            this.issueSource = new IssueSource(this.Process, this.Comparison);
        }

        /// <summary>
        /// Order matters only through the null checks: the first session link needs both the
        /// session-state type and the item-collection type, and the cache key and value fields need
        /// the cache-entry type. The NameObjectCollectionBase and ArrayList links are set up
        /// whatever was found.
        /// </summary>
        private void SetupAspTypes()
        {
            // Find the System.Web.SessionState.InProcSessionState type.
            this.sessionStateItemType = this.SS("System.Web.SessionState.InProcSessionState, System.Web");

            // Find the System.Web.Caching.CacheEntry type.
            this.cacheEntryType = this.SS("System.Web.Caching.CacheEntry, System.Web");

            MatchedType sessionStateTypeType = this.SS("System.Web.SessionState.ISessionStateItemCollection, System.Web");

            this.SS(typeof(System.Collections.Specialized.NameObjectCollectionBase));

            MatchedType arrayListType = this.SS(typeof(System.Collections.ArrayList));

            if (this.sessionStateItemType != null && sessionStateTypeType != null)
            {
                this.sessionStateHashtableField = this.LS(this.sessionStateItemType, sessionStateTypeType);
            }

            this.hashtableBucketsField = this.LS(typeof(System.Collections.Specialized.NameObjectCollectionBase), typeof(System.Collections.ArrayList));
            // The predicate selects, on the ArrayList type, a field whose declared type is an
            // array.
            this.bucketArrayField = this.LS(arrayListType, delegate(StructuredField f) { return f.Field.FieldType.IsArray; });

            if (this.cacheEntryType != null)
            {
                // The key and value are matched by the field names _key and _value on the
                // cache-entry type.
                this.cacheEntryKeyField = this.LS(this.cacheEntryType, "_key");
                this.cacheEntryValueField = this.LS(this.cacheEntryType, "_value");
            }
        }

        /// <summary>
        /// Session analysis must come before cache analysis, because AnalyseSessionCaches fills
        /// sessionStateUsedInstances and the cache walk skips every instance in that set. Both sets
        /// are created fresh here and disposed in finally even if a walk throws. They are then
        /// nulled so a later Dispose skips them.
        /// </summary>
        public override void Analyse()
        {
            int sessionSummaryCount;
            int sessionSummaryNewCount;
            
            try
            {
                this.sessionStateUsedInstances = this.Comparison.CreateInstanceSet();
                cacheUsedInstances = this.Comparison.CreateInstanceSet();

                this.AnalyseSessionCaches(out sessionSummaryCount, out sessionSummaryNewCount);

                this.AnalyseCaches();
            }
            finally
            {
                if (this.sessionStateUsedInstances != null)
                    this.sessionStateUsedInstances.Dispose();
                this.sessionStateUsedInstances = null;
                if (cacheUsedInstances != null)
                    cacheUsedInstances.Dispose();
                cacheUsedInstances = null;
            }

            // A session summary needs at least one distinct counted object. When this.US.WU is
            // true it also needs at least one new one, and nothing is recorded if the summary
            // issue is ignored.
            if (this.totalSessionCounter.Count > 0)
            {
                if (!this.US.WU || this.newSessionCounter.Count > 0)
                {
                    if (!IsIssueIgnored(SummaryIssueIds.SessionState, null))
                    {
                        // The type links keep the order set by CompareSessionSize and are attached
                        // to the summary in that order.
                        ManagedType[] types = IVU.C<ManagedType>(sessionTypes.Keys);
                        Array.Sort(types, this.CompareSessionSize);

                        List<IssueLink> links = new List<IssueLink>();
                        links.AddRange(
                          Array.ConvertAll(types,
                             delegate(ManagedType type) { return new TypeIssueLink(type); }));

                        // The last two arguments are the session-state totals from
                        // AnalyseSessionCaches, so InstanceCount here counts sessions, not stored
                        // objects.
                        UsedSummaryData data = new UsedSummaryData(
                          this.totalSessionCounter.Count,
                          this.newSessionCounter.Count,
                          this.totalSessionCounter.Size,
                          this.newSessionCounter.Size,
                          sessionSummaryCount,
                          sessionSummaryNewCount);

                        this.Result.NU(SummaryIssueIds.SessionState, data, links.ToArray());
                    }
                }
            }

            // Passes the same three gates as the session summary, using the cache counters and the
            // CacheSummary id.
            if (this.totalCacheCounter.Count > 0)
            {
                if (!this.US.WU || this.newCacheCounter.Count > 0)
                {
                    if (!IsIssueIgnored(SummaryIssueIds.CacheSummary, null))
                    {
                        ManagedType[] types = IVU.C<ManagedType>(cacheTypes.Keys);
                        Array.Sort(types, this.CompareCacheSize);

                        CacheSummaryData data = new CacheSummaryData(
                          this.totalCacheCounter.Count,
                          this.newCacheCounter.Count,
                          this.totalCacheCounter.Size,
                          this.newCacheCounter.Size);

                        this.Result.NU(SummaryIssueIds.CacheSummary, data,
                          Array.ConvertAll(types,
                             delegate(ManagedType type) { return new TypeIssueLink(type); }));
                    }
                }
            }
        }

        /// <summary>
        /// Counts every session state for the summary, counts the new ones, and walks each one.
        /// usedInstances and notFollowedInstances are created once outside the loop, so an object
        /// shared by two sessions adds to the totals of only the first session that reaches it.
        /// </summary>
        private void AnalyseSessionCaches(out int summaryCount, out int summaryNewCount)
        {
            // Get a list of all instances of System.Web.InProcSessionState more or less treat the live objects of this type as roots.
            ICollection<TypeInstanceId> sessionSates = this.GetInstances(SessionIssueTypeId);

            // The set wraps the fetched session states and is disposed at the end of the method.
            // With no session states, summaryCount is 0 and nothing is walked.
            using (InstanceSet sessionSatesInstanceSet = this.Comparison.CreateInstanceSet(sessionSates))
            {
                    summaryCount = sessionSates.Count;
                    summaryNewCount = 0;

                    using (InstanceSet usedInstances = this.Comparison.CreateInstanceSet())
                    {
                        using (InstanceSet notFollowedInstance = this.Comparison.CreateInstanceSet())
                        {
                            // Called before any walk, because the walk callbacks follow only
                            // instances already in sessionStateUsedInstances.
                            this.setOperations.W(
                               sessionSatesInstanceSet,
                               this.sessionStateUsedInstances);

                            foreach (TypeInstanceId sessionState in sessionSates)
                            {
                                if (this.GetTypeInstanceAccessor(sessionState).IsNew)
                                    summaryNewCount++;

                                // Each session state is also added to sessionStateUsedInstances,
                                // which keeps the cache walks from tagging it.
                                this.sessionStateUsedInstances.Add(sessionState);

                                this.WalkSessionState(sessionState, usedInstances, notFollowedInstance);
                            }
                        }
                    }
            }
        }


        /// <summary>
        /// Walks each bucket's Key and Value objects, then records a SessionState issue for this
        /// session with its walked totals, but only when stateAccessor.S holds. Key walks follow
        /// instances in sessionStateUsedInstances not yet tagged as keys; value walks follow those
        /// not yet tagged as values. Anything else returns NoFollow.
        /// </summary>
        private void WalkSessionState(TypeInstanceId sessionState, InstanceSet usedInstances, InstanceSet notFollowedInstances)
        {
            TypeInstanceAccessor stateAccessor = this.GetHashtableBuckets(sessionState);

            if (stateAccessor.S)
            {
                int walkedInstanceCount = 0;
                int walkedInstanceNewCount = 0;
                long walkedSize = 0;
                long walkedNewSize = 0;

                using (YSU.QSU buckets = stateAccessor.V(null).Q())
                {
                    while (buckets.MoveNext())
                    {
                        TypeInstanceId bucket = buckets.Current;

                        TypeInstanceId keyId = this.QS(bucket, "Key");
                        if (keyId != TypeInstanceId.Empty)
                        {
                            this.treeWalker.WalkReferences(keyId, true,
                                delegate(TypeInstanceId instanceId)
                                {
                                    this.CheckCancelled();

                                    // Follow is returned even when AddSessionKeyIssue returns
                                    // false, so an object already counted as a value is still
                                    // walked through as a key. Only this session's totals leave it
                                    // out.
                                    if (this.sessionStateUsedInstances.Contains(instanceId) && !usedInstances.Contains(instanceId))
                                    {
                                        // Example: object X of 24 bytes is first met as a value
                                        // (walkedInstanceCount 1, walkedSize 24), then as a key.
                                        // AddSessionKeyIssue raises KeyCount and KeySize but
                                        // returns false, so walkedInstanceCount stays 1.
                                        if (this.AddSessionKeyIssue(instanceId, usedInstances, notFollowedInstances))
                                        {
                                            walkedInstanceCount++;
                                            TypeInstanceAccessor accessor = this.GetTypeInstanceAccessor(instanceId);
                                            walkedSize += accessor.Size;
                                            if (accessor.IsNew)
                                            {
                                                walkedInstanceNewCount++;
                                                walkedNewSize += accessor.Size;
                                            }
                                        }
                                        return ReferenceWalkerAction.Follow;
                                    }

                                    return ReferenceWalkerAction.NoFollow;
                                });
                        }

                        TypeInstanceId valueId = this.QS(bucket, "Value");

                        this.treeWalker.WalkReferences(valueId, true,
                            delegate(TypeInstanceId instanceId)
                            {
                                // Value walks skip objects already tagged as values, so an object
                                // that is both a key and a value ends up with both tags.
                                if (this.sessionStateUsedInstances.Contains(instanceId) && !notFollowedInstances.Contains(instanceId))
                                {
                                    if (this.AddSessionValueIssue(instanceId, usedInstances, notFollowedInstances))
                                    {
                                        walkedInstanceCount++;
                                        TypeInstanceAccessor accessor = this.GetTypeInstanceAccessor(instanceId);
                                        walkedSize += accessor.Size;
                                        if (accessor.IsNew)
                                        {
                                            walkedInstanceNewCount++;
                                            walkedNewSize += accessor.Size;
                                        }
                                    }
                                    return ReferenceWalkerAction.Follow;
                                }

                                return ReferenceWalkerAction.NoFollow;
                            });
                    }
                }

                // The per-session data holds the objects first counted in this session, plus 1
                // session that counts as new when stateAccessor.IsNew is true.
                this.Result.H(InstanceIssueIds.SessionState, sessionState, null,
                    new UsedSummaryData(walkedInstanceCount, walkedInstanceNewCount, walkedSize, walkedNewSize, 1, stateAccessor.IsNew ? 1 : 0));
            }
        }

        /// <summary>
        /// Runs after the session walks. usedInstances and notFollowedInstances start empty here,
        /// so cache key and value tagging is independent of the session tags, while session-held
        /// objects stay excluded through sessionStateUsedInstances.
        /// </summary>
        private void AnalyseCaches()
        {
            ICollection<TypeInstanceId> cacheEntries = this.GetInstances(CacheIssueTypeId);

            // Must come before the walks, whose callbacks follow only instances in
            // cacheUsedInstances.
            this.setOperations.W(this.Comparison.CreateInstanceSet(cacheEntries), cacheUsedInstances);

            using (InstanceSet usedInstances = this.Comparison.CreateInstanceSet())
            {
                using (InstanceSet notFollowedInstances = this.Comparison.CreateInstanceSet())
                {
                foreach (TypeInstanceId cacheEntryId in cacheEntries)
                    {
                        this.WalkCacheEntry(cacheEntryId, usedInstances, notFollowedInstances);
                    }
                }
            }
        }

        /// <summary>
        /// A key or value reference equal to TypeInstanceId.Empty skips that half. An instance is
        /// followed only if it is in cacheUsedInstances and not in sessionStateUsedInstances, so
        /// objects already attributed to sessions are never tagged as cache keys or values.
        /// </summary>
        private void WalkCacheEntry(TypeInstanceId cacheEntryId, InstanceSet usedInstances, InstanceSet notFollowedInstances)
        {
            TypeInstanceId keyObject = this.GetReferencedInstance(cacheEntryId, this.cacheEntryKeyField);
            if (keyObject != TypeInstanceId.Empty)
            {
                this.treeWalker.WalkReferences(keyObject, true,
                    delegate(TypeInstanceId instanceId)
                    {
                        // Objects already tagged as cache keys return NoFollow, so a key shared by
                        // two entries is walked and counted once.
                        if (cacheUsedInstances.Contains(instanceId) && !this.sessionStateUsedInstances.Contains(instanceId) && !usedInstances.Contains(instanceId))
                        {
                            AddCacheKeyIssue(instanceId, usedInstances, notFollowedInstances);
                            return ReferenceWalkerAction.Follow;
                        }
                        else
                            return ReferenceWalkerAction.NoFollow;
                    });
            }

            TypeInstanceId valueObject = this.GetReferencedInstance(cacheEntryId, this.cacheEntryValueField);
            if (valueObject != TypeInstanceId.Empty)
            {
                this.treeWalker.WalkReferences(valueObject, true,
                    delegate(TypeInstanceId instanceId)
                    {
                        if (cacheUsedInstances.Contains(instanceId) && !this.sessionStateUsedInstances.Contains(instanceId) && !notFollowedInstances.Contains(instanceId))
                        {
                            AddCacheValueIssue(instanceId, usedInstances, notFollowedInstances);
                            return ReferenceWalkerAction.Follow;
                        }
                        else
                            return ReferenceWalkerAction.NoFollow;
                    });
            }
        }

        /// <summary>
        /// Follows sessionStateHashtableField, hashtableBucketsField and bucketArrayField in turn.
        /// If the first field was not resolved or an intermediate reference is Empty, it returns
        /// TypeInstanceAccessor.N instead.
        /// </summary>
        private TypeInstanceAccessor GetHashtableBuckets(TypeInstanceId sessionState)
        {
            if (this.sessionStateHashtableField != null)
            {
                TypeInstanceId sessionStateInnerHashtable = this.GetReferencedInstance(sessionState, this.sessionStateHashtableField);
                if (sessionStateInnerHashtable != TypeInstanceId.Empty)
                {
                    TypeInstanceId hashtableBuckets = this.GetReferencedInstance(sessionStateInnerHashtable, this.hashtableBucketsField);
                    if (hashtableBuckets != TypeInstanceId.Empty)
                    {
                        TypeInstanceId bucketArray = this.GetReferencedInstance(hashtableBuckets, this.bucketArrayField);

                        return this.GetTypeInstanceAccessor(bucketArray);
                    }
                }
            }

            return TypeInstanceAccessor.N;
        }

        /// <summary>
        /// Tags the instance as a session key, adds it to usedInstances, and always counts its type
        /// and key totals. Count and Size grow only if the instance is not already in
        /// notFollowedInstances (tagged as a value). The result tells WalkSessionState whether to
        /// add the object to the current session's totals.
        /// </summary>
        private bool AddSessionKeyIssue(TypeInstanceId instanceId, InstanceSet usedInstances, InstanceSet notFollowedInstances)
        {
            this.AddInstanceIssue(InstanceIssueIds.SessionKey, instanceId);

            usedInstances.Add(instanceId);

            TypeInstanceAccessor accessor = this.GetTypeInstanceAccessor(instanceId);
            bool isNew = accessor.IsNew;
            long size = accessor.Size;

            this.CountSessionType(accessor.TypeId);

            this.totalSessionCounter.KeyCount++;
            this.totalSessionCounter.KeySize += size;
            
            if (isNew)
            {
                this.newSessionCounter.KeyCount++;
                this.newSessionCounter.KeySize += size;
            }

            if (!notFollowedInstances.Contains(instanceId))
            {
                this.totalSessionCounter.Count++;
                this.totalSessionCounter.Size += size;

                if (isNew)
                {
                    this.newSessionCounter.Count++;
                    this.newSessionCounter.Size += size;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of AddSessionKeyIssue with the roles swapped: it marks notFollowedInstances and
        /// checks usedInstances. Whichever tag comes first adds the object to Count and Size.
        /// </summary>
        private bool AddSessionValueIssue(TypeInstanceId instanceId, InstanceSet usedInstances, InstanceSet notFollowedInstances)
        {
            this.AddInstanceIssue(InstanceIssueIds.SessionValue, instanceId);

            notFollowedInstances.Add(instanceId);

            TypeInstanceAccessor accessor = this.GetTypeInstanceAccessor(instanceId);
            bool isNew = accessor.IsNew;
            long size = accessor.Size;

            this.CountSessionType(accessor.TypeId);

            this.totalSessionCounter.ValueCount++;
            this.totalSessionCounter.ValueSize += size;

            if (isNew)
            {
                this.newSessionCounter.ValueCount++;
                this.newSessionCounter.ValueSize += size;
            }

            if (!usedInstances.Contains(instanceId))
            {
                this.totalSessionCounter.Count++;
                this.totalSessionCounter.Size += size;

                if (isNew)
                {
                    this.newSessionCounter.Count++;
                    this.newSessionCounter.Size += size;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// TryGetValue leaves count at 0 for an unseen type, so the first call stores 1 and each
        /// later call adds 1.
        /// </summary>
        private void CountSessionType(RuntimeTypeId typeId)
        {
            ManagedType type = this.Process.GetRuntimeType(typeId).ManagedType;

            int count;
            this.sessionTypes.TryGetValue(type, out count);

            count++;

            this.sessionTypes[type] = count;
        }


        /// <summary>
        /// Same bookkeeping as AddSessionKeyIssue, but on the cache counters and with no return
        /// value, because the cache walk keeps no per-entry totals.
        /// </summary>
        private void AddCacheKeyIssue(TypeInstanceId instanceId, InstanceSet usedInstances, InstanceSet notFollowedInstances)
        {
            this.AddInstanceIssue(InstanceIssueIds.CacheKey, instanceId);

            usedInstances.Add(instanceId);

            TypeInstanceAccessor accessor = this.GetTypeInstanceAccessor(instanceId);

            this.CountCacheType(accessor.TypeId);

            bool isNew = accessor.IsNew;
            long size = accessor.Size;

            this.totalCacheCounter.KeyCount++;
            this.totalCacheCounter.KeySize += size;

            if (isNew)
            {
                this.newCacheCounter.KeyCount++;
                this.newCacheCounter.KeySize += size;
            }

            if (!notFollowedInstances.Contains(instanceId))
            {
                this.totalCacheCounter.Count++;
                this.totalCacheCounter.Size += size;

                if (isNew)
                {
                    this.newCacheCounter.Count++;
                    this.newCacheCounter.Size += size;
                }
            }
        }

        /// <summary>
        /// Cache counterpart of AddSessionValueIssue: tags the value, marks notFollowedInstances,
        /// and adds to Count and Size only if the object was not already tagged as a key.
        /// </summary>
        private void AddCacheValueIssue(TypeInstanceId instanceId, InstanceSet usedInstances, InstanceSet notFollowedInstances)
        {
            this.AddInstanceIssue(InstanceIssueIds.CacheValue, instanceId);

            notFollowedInstances.Add(instanceId);

            TypeInstanceAccessor accessor = this.GetTypeInstanceAccessor(instanceId);

            this.CountCacheType(accessor.TypeId);

            bool isNew = accessor.IsNew;
            long size = accessor.Size;

            this.totalCacheCounter.ValueCount++;
            this.totalCacheCounter.ValueSize += size;

            if (isNew)
            {
                this.newCacheCounter.ValueCount++;
                this.newCacheCounter.ValueSize += size;
            }

            if (!usedInstances.Contains(instanceId))
            {
                this.totalCacheCounter.Count++;
                this.totalCacheCounter.Size += size;

                if (isNew)
                {
                    this.newCacheCounter.Count++;
                    this.newCacheCounter.Size += size;
                }
            }
        }

        /// <summary>
        /// Same counting as CountSessionType, with the managed type looked up through
        /// GetManagedType.
        /// </summary>
        private void CountCacheType(RuntimeTypeId typeId)
        {
            ManagedType type = this.Process.GetManagedType(typeId);

            int count;
            this.cacheTypes.TryGetValue(type, out count);

            count++;

            this.cacheTypes[type] = count;
        }

        /// <summary>
        /// After a completed Analyse both sets are already null, so these checks release them only
        /// if they are still held.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (this.sessionStateUsedInstances != null)
                this.sessionStateUsedInstances.Dispose();
            this.sessionStateUsedInstances = null;

            if(cacheUsedInstances != null)
                cacheUsedInstances.Dispose();

            cacheUsedInstances = null;
        }

        /// <summary>
        /// Orders the session type links. Types for which sessionStateItemType.S is true come
        /// first, then the rest by descending tally in sessionTypes, which counts taggings, not
        /// bytes. For example, tallies A=5 and B=2 give -(5.CompareTo(2)) = -1, so A comes before
        /// B. The lookups cannot miss because the sorted types come from sessionTypes.Keys.
        /// </summary>
        private int CompareSessionSize(ManagedType x, ManagedType y)
        {
            if (x == y)
                return 0;

            if (this.sessionStateItemType.S(x))
            {
                if (!this.sessionStateItemType.S(y))
                    return -1;
            }
            else if (this.sessionStateItemType.S(y))
                return 1;

            return -sessionTypes[x].CompareTo(sessionTypes[y]);
        }

        /// <summary>
        /// Descending by tally in cacheTypes; no type is placed ahead of the others here.
        /// </summary>
        private int CompareCacheSize(ManagedType x, ManagedType y)
        {
            return -cacheTypes[x].CompareTo(cacheTypes[y]);
        }


    }
}
