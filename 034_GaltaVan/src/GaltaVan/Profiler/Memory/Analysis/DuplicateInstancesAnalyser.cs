/*
 * Finds sets of heap instances that have the same structure. It hashes each candidate's outgoing
 * reference graph to a growing depth (1, 2, 4, ...) and splits candidate groups whose hashes
 * differ. Progress is kept in the comparison's duplicates state, so a later run resumes at twice
 * the saved depth. Analyse drives the work: LoadState rebuilds groups, sets and cached sizes;
 * ProcessGroups calls HashInstances and CreateDuplicateSets for each group; UpdateIssueData
 * publishes sets; GatherOwners marks sets held by another set; CalculateDuplicateSizes measures
 * the extra bytes. A set's position in duplicateSets is its index everywhere, and sets are only
 * appended, while the nested issue classes turn the stored data into texts.
 */
#region Using Directives

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

#endregion

namespace GaltaVan.Profiler.Memory.Analysis
{
    internal class DuplicateInstancesAnalyser : IssueAnalyser
    {
        /// <summary>
        /// Seed shared by every HashBuilder in the class. Set, type and overall hashes are saved as
        /// keys of the known-size cache, so hashes from later runs only match those keys while
        /// every builder starts from this same seed.
        /// </summary>
        private const int HashSeed = 932489060;
        /// <summary>
        /// Hashing depth of the first round on a fresh state. Each later round doubles the depth of
        /// the round before.
        /// </summary>
        private const int InitialMinDepth = 1;

        /// <summary>
        /// Static, so one stopwatch times the whole deepening loop in Analyse for every analyser
        /// instance.
        /// </summary>
        static readonly StopwatchEx stopWatchDuplicates = new StopwatchEx("FindDuplicates");

        /// <summary>
        /// Minimum gap between two status updates from ReportDepthProgress while the depth stays
        /// the same.
        /// </summary>
        static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(0.2);

        /// <summary>
        /// Reused for each hashed instance and cleared before each one. It records references lying
        /// beyond the current depth by target id, so a hash group can tell whether all its members
        /// reach the same deep targets.
        /// </summary>
        private readonly HashBuilder deepReferencesHashBuilder = new HashBuilder(HashSeed);
        /// <summary>
        /// Reused for each hashed instance and cleared before each one. It builds the structural
        /// hash of references inside the current depth, and that hash picks the HashGroup the
        /// instance joins.
        /// </summary>
        private readonly HashBuilder duplicatesHashBuilder = new HashBuilder(HashSeed);
        /// <summary>
        /// Groups collected during one round that stay candidates for the next round. ProcessGroups
        /// turns this list into hashLookup at the end of a round and then clears it.
        /// </summary>
        private readonly List<TypeInstanceId[]> remainingGroups = new List<TypeInstanceId[]>();
        /// <summary>
        /// The same object is passed to every DuplicateInstancesSet created by
        /// UpdateDuplicateInstancesSets.
        /// </summary>
        private readonly object setsOwner = new object();

        /// <summary>
        /// Instances whose references VisitReferences walks at the current level. It swaps roles
        /// with nextLevelInstances after each level.
        /// </summary>
        private List<TypeInstanceId> currentLevelInstances;

        /// <summary>
        /// Every found set in discovery order. A set's position is its index in
        /// duplicateSetIndexByInstance, duplicateInstancesSets, the reference hashes and
        /// IndexFullyHeldBy, so entries are only ever appended.
        /// </summary>
        private List<DuplicateSetData> duplicateSets;

        /// <summary>
        /// Cached duplicated sizes keyed by set, type and overall hashes. They are loaded from the
        /// state and saved back, so CalculateDuplicateSizes can skip its reference walks when every
        /// hash is already present.
        /// </summary>
        private Dictionary<Hash128, ExtendedSize> knownSizes;

        /// <summary>
        /// Summary shared by all direct duplicate issue data. LoadIssueData takes it from existing
        /// data when there is some, so restored entries keep the same object.
        /// </summary>
        private DuplicatesSummary duplicatesSummary;

        /// <summary>
        /// Runtime type ids allowed in a filtered phase. Initialize always creates it, but fills it
        /// only when the configured phase has the Filtered bit.
        /// </summary>
        private ICollection<RuntimeTypeId> duplicateTypeIds;

        /// <summary>
        /// Phase chosen by Initialize from the settings. GetPhaseAnalysisLevel derives each round's
        /// phase from this value and the depths reached.
        /// </summary>
        private DuplicatePhase duplicateAnalysisLevel;

        /// <summary>
        /// Summary shared by all held duplicate issue data. It is loaded the same way as
        /// duplicatesSummary.
        /// </summary>
        private DuplicatesSummary heldDuplicatesSummary;

        /// <summary>
        /// Maps every member of a found set to that set's index. HashInstances uses it so that a
        /// reference into a known set hashes by set index rather than by instance id.
        /// </summary>
        private InstanceDictionary<int> duplicateSetIndexByInstance;

        /// <summary>
        /// Maps each remaining candidate to its current group index. An instance without an entry
        /// is no longer a candidate: it joined a set, was left alone in its hash group, was dropped
        /// by a deep walk, or was unreachable when the state was loaded.
        /// </summary>
        private InstanceDictionary<int> pendingInstanceGroups;

        /// <summary>
        /// Published set objects, parallel to duplicateSets by index. Null slots are filled by
        /// UpdateDuplicateInstancesSets, and LoadIssueData restores slots from existing issue data.
        /// </summary>
        private DuplicateInstancesSet[] duplicateInstancesSets;

        /// <summary>
        /// Collects the targets that VisitReference decided to follow; they become the next level
        /// of the walk.
        /// </summary>
        private List<TypeInstanceId> nextLevelInstances;

        /// <summary>
        /// Source of group indices, only ever incremented. Indices handed out in different rounds
        /// or loads therefore never coincide within one analyser.
        /// </summary>
        private int groupCount;

        /// <summary>
        /// Candidate groups for the current round. Each array is one group whose members no hash
        /// has told apart so far.
        /// </summary>
        private TypeInstanceId[][] hashLookup;

        /// <summary>
        /// Created once in Initialize. VisitReferences points it at each instance in turn instead
        /// of creating a new enumerator per walk.
        /// </summary>
        private InstanceSnapshot.InstanceReferencesIterator referencesEnumerator;

        /// <summary>
        /// The comparison's persistent duplicates state: pending groups, sets, saved depths, the
        /// held flag and the cached sizes.
        /// </summary>
        private DuplicatesAnalysisState state;

        /// <summary>
        /// Maps each instance reached in the current walk to its discovery order, with the root at
        /// 0. VisitReferences clears it at the start of every walk.
        /// </summary>
        private InstanceDictionary<int> visitedInstances;

        /// <summary>
        /// Starts at -1, so the first call to ReportDepthProgress always reports.
        /// </summary>
        private int lastReportedDepth = -1;

        /// <summary>
        /// Starts at MinValue, so the elapsed-time check passes on the first call.
        /// </summary>
        private DateTime lastStatusTime = DateTime.MinValue;

        /// <summary>
        /// Registers five issues once, before the class is first used: the trivial-only and full
        /// variants of the direct and held duplicate issues, plus the potential duplicate issue.
        /// </summary>
        static DuplicateInstancesAnalyser()
        {
            AnalysisIssueManager.RegisterIssue(new DuplicateInstancesIssue(true));
            AnalysisIssueManager.RegisterIssue(new DuplicateInstancesIssue(false));
            AnalysisIssueManager.RegisterIssue(new HeldDuplicateInstancesIssue(true));
            AnalysisIssueManager.RegisterIssue(new HeldDuplicateInstancesIssue(false));
            AnalysisIssueManager.RegisterIssue(new PotentialDuplicateInstancesIssue());
        }

        public DuplicateInstancesAnalyser()
            : base("Duplicate instances", -100)
        {
        }

        /// <summary>
        /// Returns true, so a run can carry on from the state saved by an earlier run. Analyse
        /// checks IsResumed to decide whether loaded sets must be republished.
        /// </summary>
        public override bool CanResume
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Runs the deepening loop, then builds potential duplicates, identifies held duplicates
        /// and measures sizes. State is saved after each round and after the holder search, so a
        /// cancelled run loses at most the current stage. A fresh state hashes at depths 1, 2, 4,
        /// 8, while a state saved at depth 4 starts at 8. The loop ends on cancellation, when no
        /// candidates remain, or when a round's phase is None or no group hashes at all.
        /// </summary>
        public override void Analyse()
        {
            // When the duplicate issue is ignored, nothing is computed, not even the potential
            // duplicates.
            if( IsIssueIgnored( InstanceIssueIds.DuplicateInstance ) )
            {
                return;
            }

            // Must run before anything reads hashLookup, duplicateSets or the summaries, since all
            // of them are rebuilt here from the state.
            this.LoadState();

            // minDepth is the depth hashed in the current round. maxDepth and trivialDepth are the
            // depths recorded as complete when the state is saved.
            int minDepth = InitialMinDepth;
            int maxDepth = this.state.Depth;
            int trivialDepth = this.state.TrivialDepth;

            // Resuming starts at twice the last completed depth, matching the doubling at the end
            // of each round. For example, a stored depth of 4 gives a first round at 8.
            if( maxDepth > 0 )
            {
                minDepth = maxDepth * 2;
            }

            // Direct and held issue data touched by the last full UpdateIssueData call. Only the
            // direct data feeds the size calculation.
            IEnumerable<DuplicateInstancesIssueData> duplicatesData = null;
            IEnumerable<DuplicateInstancesIssueData> heldDuplicatesData = null;
            bool needsUpdate = false;
            // Becomes true once issue data has been published in this run. It decides the
            // OnProgress argument and whether sizes are measured at the end.
            bool issueDataCreated = false;

            // An empty pending list means deepening has finished earlier. Only publishing, holder
            // detection and sizes may still need work.
            if( this.hashLookup.Length != 0 )
            {
                // A fresh run publishes the sets loaded from state before hashing starts, so
                // earlier results are visible during the deeper rounds. A resumed run skips this
                // step.
                if( !this.IsResumed )
                {
                    if( this.duplicateSets.Count > 0 )
                    {
                        this.UpdateIssueData( out duplicatesData, out heldDuplicatesData );
                        issueDataCreated = true;
                    }

                    // Progress is reported here even when no sets were loaded, as long as the run
                    // is not cancelled.
                    if( !this.OpToken.IsCancelled )
                        this.Analyser.OnProgress( true );
                }

                using( StopwatchEx.ActiveStopwatch stopwatch = stopWatchDuplicates.Start() )
                {
                    // Work remaining is judged by the candidate map rather than hashLookup. Groups
                    // can still list instances that are no longer candidates.
                    while( !this.OpToken.IsCancelled && this.pendingInstanceGroups.Count > 0 )
                    {
                        // In trivial-only modes the phase can turn None after the first round, and
                        // ProcessGroups then returns false, which ends the loop.
                        DuplicatePhase phaseAnalysisLevel = this.GetPhaseAnalysisLevel( minDepth, trivialDepth );

                        // False means the phase was None or no group produced any hash. Further
                        // doubling could not help in that case, so deepening stops for this run.
                        if( !this.ProcessGroups( phaseAnalysisLevel, minDepth, ref issueDataCreated ) )
                            break;

                        needsUpdate = true;

                        this.CheckCancelled();

                        if( !this.OpToken.IsCancelled )
                        {
                            // Only a full All phase records the depth as complete for both saved
                            // values. A phase with the Trivial bit records just the trivial depth,
                            // and a plain Filtered phase records neither value.
                            if( phaseAnalysisLevel == DuplicatePhase.All && !this.OpToken.IsCancelled )
                            {
                                maxDepth = minDepth;
                                trivialDepth = minDepth;
                            }

                            if( (phaseAnalysisLevel & DuplicatePhase.Trivial) != 0 )
                            {
                                trivialDepth = minDepth;
                            }
                        }

                        // Saved after every round with the held flag false. Held duplicates are
                        // identified only after the loop, once the set indices stop changing.
                        this.state.Update( this.hashLookup, this.duplicateSets.ToArray(), maxDepth, trivialDepth, false );

                        // A failed save does not stop the run unless the exception is fatal. The
                        // round's results stay in memory and are still published.
                        try
                        {
                            this.state.Save( this.Session.CachedIssueSource.EngineId );
                        }
                        catch( Exception ex )
                        {
                            // Don't fail the analysis if the state can't be saved
                            if( ExceptionManager.IsFatalException( ex ) )
                                throw;
                        }

                        // Doubling gives rounds at 1, 2, 4, 8 and so on, and the saved maxDepth is
                        // always the depth of the last completed All round.
                        minDepth *= 2;
                    }
                }
            }
            else
            {
                // Nothing left to hash. Loaded sets are published only on a fresh run, and only
                // when there are any.
                needsUpdate = this.duplicateSets.Count > 0 && !this.IsResumed;
            }

            // Built from the groups still pending after deepening. Every such group with more than
            // one member, and a new member in OnlyNew mode, is reported as a possible duplicate.
            this.CreatePotentialDuplicatesIssueData();

            this.CheckCancelled();

            // Held duplicates are identified only once per saved state, after set discovery.
            // GatherOwners relies on duplicateSetIndexByInstance holding the final set indices.
            if( !this.state.HeldDuplicatesIdentified && !this.OpToken.IsCancelled )
            {
                // Pending set changes are published first, so results appear before the holder
                // search, which scans the whole snapshot.
                if( !issueDataCreated && needsUpdate )
                {
                    this.UpdateIssueData();

                    if( !this.OpToken.IsCancelled )
                        this.Analyser.OnProgress( false );
                }

                if( !this.OpToken.IsCancelled )
                {
                    this.SetStatusText( "Identifying held duplicates", true );
                    // Builds a holders map over the snapshot and sets IndexFullyHeldBy for every
                    // set whose members all share a holder set.
                    this.GatherOwners();

                    // Saved with the held flag true, so later runs on this state skip
                    // GatherOwners.
                    this.state.Update( this.hashLookup, this.duplicateSets.ToArray(), maxDepth, trivialDepth, true );

                    try
                    {
                        this.state.Save( this.Session.CachedIssueSource.EngineId );
                    }
                    catch( Exception ex )
                    {
                        if( ExceptionManager.IsFatalException( ex ) )
                            throw;
                    }
                }
            }

            // Republishing after GatherOwners moves sets that became held from direct to held
            // issue data. The direct data it returns feeds the size calculation.
            if( !this.OpToken.IsCancelled && needsUpdate )
            {
                this.UpdateIssueData( out duplicatesData, out heldDuplicatesData );
                issueDataCreated = true;
            }

            if( !this.OpToken.IsCancelled )
            {
                this.Analyser.OnProgress( true );

                // Sizes are measured only for direct duplicate data. The call returns true only
                // when it had to compute sizes instead of finding them all cached, and only then
                // is the cache saved.
                if( issueDataCreated && this.CalculateDuplicateSizes( duplicatesData, this.duplicatesSummary ) )
                {
                    // The cache is stored in the state before saving, so the computed sizes are
                    // reused in later runs.
                    this.state.SetKnownSizes( this.knownSizes );

                    try
                    {
                        this.state.SaveKnownSizes( this.Session.CachedIssueSource.EngineId );
                    }
                    catch( Exception ex )
                    {
                        if( ExceptionManager.IsFatalException( ex ) )
                            throw;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the settings to a phase. OnlyTrivial gives Trivial, or TrivialFiltered when a type
        /// list is set; All gives All, or Filtered when a type list is set. Any other level gives
        /// None, which stops the deepening loop in its first round.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            AnalysisSettings settings = this.Settings;
            switch( settings.DuplicatesLevel )
            {
                case DuplicateAnalysisLevel.OnlyTrivial:
                    if( settings.DuplicateTypes == null )
                        this.duplicateAnalysisLevel = DuplicatePhase.Trivial;
                    else
                        this.duplicateAnalysisLevel = DuplicatePhase.TrivialFiltered;
                    break;

                case DuplicateAnalysisLevel.All:
                    if( settings.DuplicateTypes == null )
                        this.duplicateAnalysisLevel = DuplicatePhase.All;
                    else
                        this.duplicateAnalysisLevel = DuplicatePhase.Filtered;
                    break;

                default:
                    this.duplicateAnalysisLevel = DuplicatePhase.None;
                    break;
            }

            // Created empty in every case, so HashInstances and CreateDuplicateSets can query it
            // without null checks.
            this.duplicateTypeIds = new HashSet<RuntimeTypeId>();

            // Only phases with the Filtered bit collect type ids. Each managed type adds all of
            // its runtime types, since instances carry runtime type ids and those are what the
            // filters compare.
            if( (this.duplicateAnalysisLevel & DuplicatePhase.Filtered) != 0 )
            {
                foreach( ManagedType type in settings.DuplicateTypes )
                {
                    foreach( RuntimeType runtimeType in type.RuntimeTypes )
                    {
                        this.duplicateTypeIds.Add( runtimeType.Id );
                    }
                }
            }

            // One enumerator over the primary snapshot with no references filter, reused by every
            // walk.
            this.referencesEnumerator = this.Comparison.PrimarySnapshot.InstanceReferences( (ReferencesFilter)null );
        }

        /// <summary>
        /// Turns the hash groups of one map into duplicate sets and reshapes the rest into
        /// next-round candidates. A group qualifies when it has two or more members, the run is not
        /// cancelled, and all members share one deep hash. On a non-last pass, qualifying groups
        /// with deep references go to deferredMap, or are just regrouped when it is null. Members
        /// of a qualifying group leave the candidate map, and a set is recorded when at least two
        /// remain.
        /// </summary>
        private void CreateDuplicateSets(Dictionary<Hash128, HashGroup> map, int depth, bool lastPass, bool filtered,
            Dictionary<Hash128, HashGroup> deferredMap)
        {
            ProfiledProcess process = this.Process;
            InstanceDictionary<int> instanceGroups = this.pendingInstanceGroups;
            InstanceDictionary<int> setIndices = this.duplicateSetIndexByInstance;

            // Reports once before the loop and again after each qualifying group; the throttling
            // in ReportDepthProgress keeps this cheap.
            this.ReportDepthProgress(depth);

            foreach (KeyValuePair<Hash128, HashGroup> pair in map)
            {
                HashGroup group = pair.Value;
                CompactList<TypeInstanceId> groupInstances = group.Instances;

                // Groups of one cannot be duplicates, and non-unique groups differ somewhere
                // beyond the depth. Both only reach the regrouping at the end of the loop body.
                if (!this.OpToken.IsCancelled && groupInstances.Count > 1 && group.IsUnique)
                {
                    TypeInstanceId firstInstanceId = groupInstances[0];

                    // In a filtered phase the group is judged by its first member's type. A group
                    // that does not match is skipped without regrouping, so its members keep their
                    // old group index.
                    if (filtered)
                    {
                        TypeInstanceAccessor firstInstance = this.GetTypeInstanceAccessor(firstInstanceId);
                        if (!this.duplicateTypeIds.Contains(firstInstance.TypeId))
                            continue;
                    }

                    // deferredMap gathers such groups across every group of the round, so
                    // ProcessGroups can run their deep walks in one extra pass after all groups
                    // have been hashed.
                    if (!lastPass && group.HasDeepReferences)
                    {
                        // References deeper than the current depth must be checked in the last pass
                        if (deferredMap != null)
                        {
                            deferredMap.Add(pair.Key, pair.Value);
                            continue;
                        }

                        // Trivial phase only: there is no last pass, so the group stays a
                        // candidate instead of becoming a set.
                        this.RegroupInstances(groupInstances);
                        continue;
                    }

                    // Every member leaves the candidate map here, including any that the walk
                    // below removes from the set. Those members end up neither in a set nor among
                    // the candidates.
                    InstanceSet uniqueInstances = this.CreateInstanceSet();

                    foreach (TypeInstanceId instanceId in groupInstances)
                    {
                        uniqueInstances.Add(instanceId);
                        instanceGroups.Remove(instanceId);
                    }

                    // The walk from the first member follows every reference. At or beyond the
                    // depth, each other member it reaches is dropped, and the walk stops once one
                    // member is left. Inside the depth it does not re-enter seen instances or
                    // existing sets.
                    if (group.HasDeepReferences)
                    {
                        // Instances referenced by other instances in the set are not duplicates on their own
                        this.VisitReferences(firstInstanceId, int.MaxValue, (reference, visitedIndex, hasVisited, level) =>
                        {
                            // Beyond the depth everything is followed. For example, with members
                            // A, B and C, where A reaches C through a long chain, C is dropped and
                            // A and B remain a set.
                            if (level >= depth)
                            {
                                if (uniqueInstances.Contains(reference.TargetInstanceId))
                                {
                                    uniqueInstances.Remove(reference.TargetInstanceId);
                                    if (uniqueInstances.Count <= 1)
                                        return ReferenceWalkerAction.Stop;
                                }

                                return ReferenceWalkerAction.Follow;
                            }

                            // Inside the depth, instances already seen or already in a set are not
                            // expanded again, which keeps the walk from repeating known structure.
                            if (hasVisited || setIndices.ContainsKey(reference.TargetInstanceId))
                                return ReferenceWalkerAction.NoFollow;

                            return ReferenceWalkerAction.Follow;
                        });
                    }

                    // A group shrunk to one member makes no set. That member is already out of the
                    // candidates.
                    if (uniqueInstances.Count > 1)
                    {
                        TypeInstanceAccessor firstInstance = this.GetTypeInstanceAccessor(firstInstanceId);
                        process.GetManagedType(firstInstance.TypeId);

                        // The new index is the list count before adding, so indices stay dense and
                        // equal to positions in duplicateSets.
                        int newSetIndex = this.duplicateSets.Count;
                        this.duplicateSets.Add(new DuplicateSetData(uniqueInstances));

                        foreach (TypeInstanceId duplicateInstance in uniqueInstances)
                        {
                            // From now on, HashInstances hashes any reference to these instances
                            // by this set index.
                            setIndices[duplicateInstance] = newSetIndex;
                        }
                    }

                    this.ReportDepthProgress(depth);
                }

                // Runs for every group that reaches the end of the loop body. For a new set it
                // finds no remaining candidates and queues nothing.
                this.RegroupInstances(pair.Value.Instances);
            }
        }

        /// <summary>
        /// Gives the still-pending members of a hash group one new group index and queues them as a
        /// group for the next round. A single member cannot have duplicates, so it just stops being
        /// a candidate. Members already gone from the candidate map are skipped; if none are left,
        /// nothing is queued, though an index is still used up.
        /// </summary>
        private void RegroupInstances(CompactList<TypeInstanceId> instances)
        {
            InstanceDictionary<int> instanceGroups = this.pendingInstanceGroups;

            if (instances.Count == 1)
            {
                instanceGroups.Remove(instances[0]);
                return;
            }

            List<TypeInstanceId> groupInstances = new List<TypeInstanceId>();
            // The next round hashes this index both in a member's header and in every reference to
            // a member. Splitting a group here therefore also changes the hashes of instances that
            // point into it.
            int groupIndex = this.groupCount++;

            foreach (TypeInstanceId instanceId in instances)
            {
                if (instanceGroups.ContainsKey(instanceId))
                {
                    groupInstances.Add(instanceId);
                    instanceGroups[instanceId] = groupIndex;
                }
            }

            if (groupInstances.Count > 0)
            {
                this.remainingGroups.Add(groupInstances.ToArray());
            }
        }

        /// <summary>
        /// Measures how many extra instances and bytes each set, each type and all types together
        /// keep alive beyond one copy, and caches the results by hash. Everything reachable from a
        /// set's first member counts as the single copy. Each other member's walk counts only
        /// instances not seen before and adds them to that seen set, so memory shared by several
        /// extra members counts once. Returns true when sizes were computed here rather than all
        /// taken from the cache.
        /// </summary>
        private bool CalculateDuplicateSizes(IEnumerable<DuplicateInstancesIssueData> issueData, DuplicatesSummary summary)
        {
            InstanceSet allInstances = this.CreateInstanceSet();
            int allInstanceCount = 0;
            long allSize = 0;

            DuplicateInstancesIssueData[] sortedData = CollectionUtils.ToArray(issueData);
            // Sorting by type id makes the type order, and so the overall hash, independent of the
            // order of the dictionary the data came from.
            Array.Sort(sortedData, (x, y) => x.Type.Id.CompareTo(y.Type.Id));

            // When the overall hash is cached, every size was already applied by ApplyKnownSizes,
            // and no walking is needed.
            bool sizesKnown = this.ApplyKnownSizes(summary, sortedData);
            if (!sizesKnown)
            {
                ProfilerComparison ownerComparison = this.Comparison;

                HashBuilder allHashBuilder = new HashBuilder(HashSeed);
                HashBuilder typeHashBuilder = new HashBuilder(HashSeed);
                // Tag 0 for the overall hash and tag 1 per type set these hashes apart from set
                // hashes, which use tag 2. The sequence must match ApplyKnownSizes step for step,
                // or cached sizes are never found.
                allHashBuilder.Append(0);

                foreach (DuplicateInstancesIssueData data in sortedData)
                {
                    this.ReportTypeProgress(data.Type);

                    typeHashBuilder.Clear();
                    typeHashBuilder.Append(1);

                    using (ReferenceWalker walker = new ReferenceWalker(ownerComparison, (ReferencesFilter)null, this.OpToken))
                    {
                        // typeInstances removes repeats across the sets of one type, and
                        // allInstances removes them across all types. The type and overall counts
                        // can therefore be smaller than the sum of their parts.
                        InstanceSet typeInstances = this.CreateInstanceSet();
                        int typeInstanceCount = 0;
                        long typeSize = 0;

                        foreach (DuplicateInstancesSet instancesSet in data.DuplicateSets)
                        {
                            if (this.OpToken.IsCancelled)
                                break;

                            Hash128 setHash = instancesSet.SetHash;
                            typeHashBuilder.Append(setHash.Value1);
                            typeHashBuilder.Append(setHash.Value2);

                            InstanceSet firstInstanceReferences = null;
                            TypeInstanceId firstInstanceId = TypeInstanceId.Empty;

                            // Only the first member is walked here. The visited set it yields is
                            // the baseline the other members are compared to, and it grows as they
                            // are counted.
                            foreach (TypeInstanceId instanceId in instancesSet.Instances)
                            {
                                firstInstanceId = instanceId;
                                walker.BeginVisit(new TypeInstanceId[] { instanceId }, true, id => ReferenceWalkerAction.Follow);
                                firstInstanceReferences = walker.CreateVisitedSet();
                                break;
                            }

                            int setInstanceCount = 0;
                            long setSize = 0;

                            foreach (TypeInstanceId instanceId in instancesSet.Instances)
                            {
                                // For example, if B reaches 12 instances and 2 of them are also
                                // reachable from the first member A, the set gains 10 instances
                                // and their bytes. A later member C that reaches only those same
                                // instances adds nothing.
                                if (instanceId != firstInstanceId)
                                {
                                    // Everything not reachable from the first instance is additional memory
                                    walker.BeginVisit(new TypeInstanceId[] { instanceId }, true, id =>
                                    {
                                        // Add fails for an instance already counted or reachable
                                        // from the first member, and NoFollow then keeps the walk
                                        // out of that shared part.
                                        if (firstInstanceReferences.Add(id))
                                        {
                                            long size = this.GetTypeInstanceAccessor(id).Size;

                                            setInstanceCount++;
                                            setSize += size;

                                            if (typeInstances.Add(id))
                                            {
                                                typeInstanceCount++;
                                                typeSize += size;
                                            }

                                            if (allInstances.Add(id))
                                            {
                                                allInstanceCount++;
                                                allSize += size;
                                            }

                                            return ReferenceWalkerAction.Follow;
                                        }

                                        return ReferenceWalkerAction.NoFollow;
                                    });
                                }
                            }

                            // Sizes applied from the cache are kept. Only missing sizes are
                            // computed and stored, so each hash is added to the cache once.
                            if (!instancesSet.DuplicatedSize.HasValue)
                            {
                                instancesSet.DuplicatedSize = new ExtendedSize(setInstanceCount, setSize);
                                this.knownSizes.Add(instancesSet.SetHash, instancesSet.DuplicatedSize.Value);
                            }
                        }

                        // On cancellation the partial type and overall totals are not stored. Set
                        // sizes already completed stay cached.
                        if (this.OpToken.IsCancelled)
                            break;

                        Hash128 typeHash = typeHashBuilder.GetHash128Code();
                        allHashBuilder.Append(typeHash.Value1);
                        allHashBuilder.Append(typeHash.Value2);

                        if (!data.DuplicatesSize.HasValue)
                        {
                            data.DuplicatesSize = new ExtendedSize(typeInstanceCount, typeSize);
                            this.knownSizes.Add(typeHash, data.DuplicatesSize.Value);
                        }
                    }
                }

                // The overall size is stored only after every type has been measured.
                if (!this.OpToken.IsCancelled)
                {
                    Hash128 allHash = allHashBuilder.GetHash128Code();
                    summary.DuplicatedSize = new ExtendedSize(allInstanceCount, allSize);
                    this.knownSizes.Add(allHash, summary.DuplicatedSize.Value);
                }
            }

            // True when some sizes were not cached, which tells Analyse to save the grown cache.
            return !sizesKnown;
        }

        /// <summary>
        /// Brings duplicateInstancesSets in line with duplicateSets. Objects are created for new
        /// sets and rebuilt for sets whose held status differs from their current object, and a
        /// rebuilt set's old object is dropped from the direct duplicate data. A member is kept
        /// only when its runtime passes the comparison's execution context filter and the matching
        /// issue id is not ignored for it. Returns true when an old object was removed from issue
        /// data.
        /// </summary>
        private bool UpdateDuplicateInstancesSets()
        {
            ProfilerComparison ownerComparison = this.Comparison;
            ProfiledProcess process = this.Process;

            ManagedExecutionContextFilter prevFilter = ownerComparison.ExecutionContextFilter;

            // Growing keeps the existing objects. New slots are null and get built in the loop.
            Array.Resize(ref this.duplicateInstancesSets, this.duplicateSets.Count);

            HashBuilder duplicatedButNotHeldHash = new HashBuilder(HashSeed);
            bool setsRemoved = false;

            for (int i = 0; i < this.duplicateSets.Count; i++)
            {
                if (this.OpToken.IsCancelled)
                    break;

                DuplicateSetData entry = this.duplicateSets[i];
                DuplicateInstancesSet holder = this.duplicateInstancesSets[i];
                // Held status is compared, not the holder's identity, so a set that moves from one
                // holder to another keeps its object.
                bool hasNewHolder = entry.IndexFullyHeldBy >= 0;

                bool holderSet = holder != null ? holder.FullyHeldBy != null : false;

                if (holder == null || hasNewHolder != holderSet)
                {
                    // The type comes from the first member, whether or not that member passes the
                    // execution context filter.
                    ManagedType type = null;

                    List<TypeInstanceId> instances = new List<TypeInstanceId>(entry.Instances.Length);

                    bool fullyHeld = entry.IndexFullyHeldBy >= 0;

                    // Set hash: tag 2, the set index and every kept member id. It changes whenever
                    // filtering or ignoring changes the members, and it is the key of the set's
                    // cached size.
                    duplicatedButNotHeldHash.Clear();
                    duplicatedButNotHeldHash.Append(2);
                    duplicatedButNotHeldHash.Append(i);

                    int newInstanceCount = 0;

                    foreach (TypeInstanceId instanceId in entry.Instances)
                    {
                        this.CheckCancelled();

                        TypeInstanceAccessor instance = this.GetTypeInstanceAccessor(instanceId);

                        RuntimeType runtimeType = process.GetRuntimeType(instance.TypeId);

                        if (type == null)
                            type = runtimeType.ManagedType;

                        // Excluded members drop out of the published object only; the stored set
                        // in duplicateSets keeps them.
                        if (prevFilter.IsIncluded(runtimeType.Runtime))
                        {
                            if (instance.IsNew)
                                newInstanceCount++;

                            // Held sets are checked against the held issue id and direct sets
                            // against the direct one, so ignoring an instance for one kind does
                            // not hide it in the other.
                            if( !fullyHeld && !IsIssueIgnored( InstanceIssueIds.DuplicateInstance, instanceId ) ||
                                fullyHeld && !IsIssueIgnored( InstanceIssueIds.IndirectDuplicateInstance, instanceId ) )
                            {
                                instances.Add(instanceId);
                                duplicatedButNotHeldHash.Append(instanceId.ToValue());
                            }
                        }
                    }

                    // The replaced object is taken out of its type's direct duplicate data. That
                    // data is removed altogether once it has no instances left.
                    if (holder != null)
                    {
                        DuplicateInstancesIssueData data = (DuplicateInstancesIssueData)this.Result.FindIssueData(InstanceIssueIds.DuplicateInstance, type);
                        if (data != null)
                        {
                            using (this.Result.BeginMerging())
                            {
                                if (data.RemoveSet(holder))
                                {
                                    if (data.InstanceCount == 0)
                                        this.Result.RemoveIssueData(InstanceIssueIds.DuplicateInstance, type);

                                    setsRemoved = true;
                                }
                            }
                        }
                    }

                    TypeInstanceId[] setInstances;
                    // Equal counts mean no member was filtered out, so the stored array is shared
                    // rather than copied.
                    if (instances.Count == entry.Instances.Length)
                    {
                        // No change, use same instances as before
                        setInstances = entry.Instances;
                    }
                    else
                    {
                        setInstances = instances.ToArray();
                    }

                    // Storing index i lets LoadIssueData put the object back into its slot after a
                    // resume.
                    holder = new DuplicateInstancesSet(type, setInstances, newInstanceCount,
                        duplicatedButNotHeldHash.GetHash128Code(), i, this.setsOwner);
                    this.duplicateInstancesSets[i] = holder;
                }
            }

            return setsRemoved;
        }

        /// <summary>
        /// Publishes without returning the touched data. The result says whether any issue data
        /// changed.
        /// </summary>
        private bool UpdateIssueData()
        {
            IEnumerable<DuplicateInstancesIssueData> duplicatesData;
            IEnumerable<DuplicateInstancesIssueData> heldDuplicatesData;
            return this.UpdateIssueData(out duplicatesData, out heldDuplicatesData);
        }

        /// <summary>
        /// Refreshes the set objects, then adds each set with more than one kept member to its
        /// type's direct or held issue data; in OnlyNew mode a set also needs a new instance. Sets
        /// already present are not added again. The returned collections hold only the data touched
        /// in this call, keyed by type and held flag. Also rewrites both summaries' set counts, and
        /// returns true when any set was added or removed.
        /// </summary>
        private bool UpdateIssueData(out IEnumerable<DuplicateInstancesIssueData> duplicatesData, out IEnumerable<DuplicateInstancesIssueData> heldDuplicatesData)
        {
            bool changed = this.UpdateDuplicateInstancesSets();

            Dictionary<IssueDataKey, DuplicateInstancesIssueData> duplicatesByType = new Dictionary<IssueDataKey, DuplicateInstancesIssueData>();
            Dictionary<IssueDataKey, DuplicateInstancesIssueData> heldDuplicatesByType = new Dictionary<IssueDataKey, DuplicateInstancesIssueData>();

            if (!this.OpToken.IsCancelled)
            {
                int setCount = 0;
                int heldSetCount = 0;
                bool newOnly = this.Analyser.OnlyNew;

                for (int i = 0; i < this.duplicateSets.Count; i++)
                {
                    if (this.OpToken.IsCancelled)
                        break;

                    DuplicateSetData entry = this.duplicateSets[i];
                    DuplicateInstancesSet instancesSet = this.duplicateInstancesSets[i];

                    if (entry.IndexFullyHeldBy >= 0)
                    {
                        // Links the object to the object of its top holder. IndexFullyHeldBy
                        // already points at the top of the chain after GatherOwners.
                        instancesSet.FullyHeldBy = this.duplicateInstancesSets[entry.IndexFullyHeldBy];
                    }

                    ManagedType type = instancesSet.Type;

                    if (instancesSet.FullyHeldBy != null)
                    {
                        // Held sets of a single kept member, or without new instances in OnlyNew
                        // mode, are left out of the held data.
                        if (instancesSet.Instances.Count > 1 && (!newOnly || instancesSet.NewInstancesCount > 0))
                        {
                            DuplicateInstancesIssueData data = (DuplicateInstancesIssueData)this.Result.FindIssueData(InstanceIssueIds.IndirectDuplicateInstance, type);
                            if (data == null)
                            {
                                data = new DuplicateInstancesIssueData(type, this.heldDuplicatesSummary);
                                this.Result.AddIssueData(InstanceIssueIds.IndirectDuplicateInstance, data);
                            }

                            using (this.Result.BeginMerging())
                            {
                                // The summary is set on every add, so all data of this kind share
                                // the one summary whose set count is written below.
                                data.Summary = this.heldDuplicatesSummary;
                                if (data.AddSet(instancesSet))
                                    changed = true;
                            }

                            heldSetCount++;
                            heldDuplicatesByType[new IssueDataKey(type, true)] = data;
                        }
                    }
                    else
                    {
                        DuplicateInstancesIssueData data = (DuplicateInstancesIssueData)this.Result.FindIssueData(InstanceIssueIds.DuplicateInstance, type);
                        if (instancesSet.Instances.Count > 1)
                        {
                            if (!newOnly || instancesSet.NewInstancesCount > 0)
                            {
                                if (data == null)
                                {
                                    data = new DuplicateInstancesIssueData(type, this.duplicatesSummary);
                                    this.Result.AddIssueData(InstanceIssueIds.DuplicateInstance, data);
                                }

                                using (this.Result.BeginMerging())
                                {
                                    data.Summary = this.duplicatesSummary;
                                    if (data.AddSet(instancesSet))
                                        changed = true;
                                }

                                setCount++;
                                duplicatesByType[new IssueDataKey(type, false)] = data;
                            }
                        }
                    }
                }

                // The counts include every eligible set, not just newly added ones, so they
                // describe the whole current result.
                this.duplicatesSummary.SetCount = setCount;
                this.heldDuplicatesSummary.SetCount = heldSetCount;
            }

            duplicatesData = duplicatesByType.Values;
            heldDuplicatesData = heldDuplicatesByType.Values;
            return changed;
        }

        /// <summary>
        /// Replaces the possible-duplicate issues with one issue per managed type, counting the
        /// leftover candidate groups of more than one member and their members. In OnlyNew mode a
        /// group counts only if some member is new, and the type is read from that member.
        /// Otherwise the first member gives the type.
        /// </summary>
        private void CreatePotentialDuplicatesIssueData()
        {
            // Earlier entries are invalidated first, so types whose groups are gone drop out of
            // the result.
            this.Result.InvalidateIssueData(TypeIssueIds.PotentialDuplicateInstance);

            Dictionary<ManagedType, DuplicatesSummary> sets = new Dictionary<ManagedType, DuplicatesSummary>();
            bool fastMode = this.Analyser.OnlyNew;

            // Find unique duplicate types with new instances
            foreach (TypeInstanceId[] group in this.hashLookup)
            {
                if (group.Length > 1)
                {
                    bool hasNewInstances = false;
                    TypeInstanceAccessor instance = default(TypeInstanceAccessor);

                    // The fast mode stops at the first new member; when none is new, the group is
                    // skipped.
                    if (fastMode)
                    {
                        for (int idx = 0; idx < group.Length; idx++)
                        {
                            instance = this.Comparison.GetTypeInstanceAccessor(group[idx]);
                            if (instance.IsNew)
                            {
                                hasNewInstances = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        instance = this.GetTypeInstanceAccessor(group[0]);
                        hasNewInstances = true;
                    }

                    if (hasNewInstances)
                    {
                        ManagedType type = this.Process.GetManagedType(instance.TypeId);

                        DuplicatesSummary summary;
                        if (!sets.TryGetValue(type, out summary))
                        {
                            summary = new DuplicatesSummary(false);
                            sets.Add(type, summary);
                        }

                        // For example, two groups of 3 and 4 instances of one type give SetCount 2
                        // and InstanceCount 7.
                        summary.SetCount++;
                        summary.InstanceCount += group.Length;
                    }
                }
            }

            foreach (KeyValuePair<ManagedType, DuplicatesSummary> type in sets)
            {
                this.Result.AddIssue(TypeIssueIds.PotentialDuplicateInstance, type.Key, (CombinedIssueSource)null,
                    new IssueLink[] { new PotentialDuplicateIssueLink(type.Key) },
                    1, (object)type.Value);
            }
        }

        /// <summary>
        /// Puts the set objects already held by issue data for this issue id back into their slots,
        /// using each set's stored index. duplicateInstancesSets must already be sized to the set
        /// count. Returns the summary of the first data found, or a new non-trivial summary when
        /// there is none.
        /// </summary>
        private DuplicatesSummary LoadIssueData(AnalysisIssueId issueId)
        {
            DuplicatesSummary summary = null;
            foreach (DuplicateInstancesIssueData data in this.Result.FetchAllIssueData(issueId))
            {
                if (summary == null)
                    summary = data.Summary;

                foreach (DuplicateInstancesSet set in data.DuplicateSets)
                {
                    int idx = set.Index;
                    this.duplicateInstancesSets[idx] = set;
                }
            }

            if (summary == null)
                summary = new DuplicatesSummary(false);

            return summary;
        }

        /// <summary>
        /// Runs one round at the given depth. Each candidate group is hashed into its own map,
        /// qualifying hash groups become sets, and deferred groups are settled in a last pass in
        /// every phase but Trivial. The leftovers become the next hashLookup. Issue data is
        /// published after each pass, and the first publish in the run calls OnProgress(true).
        /// Returns true when any group produced at least one hash.
        /// </summary>
        private bool ProcessGroups(DuplicatePhase phase, int depth, ref bool issueDataCreated)
        {
            if (phase == DuplicatePhase.None)
                return false;

            // Every phase except plain Trivial defers deep groups, including TrivialFiltered.
            Dictionary<Hash128, HashGroup> deferredMap = phase != DuplicatePhase.Trivial ? new Dictionary<Hash128, HashGroup>() : null;
            bool anyFound = false;

            for (int i = 0; i < this.hashLookup.Length; i++)
            {
                // A fresh map per group means every set comes from members of a single candidate
                // group.
                Dictionary<Hash128, HashGroup> map = new Dictionary<Hash128, HashGroup>();
                bool filtered = (phase & DuplicatePhase.Filtered) != 0;

                // False means cancellation or a member type outside the filter, and the whole
                // group then stays unchanged for the next round.
                if (this.HashInstances(this.hashLookup[i], depth, filtered, map))
                {
                    if (map.Count > 0)
                    {
                        anyFound = true;
                        this.CreateDuplicateSets(map, depth, false, filtered, deferredMap);
                    }
                }
                else
                {
                    // The original array is kept as is, including members that may already have
                    // left the candidate map.
                    this.remainingGroups.Add(this.hashLookup[i]);
                }
            }

            if (this.UpdateIssueData())
            {
                this.Analyser.OnProgress(!issueDataCreated);
                issueDataCreated = true;
            }

            if (phase != DuplicatePhase.Trivial)
            {
                bool filteredTypes = (phase & DuplicatePhase.Filtered) != 0;
                // Last pass: deferred groups get their deep walk here and cannot be deferred
                // again.
                this.CreateDuplicateSets(deferredMap, depth, true, filteredTypes, null);

                if (this.UpdateIssueData())
                {
                    this.Analyser.OnProgress(!issueDataCreated);
                    issueDataCreated = true;
                }
            }

            // Everything regrouped or kept in this round forms the next round; the list itself is
            // reused.
            this.hashLookup = this.remainingGroups.ToArray();
            this.remainingGroups.Clear();

            return anyFound;
        }

        /// <summary>
        /// Picks a round's phase from the configured level. All and Filtered always run as
        /// themselves. Trivial runs only in the first round of a fresh trivial state, with depth 1
        /// and no trivial depth saved, and gives None afterwards, for example at depth 2.
        /// TrivialFiltered runs trivially in that first round and as Filtered in every later round.
        /// </summary>
        DuplicatePhase GetPhaseAnalysisLevel(int minInstanceDepth, int trivialDepth)
        {
            DuplicatePhase analyzeLevel = DuplicatePhase.None;

            switch( this.duplicateAnalysisLevel )
            {
                case DuplicatePhase.All:
                    analyzeLevel = DuplicatePhase.All;
                    break;

                case DuplicatePhase.Filtered:
                    analyzeLevel = DuplicatePhase.Filtered;
                    break;

                case DuplicatePhase.Trivial:
                    if( minInstanceDepth <= 1 && trivialDepth < 1 )
                    {
                        analyzeLevel = DuplicatePhase.Trivial;
                    }
                    break;

                case DuplicatePhase.TrivialFiltered:
                    if( minInstanceDepth <= 1 && trivialDepth < 1 )
                    {
                        analyzeLevel = DuplicatePhase.TrivialFiltered;
                    }
                    else
                    {
                        analyzeLevel = DuplicatePhase.Filtered;
                    }
                    break;
            }
            return analyzeLevel;
        }

        /// <summary>
        /// Recomputes the set, type and overall hashes exactly as CalculateDuplicateSizes does and
        /// applies every cached size it finds. Sizes with no cache entry are set to null, which
        /// makes CalculateDuplicateSizes measure them. The summary gets its size and set count only
        /// when the overall hash is cached, and the return value reports that.
        /// </summary>
        private bool ApplyKnownSizes(DuplicatesSummary summary, DuplicateInstancesIssueData[] issueData)
        {
            HashBuilder allHashBuilder = new HashBuilder(HashSeed);
            HashBuilder typeHashBuilder = new HashBuilder(HashSeed);
            allHashBuilder.Append(0);
            int setCount = 0;

            foreach (DuplicateInstancesIssueData data in issueData)
            {
                // Counts every set of the given data for the summary's set count.
                setCount += data.DuplicateSets.Count;

                typeHashBuilder.Clear();
                typeHashBuilder.Append(1);

                foreach (DuplicateInstancesSet instancesSet in data.DuplicateSets)
                {
                    Hash128 setHash = instancesSet.SetHash;
                    typeHashBuilder.Append(setHash.Value1);
                    typeHashBuilder.Append(setHash.Value2);

                    ExtendedSize setSize;
                    if (this.knownSizes.TryGetValue(setHash, out setSize))
                        instancesSet.DuplicatedSize = setSize;
                    else
                        instancesSet.DuplicatedSize = null;
                }

                Hash128 typeHash = typeHashBuilder.GetHash128Code();

                ExtendedSize typeSize;
                if (this.knownSizes.TryGetValue(typeHash, out typeSize))
                    data.DuplicatesSize = typeSize;
                else
                    data.DuplicatesSize = null;

                allHashBuilder.Append(typeHash.Value1);
                allHashBuilder.Append(typeHash.Value2);
            }

            Hash128 allHash = allHashBuilder.GetHash128Code();

            ExtendedSize allSize;
            bool sizesKnown = this.knownSizes.TryGetValue(allHash, out allSize);
            if (sizesKnown)
            {
                summary.DuplicatedSize = allSize;
                summary.SetCount = setCount;
            }

            return sizesKnown;
        }

        /// <summary>
        /// Hashes each reachable member of a candidate group by the shape of its reference graph up
        /// to depth and buckets equal hashes in map. Inside the depth each reference adds a tag,
        /// its reference index and an identity: tag 0 with the target's set index, 1 with its group
        /// index, 2 with its raw id, or 3 with the visit order of a target reached before. A 4
        /// marks each level after the first. References past the depth go into a separate deep hash
        /// by raw target id. Returns false, with map partly filled, on cancellation or a member
        /// type outside the filter.
        /// </summary>
        private bool HashInstances(TypeInstanceId[] group, int depth, bool filtered, Dictionary<Hash128, HashGroup> map)
        {
            HashBuilder hashBuilder = this.duplicatesHashBuilder;
            HashBuilder deepHashBuilder = this.deepReferencesHashBuilder;
            InstanceDictionary<int> instanceGroups = this.pendingInstanceGroups;
            InstanceDictionary<int> setIndices = this.duplicateSetIndexByInstance;

            int? groupIndex = null;

            for (int i = 0; i < group.Length; i++)
            {
                TypeInstanceId instanceId = group[i];
                uint instanceValue = instanceId.ToValue();

                this.CheckCancelled();
                if (this.OpToken.IsCancelled)
                    return false;

                // Members with a zero id value are skipped, as are unreachable instances, so
                // neither joins any hash group.
                if (instanceValue != 0)
                {
                    TypeInstanceAccessor instance = this.GetTypeInstanceAccessor(instanceId);
                    if (instance.IsReachable)
                    {
                        hashBuilder.Clear();
                        deepHashBuilder.Clear();

                        if (filtered && !this.duplicateTypeIds.Contains(instance.TypeId))
                            return false;

                        // The first hashed member's group index stands for the whole group, since
                        // LoadState and RegroupInstances give all members of a group the same
                        // index.
                        if (!groupIndex.HasValue)
                            groupIndex = instanceGroups[instanceId];

                        // Header: tag 1, a 0 and the group index, so members of different groups
                        // can never share a hash.
                        hashBuilder.Append(1);
                        hashBuilder.Append(0);
                        hashBuilder.Append(groupIndex.Value);

                        int currentLevel = 0;
                        bool hasDeepReferences = false;

                        this.VisitReferences(group[i], int.MaxValue, (reference, visitedIndex, hasVisited, level) =>
                        {
                            // level is the distance of the referencing instance from the root.
                            // Depth 1 hashes only the root's own references. Depth 2 also hashes
                            // the references of the root's direct targets, and references from the
                            // third level on go to the deep hash.
                            if (level < depth)
                            {
                                if (currentLevel != level)
                                {
                                    currentLevel = level;
                                    hashBuilder.Append(4);
                                }

                                // A repeated target is identified by when it was first reached.
                                // Two members with the same cycle or the same shared child
                                // therefore produce the same tokens.
                                if (hasVisited)
                                {
                                    hashBuilder.Append(3);
                                    hashBuilder.Append(reference.Index);
                                    hashBuilder.Append(visitedIndex);
                                    return ReferenceWalkerAction.NoFollow;
                                }

                                int setIndex;
                                // Targets in a set hash by set index and are still followed. Two
                                // members that point at different but duplicate objects can
                                // therefore match.
                                if (setIndices.TryGetValue(reference.TargetInstanceId, out setIndex))
                                {
                                    hashBuilder.Append(0);
                                    hashBuilder.Append(reference.Index);
                                    hashBuilder.Append(setIndex);
                                    return ReferenceWalkerAction.Follow;
                                }

                                int targetGroupIndex;
                                // A candidate target hashes by its group index. If that group is
                                // split later, the hashes of the instances pointing into it change
                                // as well.
                                if (instanceGroups.TryGetValue(reference.TargetInstanceId, out targetGroupIndex))
                                {
                                    hashBuilder.Append(1);
                                    hashBuilder.Append(reference.Index);
                                    hashBuilder.Append(targetGroupIndex);
                                }
                                else
                                {
                                    // Any other target must be the very same instance in every
                                    // member, since its raw id is hashed.
                                    hashBuilder.Append(2);
                                    hashBuilder.Append(reference.Index);
                                    hashBuilder.Append(reference.TargetInstanceId.ToValue());
                                }

                                return ReferenceWalkerAction.Follow;
                            }

                            // Beyond the depth the target is recorded by id and not followed. The
                            // walk therefore covers at most depth + 1 levels of instances,
                            // counting the root.
                            hasDeepReferences = true;
                            deepHashBuilder.Append(reference.Index);
                            deepHashBuilder.Append(reference.TargetInstanceId.ToValue());
                            return ReferenceWalkerAction.NoFollow;
                        });

                        Hash128 hash = hashBuilder.GetHash128Code();

                        HashGroup hashGroup;
                        map.TryGetValue(hash, out hashGroup);
                        if (hashGroup == null)
                        {
                            hashGroup = new HashGroup
                            {
                                DeepHash = deepHashBuilder.GetHash128Code(),
                                IsUnique = true,
                                HasDeepReferences = hasDeepReferences
                            };
                            map.Add(hash, hashGroup);
                        }
                        else
                        {
                            // A group stays unique only while every member's deep hash equals that
                            // of its first member. One mismatch clears the flag for good.
                            if (hashGroup.IsUnique)
                                hashGroup.IsUnique = deepHashBuilder.GetHash128Code() == hashGroup.DeepHash;

                            if (hasDeepReferences)
                                hashGroup.HasDeepReferences = true;
                        }

                        hashGroup.Instances.Add(instanceId);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the working state from comparison.DuplicatesState. Pending groups get fresh
        /// indices in pendingInstanceGroups, set members are mapped to their set index, and the set
        /// object array is resized and refilled from existing issue data. The walk buffers are
        /// created once and kept; the two instance maps are recreated on every load.
        /// </summary>
        private void LoadState()
        {
            ProfilerComparison comparison = this.Comparison;

            this.state = comparison.DuplicatesState;
            this.hashLookup = this.state.GetPendingGroups();
            this.duplicateSets = new List<DuplicateSetData>(this.state.GetDuplicateSets());
            this.knownSizes = new Dictionary<Hash128, ExtendedSize>(this.state.GetKnownSizes());

            // Created only on the first load and reused by every later walk, since VisitReferences
            // clears them itself.
            if (this.visitedInstances == null)
                this.visitedInstances = comparison.CreateInstanceDictionary<int>();

            if (this.nextLevelInstances == null)
                this.nextLevelInstances = new List<TypeInstanceId>();

            if (this.currentLevelInstances == null)
                this.currentLevelInstances = new List<TypeInstanceId>();

            // Both maps are rebuilt from scratch, so nothing from an earlier load survives in
            // them.
            this.pendingInstanceGroups = comparison.CreateInstanceDictionary<int>();
            this.duplicateSetIndexByInstance = comparison.CreateInstanceDictionary<int>();

            bool hasUnreachableInstances = comparison.HasUnreachableInstances;

            for (int i = 0; i < this.hashLookup.Length; i++)
            {
                TypeInstanceId[] group = this.hashLookup[i];
                int groupIndex = this.groupCount++;

                foreach (TypeInstanceId instanceId in group)
                {
                    // Unreachable members are left out of the candidate map, and the per-instance
                    // check runs only when the comparison has any unreachable instances.
                    if (hasUnreachableInstances)
                    {
                        TypeInstanceAccessor instance = this.GetTypeInstanceAccessor(instanceId);
                        if (!instance.IsReachable)
                            continue;
                    }

                    this.pendingInstanceGroups[instanceId] = groupIndex;
                }
            }

            for (int i = 0; i < this.duplicateSets.Count; i++)
            {
                foreach (TypeInstanceId instanceId in this.duplicateSets[i].Instances)
                {
                    this.duplicateSetIndexByInstance[instanceId] = i;
                }
            }

            // Must come before LoadIssueData, which writes restored objects into this array by
            // index.
            Array.Resize(ref this.duplicateInstancesSets, this.duplicateSets.Count);

            this.duplicatesSummary = this.LoadIssueData(InstanceIssueIds.DuplicateInstance);
            this.heldDuplicatesSummary = this.LoadIssueData(InstanceIssueIds.IndirectDuplicateInstance);
        }

        /// <summary>
        /// Updates the status line when the depth changes or more than 0.2 seconds have passed
        /// since the last update. Called 1,000 times within one second at one depth, it writes at
        /// most about five times. The counts shown are the instances already in sets and the
        /// candidates left.
        /// </summary>
        private void ReportDepthProgress(int depth)
        {
            if (this.lastReportedDepth != depth || DateTime.UtcNow - this.lastStatusTime > UpdateInterval)
            {
                this.lastReportedDepth = depth;
                this.lastStatusTime = DateTime.UtcNow;

                string format = this.duplicateAnalysisLevel == DuplicatePhase.Trivial
                    ? "Trivial duplicate instances at depth {0}: {1:N0} duplicates found, {2:N0} possible duplicates left."
                    : "Duplicate instances at depth {0}: {1:N0} duplicates found, {2:N0} possible duplicates left.";
                string status = String.Format(CultureInfo.CurrentCulture, format,
                    depth, this.duplicateSetIndexByInstance.Count, this.pendingInstanceGroups.Count);
                this.SetStatusText(status, true);
            }
        }

        private void ReportTypeProgress(ManagedType type)
        {
            string status = String.Format(CultureInfo.CurrentCulture, "Calculating additional duplicate bytes for type {0}.", type);
            this.SetStatusText(status, true);
        }

        /// <summary>
        /// Replaces a set's holder with the top of its holder chain. For example, if set 3 is held
        /// by 5, 5 by 8, and 8 by none, set 3 ends up held by 8. A set at -1 is left as it is.
        /// </summary>
        private void ResolveFullyHeldBy(DuplicateSetData set)
        {
            int holderIndex = set.IndexFullyHeldBy;
            if (holderIndex != -1)
            {
                while (true)
                {
                    DuplicateSetData holder = this.duplicateSets[holderIndex];
                    if (holder.IndexFullyHeldBy == -1)
                        break;

                    holderIndex = holder.IndexFullyHeldBy;
                }

                set.IndexFullyHeldBy = holderIndex;
            }
        }

        /// <summary>
        /// Finds, for each set, a set that holds all of its members. InstanceHoldersMap, with
        /// GetDuplicateSetIndex as selector, gives each instance the set indices of its holders,
        /// with -1 for holders in no set, and these are intersected across the members. The first
        /// common holder other than the set, followed to the top of its chain, becomes
        /// IndexFullyHeldBy unless that top is the set itself. A final pass resolves every chain.
        /// </summary>
        private void GatherOwners()
        {
            InstanceHoldersMap<int> holdersMap = new InstanceHoldersMap<int>(this.Comparison, this.OpToken, new HolderIndexSelector<int>(this.GetDuplicateSetIndex));
            holdersMap.Build();

            IndexSet<int> commonHolders = new IndexSet<int>();

            for (int i = 0; i < this.duplicateSets.Count; i++)
            {
                bool holdersInitialized = false;
                DuplicateSetData entry = this.duplicateSets[i];

                // Members with no entry in the map are skipped and do not narrow the intersection.
                foreach (TypeInstanceId instanceId in entry.Instances)
                {
                    IndexSet<int> holders;
                    if (holdersMap.TryGetHolders(instanceId, out holders))
                    {
                        if (!holdersInitialized)
                        {
                            commonHolders.CopyFrom(holders);
                            // -1 only needs removing from the first copy, since later
                            // intersections cannot bring it back.
                            commonHolders.Remove(-1);
                            holdersInitialized = true;
                        }
                        else
                        {
                            commonHolders.IntersectWith(holders);
                        }

                        // The loop stops early once no common holder is left, because more
                        // members can only narrow it further.
                        if (commonHolders.Count == 0)
                            break;
                    }
                }

                // Sets with no member in the map, or with no common holder, keep their current
                // IndexFullyHeldBy.
                if (holdersInitialized && commonHolders.Count > 0)
                {
                    foreach (int holderIndex in commonHolders)
                    {
                        // A set is never its own holder. The first other common holder is chosen,
                        // and its holder chain is followed to the top holder. A holder whose chain
                        // leads back to this set is skipped.
                        if (holderIndex != i)
                        {
                            // The chain is followed at once, so the check below catches a holder
                            // that leads back to this set.
                            int rootIndex = holderIndex;
                            while (this.duplicateSets[rootIndex].IndexFullyHeldBy != -1)
                                rootIndex = this.duplicateSets[rootIndex].IndexFullyHeldBy;

                            if (rootIndex != i)
                            {
                                entry.IndexFullyHeldBy = rootIndex;
                                break;
                            }
                        }
                    }
                }

                commonHolders.Clear();
            }

            // Holders assigned early in the loop may have gained their own holders later in it, so
            // the chains are resolved once every set is done.
            for (int i = 0; i < this.duplicateSets.Count; i++)
            {
                this.ResolveFullyHeldBy(this.duplicateSets[i]);
            }
        }

        /// <summary>
        /// Breadth-first walk from instanceId that calls visitor for each non-empty reference. The
        /// visitor gets the reference, the target's discovery index, whether the target was reached
        /// before, and the level of the referencing instance. Stop ends the walk at once, NoFollow
        /// keeps a target from being expanded, and maxDepth caps the levels expanded, with 0
        /// registering only the root. The visited map and level lists are shared fields, so walks
        /// must not nest.
        /// </summary>
        private void VisitReferences(TypeInstanceId instanceId, int maxDepth, InstanceVisitor visitor)
        {
            InstanceDictionary<int> visited = this.visitedInstances;
            ProfilerComparison comparison = this.Comparison;
            ProfiledProcess process = this.Process;

            visited.Clear();
            this.currentLevelInstances.Clear();
            this.nextLevelInstances.Clear();

            int nextVisitedIndex = 0;
            // The root gets discovery index 0; its own references are visited at level 0.
            visited.Add(instanceId, nextVisitedIndex++);
            this.currentLevelInstances.Add(instanceId);

            if (maxDepth == 0)
                return;

            int level = 0;
            while (this.currentLevelInstances.Count > 0)
            {
                for (int i = 0; i < this.currentLevelInstances.Count; i++)
                {
                    this.CheckCancelled();

                    TypeInstanceId currentId = this.currentLevelInstances[i];
                    TypeInstanceAccessor instance = this.GetTypeInstanceAccessor(currentId);
                    RuntimeType runtimeType = process.GetRuntimeType(instance.TypeId);

                    // A GC handle pseudo instance is treated as referencing its target with
                    // reference index 0, before its regular references.
                    if (runtimeType != null && runtimeType.IsGCHandlePseudoType)
                    {
                        TypeInstanceId targetId = comparison.GetGCHandleTarget(currentId);
                        if (targetId != TypeInstanceId.Empty)
                        {
                            if (!this.VisitReference(new RelatedReference(0, targetId), level, visitor, ref nextVisitedIndex))
                                return;
                        }
                    }

                    this.referencesEnumerator.IterateReachable(currentId);
                    while (this.referencesEnumerator.MoveNext())
                    {
                        RelatedReference reference = this.referencesEnumerator.Current;
                        if (reference.TargetInstanceId != TypeInstanceId.Empty)
                        {
                            if (!this.VisitReference(reference, level, visitor, ref nextVisitedIndex))
                                return;
                        }
                    }
                }

                this.currentLevelInstances.Clear();
                level++;

                // The walk stops after maxDepth levels or when no target was followed. Otherwise
                // the filled next list becomes current, and the emptied current list is reused as
                // next.
                if (level >= maxDepth || this.nextLevelInstances.Count == 0)
                    return;

                List<TypeInstanceId> swap = this.nextLevelInstances;
                this.nextLevelInstances = this.currentLevelInstances;
                this.currentLevelInstances = swap;
            }
        }

        /// <summary>
        /// Calls the visitor for one reference and gives a target seen for the first time the next
        /// discovery index. A repeated target is never queued again, so only a Stop answer matters
        /// for it. Returns false to end the walk.
        /// </summary>
        private bool VisitReference(RelatedReference reference, int level, InstanceVisitor visitor, ref int nextVisitedIndex)
        {
            TypeInstanceId targetId = reference.TargetInstanceId;

            int visitedIndex;
            if (this.visitedInstances.TryGetValue(targetId, out visitedIndex))
            {
                return visitor(reference, visitedIndex, true, level) != ReferenceWalkerAction.Stop;
            }

            // Indices grow in discovery order across levels; for example, the root's three direct
            // targets get 1, 2 and 3.
            visitedIndex = nextVisitedIndex++;
            this.visitedInstances.Add(targetId, visitedIndex);

            switch (visitor(reference, visitedIndex, false, level))
            {
                case ReferenceWalkerAction.Follow:
                    this.nextLevelInstances.Add(targetId);
                    break;

                case ReferenceWalkerAction.Stop:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Selector for InstanceHoldersMap: returns the set index of the instance, or -1 when it
        /// belongs to no set. isRoot is not used.
        /// </summary>
        private int GetDuplicateSetIndex(TypeInstanceId instanceId, bool isRoot)
        {
            int setIndex;
            if (this.duplicateSetIndexByInstance.TryGetValue(instanceId, out setIndex))
                return setIndex;

            return -1;
        }

        /// <summary>
        /// Dictionary key for the issue data touched in UpdateIssueData. Types are compared by
        /// reference, and the held and direct data of one type stay apart.
        /// </summary>
        private struct IssueDataKey : IEquatable<IssueDataKey>
        {
            internal readonly bool IsHeld;
            internal readonly ManagedType Type;

            internal IssueDataKey(ManagedType type, bool isHeld)
            {
                this.Type = type;
                this.IsHeld = isHeld;
            }

            public bool Equals(IssueDataKey other)
            {
                return (object)other.Type == (object)this.Type && other.IsHeld == this.IsHeld;
            }

            public override bool Equals(object obj)
            {
                return obj is IssueDataKey && this.Equals((IssueDataKey)obj);
            }

            public override int GetHashCode()
            {
                // Equal keys always produce equal hashes; the bool only shifts the type's hash by
                // 0 or 1.
                return this.Type.GetHashCode() + this.IsHeld.GetHashCode();
            }
        }

        /// <summary>
        /// Data for type and filter level texts. IsSetFilter marks a filter on a single set, and
        /// DuplicatedSize is null while sizes are not yet known.
        /// </summary>
        private class DuplicatesFilterData
        {
            internal ExtendedSize? DuplicatedSize;
            internal int InstanceCount;
            internal bool IsSetFilter;
            internal bool TrivialOnly;

            public DuplicatesFilterData()
            {
            }
        }

        /// <summary>
        /// Totals shared by one issue kind. DuplicatedSize stays null until CalculateDuplicateSizes
        /// or ApplyKnownSizes fills it, and the texts treat null as analysis still in progress.
        /// </summary>
        private class DuplicatesSummary
        {
            private int instanceCount;
            private int setCount;
            private bool trivialOnly;
            private ExtendedSize? duplicatedSize;

            internal DuplicatesSummary(bool trivialOnly)
            {
                this.trivialOnly = trivialOnly;
            }

            public ExtendedSize? DuplicatedSize
            {
                get { return this.duplicatedSize; }
                set { this.duplicatedSize = value; }
            }

            public int InstanceCount
            {
                get { return this.instanceCount; }
                internal set { this.instanceCount = value; }
            }

            public int SetCount
            {
                get { return this.setCount; }
                internal set { this.setCount = value; }
            }

            public bool TrivialOnly
            {
                get { return this.trivialOnly; }
            }
        }

        /// <summary>
        /// Issue data for one type, holding a collection of set objects. AddSet, RemoveSet and
        /// RemoveInstances keep instanceCount equal to the sum of the sets' member counts, so it is
        /// never recounted.
        /// </summary>
        private class DuplicateInstancesIssueData : InstanceIssueData
        {
            private int instanceCount;
            private DuplicatesSummary summary;
            private ManagedType type;
            private ExtendedSize? duplicatesSize;
            private HashSet<DuplicateInstancesSet> sets = new HashSet<DuplicateInstancesSet>();

            internal DuplicateInstancesIssueData(ManagedType type, DuplicatesSummary summary)
            {
                this.type = type;
                this.summary = summary;
            }

            public ExtendedSize? DuplicatesSize
            {
                get { return this.duplicatesSize; }
                set { this.duplicatesSize = value; }
            }

            /// <summary>
            /// Yields every member of every set, each carrying a link to its own set. All members
            /// of one set share one link array.
            /// </summary>
            internal override IEnumerable<InstanceIssueItem> InstanceItems
            {
                get
                {
                    foreach (DuplicateInstancesSet set in this.sets)
                    {
                        IssueLink[] links = new IssueLink[] { new DuplicateSetIssueLink(set, false) };
                        foreach (TypeInstanceId instanceId in set.Instances)
                        {
                            yield return new InstanceIssueItem { InstanceId = instanceId, Data = null, Links = links };
                        }
                    }
                }
            }

            internal override IEnumerable<TypeInstanceId> Instances
            {
                get
                {
                    foreach (DuplicateInstancesSet set in this.sets)
                    {
                        foreach (TypeInstanceId instanceId in set.Instances)
                        {
                            yield return instanceId;
                        }
                    }
                }
            }

            internal override int InstanceCount
            {
                get { return this.instanceCount; }
            }

            internal override bool IsPartial
            {
                get { return false; }
            }

            internal ICollection<DuplicateInstancesSet> DuplicateSets
            {
                get { return this.sets; }
            }

            internal DuplicatesSummary Summary
            {
                get { return this.summary; }
                set { this.summary = value; }
            }

            internal override ManagedType Type
            {
                get { return this.type; }
            }

            /// <summary>
            /// Adding a set that is already present returns false and leaves the count alone, so
            /// UpdateIssueData can offer every set on every run.
            /// </summary>
            internal bool AddSet(DuplicateInstancesSet set)
            {
                if (this.sets.Contains(set))
                    return false;

                this.sets.Add(set);
                this.instanceCount += set.Instances.Count;
                return true;
            }

            internal override bool ContainsInstance(TypeInstanceId instanceId)
            {
                foreach (DuplicateInstancesSet set in this.sets)
                {
                    if (set.Instances.Contains(instanceId))
                        return true;
                }

                return false;
            }

            internal bool RemoveSet(DuplicateInstancesSet set)
            {
                if (this.sets.Remove(set))
                {
                    this.instanceCount -= set.Instances.Count;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Asks the predicate about each member and shrinks the set to the rest. A set that
            /// loses all its members stays in the collection with no instances.
            /// </summary>
            internal override void RemoveInstances(Predicate<InstanceIssueItem> match)
            {
                foreach (DuplicateInstancesSet set in this.sets)
                {
                    IssueLink[] links = new IssueLink[] { new DuplicateSetIssueLink(set, false) };
                    List<TypeInstanceId> remainingInstances = new List<TypeInstanceId>(set.Instances.Count);

                    foreach (TypeInstanceId instanceId in set.Instances)
                    {
                        if (!match(new InstanceIssueItem { InstanceId = instanceId, Data = null, Links = links }))
                        {
                            remainingInstances.Add(instanceId);
                        }
                    }

                    if (remainingInstances.Count < set.Instances.Count)
                    {
                        // For example, a set of 5 with 2 matched members keeps 3, and the count
                        // drops by 2.
                        this.instanceCount -= set.Instances.Count - remainingInstances.Count;
                        set.SetInstances(remainingInstances.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Direct duplicate issue in a trivial-only or full variant, which differ only in id and
        /// title. The trivial wording in texts comes from the data's TrivialOnly flag, not from the
        /// variant.
        /// </summary>
        private class DuplicateInstancesIssue : DuplicateInstancesIssueBase
        {
            internal DuplicateInstancesIssue(bool trivialOnly)
                : base(trivialOnly ? InstanceIssueIds.TrivialDuplicateInstance : InstanceIssueIds.DuplicateInstance,
                      AnalysisInfoLevel.Information, 70,
                      trivialOnly ? "Duplicate instances (trivial only)" : "Duplicate instances")
            {
            }

            /// <summary>
            /// Builds the text for each detail level from the data set by the base class: a
            /// DuplicatesSummary for Summary, DuplicatesFilterData for Type and Filter, and the set
            /// link for Instance. Without a known size the wording says the analysis is still in
            /// progress.
            /// </summary>
            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                switch (foundIssue.DetailsLevel)
                {
                    case IssueDetailsLevel.Summary:
                        {
                            DuplicatesSummary summaryData = (DuplicatesSummary)foundIssue.Data;
                            string duplicateText = GetDuplicateText(summaryData.TrivialOnly);
                            ExtendedSize? duplicatedSize = summaryData.DuplicatedSize;

                            string summaryText;
                            if (duplicatedSize.HasValue)
                            {
                                // One link means one type; the set count still picks singular or
                                // plural wording for the sets.
                                if (foundIssue.IssueLinks.Count == 1)
                                {
                                    if (summaryData.SetCount != 1)
                                        summaryText = "One type has {1} instances ({2:N0} sets, {3:N0} duplicated bytes). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the type below for more information.";
                                    else
                                        summaryText = "One type has {1} instances (1 set, {3:N0} duplicated bytes). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the type below for more information.";
                                }
                                else if (summaryData.SetCount != 1)
                                {
                                    summaryText = "{0:N0} types have {1} instances ({2:N0} sets, {3:N0} duplicated bytes). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the types below for more information.";
                                }
                                else
                                {
                                    summaryText = "{0:N0} types have {1} instances (1 set, {3:N0} duplicated bytes). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the types below for more information.";
                                }

                                // Placeholders: {0} is the type count, {1} the duplicate wording,
                                // {2} the set count and {3} the duplicated bytes.
                                return FormattedText.FromPlain(String.Format(formatProvider, summaryText, foundIssue.Count, duplicateText, summaryData.SetCount, duplicatedSize.Value.BytesCount));
                            }

                            if (foundIssue.IssueLinks.Count == 1)
                                summaryText = "One type with duplicate instances has been found (analysis in progress). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the type below for more information.";
                            else
                                summaryText = "{0:N0} types with duplicate instances have been found (analysis in progress). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the types below for more information.";

                            return FormattedText.FromPlain(String.Format(formatProvider, summaryText, foundIssue.Count, summaryData.SetCount));
                        }

                    case IssueDetailsLevel.Type:
                        {
                            DuplicatesFilterData typeData = (DuplicatesFilterData)foundIssue.Data;
                            string duplicateText = GetDuplicateText(typeData.TrivialOnly);
                            ExtendedSize? duplicatedSize = typeData.DuplicatedSize;

                            if (duplicatedSize.HasValue)
                            {
                                if (foundIssue.IssueLinks.Count == 1)
                                {
                                    return FormattedText.FromPlain(String.Format(formatProvider, "This type has one set of {0} instances, consuming up to {1:N0} additional bytes. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance set below for more information.", duplicateText, duplicatedSize.Value.BytesCount));
                                }

                                return FormattedText.FromPlain(String.Format(formatProvider, "This type has {0:N0} sets of {1} instances, consuming up to {2:N0} additional bytes. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance sets below for more information.", foundIssue.Count, duplicateText, duplicatedSize.Value.BytesCount));
                            }

                            if (foundIssue.IssueLinks.Count == 1)
                            {
                                return FormattedText.FromPlain(String.Format(formatProvider, "One set of {0} instances has been found for this type (analysis in progress). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance set below for more information.", duplicateText));
                            }

                            return FormattedText.FromPlain(String.Format(formatProvider, "{0:N0} sets of {1} instances have been found for this type (analysis in progress). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance sets below for more information.", foundIssue.Count, duplicateText));
                        }

                    case IssueDetailsLevel.Filter:
                        {
                            DuplicatesFilterData filterData = (DuplicatesFilterData)foundIssue.Data;
                            string duplicateText = GetDuplicateText(filterData.TrivialOnly);

                            if (filterData.IsSetFilter)
                            {
                                ExtendedSize? duplicatedSize = filterData.DuplicatedSize;
                                if (duplicatedSize.HasValue)
                                {
                                    return FormattedText.FromPlain(String.Format(formatProvider, "All {0:N0} instances of this filter are duplicates, consuming up to {2:N0} additional bytes.", filterData.InstanceCount, duplicateText, duplicatedSize.Value.BytesCount));
                                }

                                return FormattedText.FromPlain(String.Format(formatProvider, "All {0:N0} instances of this filter are duplicates.", filterData.InstanceCount, duplicateText));
                            }

                            // At this level Count is the number of sets and InstanceCount the
                            // number of members passing the filter.
                            if (foundIssue.Count == 1)
                            {
                                if (filterData.InstanceCount == 1)
                                {
                                    return FormattedText.FromPlain(String.Format(formatProvider, "This filter has one {1} instance. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance set below for more information.", filterData.InstanceCount, duplicateText));
                                }

                                return FormattedText.FromPlain(String.Format(formatProvider, "This filter has {0:N0} {1} instances in one set. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance set below for more information.", filterData.InstanceCount, duplicateText));
                            }

                            return FormattedText.FromPlain(String.Format(formatProvider, "This filter has {0:N0} {1} instances in {2:N0} sets. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance sets below for more information.", filterData.InstanceCount, duplicateText, foundIssue.Count));
                        }

                    case IssueDetailsLevel.Instance:
                        {
                            if (foundIssue.IssueLinks.Count == 1)
                            {
                                // Only a single DuplicateSetIssueLink gives access to a set's
                                // size; any other case gets the generic text.
                                DuplicateSetIssueLink setLink = foundIssue.IssueLinks[0] as DuplicateSetIssueLink;
                                if (setLink != null)
                                {
                                    ExtendedSize? duplicatedSize = setLink.InstancesSet.DuplicatedSize;
                                    if (duplicatedSize.HasValue)
                                    {
                                        return FormattedText.FromPlain(String.Format(formatProvider, "This instance is part of a set of duplicate instances, consuming up to {0:N0} additional bytes.\r\nInvestigate the instance set below for more information.", duplicatedSize.Value.BytesCount));
                                    }

                                    return FormattedText.FromPlain("This instance is part of a set of duplicate instances.\r\nInvestigate the instance set below for more information.");
                                }
                            }

                            return FormattedText.FromPlain("This instance is part of a set of duplicate instances.\r\nInvestigate the instance set below for more information.");
                        }

                    default:
                        throw new ArgumentException("Unknown detailsLevel");
                }
            }

            /// <summary>
            /// Filter issue for exactly one set: no links, a count of 0, and the set's own member
            /// count and size.
            /// </summary>
            protected override FoundAnalysisIssue CreateSetFilterIssue(TypeInstancesFilterDefinition filter, DuplicateInstancesSetFilterDefinition duplicateInstancesFilter, CombinedIssueSource instanceIssueSource)
            {
                DuplicateInstancesSet instancesSet = duplicateInstancesFilter.InstancesSet;
                return new FoundAnalysisIssue(IssueDetailsLevel.Filter, filter, this, instanceIssueSource,
                    ArrayUtilities<IssueLink>.EmptyCollection, 0,
                    new DuplicatesFilterData
                    {
                        InstanceCount = instancesSet.Instances.Count,
                        IsSetFilter = true,
                        DuplicatedSize = instancesSet.DuplicatedSize,
                        TrivialOnly = false
                    });
            }

            private static string GetDuplicateText(bool trivialOnly)
            {
                if (!trivialOnly)
                    return "duplicate";

                return "trivial duplicate";
            }
        }

        /// <summary>
        /// Summary, type and filter issue construction shared by the direct and held issues.
        /// Subclasses differ only in their texts and in how the single-set filter issue is built.
        /// </summary>
        private abstract class DuplicateInstancesIssueBase : AnalysisIssue
        {
            protected abstract FoundAnalysisIssue CreateSetFilterIssue(TypeInstancesFilterDefinition filter, DuplicateInstancesSetFilterDefinition duplicateInstancesFilter, CombinedIssueSource instanceIssueSource);

            internal DuplicateInstancesIssueBase(AnalysisIssueId issueId, AnalysisInfoLevel infoLevel, int prio, string title) :
                base(issueId, infoLevel, prio, title, (AnalysisIssueDescription)null, (AnalysisIssueDescription)null, (AnalysisIssueDescription)null, true)
            {
            }

            public override bool IncludeLevel(IssueDetailsLevel level)
            {
                return true;
            }

            /// <summary>
            /// Collects the members of all sets that pass the base filter and links each set with
            /// at least one passing member. If the base filter is a set filter and only that set
            /// matches, the subclass builds a set filter issue. Otherwise it returns a filter issue
            /// with merged set links and the total passing count, or null when no member passes.
            /// </summary>
            internal override FoundAnalysisIssue CreateTypeFilter(ITypeInstancesFilter baseFilter,
                ManagedType type, IList<IssueData> issueData,
                ProfilerComparison comparison, OpInfoToken token)
            {
                DuplicateInstancesSetFilterDefinition dupFilter = baseFilter.Definition as DuplicateInstancesSetFilterDefinition;
                bool isDupSetFilter = dupFilter != null;
                bool singleTypeFilter = baseFilter.Definition != null && baseFilter.Definition.IsSingleType;

                CombinedIssueSourceBuilder duplicateInstances = new CombinedIssueSourceBuilder(comparison, 100);

                List<IssueLink> duplicateInstanceSets = new List<IssueLink>();
                int instanceCount = 0;

                // Each data item overwrites the flag, so the last one decides the trivial wording.
                bool trivialOnly = false;

                foreach (DuplicateInstancesIssueData data in issueData)
                {
                    trivialOnly = data.Summary.TrivialOnly;

                    foreach (DuplicateInstancesSet instancesSet in data.DuplicateSets)
                    {
                        int instanceSetCount = 0;
                        foreach (TypeInstanceId instanceId in instancesSet.Instances)
                        {
                            token.CheckCancelled();

                            if (comparison.IsInstanceIncluded(baseFilter, instanceId))
                            {
                                instanceSetCount++;
                                duplicateInstances.Append(instanceId);
                            }
                        }

                        if (instanceSetCount > 0)
                        {
                            duplicateInstanceSets.Add(new DuplicateSetIssueLink(instancesSet, !singleTypeFilter));
                            instanceCount += instanceSetCount;
                        }
                    }
                }

                if (instanceCount > 0)
                {
                    TypeInstancesFilterDefinition filter = TypeInstancesFilterDefinition.Combine(this.CreateFilter(null), baseFilter.Definition);

                    // The set filter path is taken only when exactly one set matched and it is the
                    // very set object the filter was built for.
                    if (isDupSetFilter && duplicateInstanceSets.Count == 1 && ((DuplicateSetIssueLink)duplicateInstanceSets[0]).InstancesSet == dupFilter.InstancesSet)
                    {
                        return this.CreateSetFilterIssue(filter, dupFilter, duplicateInstances.Build());
                    }

                    int linkCount;
                    ReadOnlyCollection<IssueLink> filteredInstanceSet = MergeDuplicateSets(duplicateInstanceSets, out linkCount);

                    IssueLink filterLink = CreateFilterLink(baseFilter, filter);

                    return new FoundAnalysisIssue(IssueDetailsLevel.Filter, filter, this,
                        duplicateInstances.Build(), filterLink, filteredInstanceSet, linkCount,
                        new DuplicatesFilterData { InstanceCount = instanceCount, TrivialOnly = trivialOnly });
                }

                return null;
            }

            /// <summary>
            /// One link per type, carrying its sets and its type size. The summary of the first
            /// data item becomes the issue data.
            /// </summary>
            internal override FoundAnalysisIssue CreateTypeSummary(CombinedIssueSource instanceIssueSource, IList<IssueData> issueData)
            {
                DuplicatesSummary summary = null;

                List<IssueLink> duplicateTypeLinks = new List<IssueLink>();
                foreach (DuplicateInstancesIssueData data in issueData)
                {
                    duplicateTypeLinks.Add(new DuplicatesTypeIssueLink(IssueId, data.Type, data.DuplicateSets, data.DuplicatesSize));

                    if (summary == null)
                        summary = data.Summary;
                }

                int linkCount;
                ReadOnlyCollection<IssueLink> readonlyDuplicateInstances = MergeDuplicateSets(duplicateTypeLinks, out linkCount);

                return new FoundAnalysisIssue(IssueDetailsLevel.Summary, this.CreateFilter(null), this,
                    instanceIssueSource, readonlyDuplicateInstances, linkCount, summary);
            }

            /// <summary>
            /// One link per set of the type. The size and trivial flag come from the first data
            /// item only.
            /// </summary>
            internal override FoundAnalysisIssue CreateTypeDetails(
                ProfilerComparison comparison, ManagedType type,
                CombinedIssueSource instanceIssueSource, IList<IssueData> issueData,
                OpInfoToken token)
            {
                DuplicatesFilterData duplicatesDetailsData = null;

                List<IssueLink> instanceSetLinks = new List<IssueLink>();

                foreach (DuplicateInstancesIssueData data in issueData)
                {
                    foreach (DuplicateInstancesSet instanceSet in data.DuplicateSets)
                    {
                        instanceSetLinks.Add(new DuplicateSetIssueLink(instanceSet, false));
                    }

                    if (duplicatesDetailsData == null)
                    {
                        duplicatesDetailsData = new DuplicatesFilterData
                        {
                            IsSetFilter = false,
                            DuplicatedSize = data.DuplicatesSize,
                            TrivialOnly = data.Summary.TrivialOnly
                        };
                    }
                }

                int linkCount;
                ReadOnlyCollection<IssueLink> readonlyDuplicateInstances = MergeDuplicateSets(instanceSetLinks, out linkCount);

                return new FoundAnalysisIssue(IssueDetailsLevel.Type,
                    this.CreateFilter(new PersistableType(comparison, type)), this,
                    instanceIssueSource, readonlyDuplicateInstances, linkCount, duplicatesDetailsData);
            }
        }

        /// <summary>
        /// Held duplicate issue, in trivial-only and full variants like the direct issue, for sets
        /// whose members are all held by another set.
        /// </summary>
        private class HeldDuplicateInstancesIssue : DuplicateInstancesIssueBase
        {
            internal HeldDuplicateInstancesIssue(bool trivialOnly)
                : base(trivialOnly ? InstanceIssueIds.TrivialIndirectDuplicateInstance : InstanceIssueIds.IndirectDuplicateInstance,
                      AnalysisInfoLevel.IndirectInformation, 70,
                      trivialOnly ? "Held duplicate instances (trivial only)" : "Held duplicate instances")
            {
            }

            /// <summary>
            /// Texts count sets through the number of issue links, and the summary level also shows
            /// the summary's set count.
            /// </summary>
            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                IssueDetailsLevel detailsLevel = foundIssue.DetailsLevel;
                switch (detailsLevel)
                {
                    case IssueDetailsLevel.Summary:
                        {
                            DuplicatesSummary summaryData = (DuplicatesSummary)foundIssue.Data;

                            string summaryText;
                            if (foundIssue.IssueLinks.Count == 1)
                            {
                                if (summaryData.SetCount != 1)
                                    summaryText = "One type has {1:N0} sets of duplicate instances that are held by other duplicate instances.\r\nInvestigate the type below for more information.";
                                else
                                    summaryText = "One type has one set if duplicate instances that are held by other duplicate instances.\r\nInvestigate the type below for more information.";
                            }
                            else
                            {
                                summaryText = "{0:N0} types have {1:N0} sets of duplicate instances that are held by other duplicate instances.\r\nInvestigate the types below for more information.";
                            }

                            // {0} is the number of type links and {1} the summary's set count.
                            return FormattedText.FromPlain(String.Format(formatProvider, summaryText, foundIssue.IssueLinks.Count, summaryData.SetCount));
                        }

                    case IssueDetailsLevel.Type:
                        return FormattedText.FromPlain(String.Format(formatProvider, "This type has {0:N0} sets of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance sets below for more information.", foundIssue.IssueLinks.Count));

                    case IssueDetailsLevel.Filter:
                        {
                            DuplicatesFilterData filterData = foundIssue.Data as DuplicatesFilterData;
                            // For a single-set filter, the one link is the holder set built by
                            // CreateSetFilterIssue. A top-level holder has no holder of its own
                            // and gets the detailed text.
                            if (filterData != null && filterData.IsSetFilter)
                            {
                                DuplicateSetIssueLink setLink = foundIssue.IssueLinks[0] as DuplicateSetIssueLink;
                                if (setLink != null && setLink.InstancesSet.FullyHeldBy == null)
                                {
                                    string text = "All {0:N0} instances of this {1} are duplicates that are held by another set of duplicated instances.\r\nInvestigate the instance set below to get information about the other duplicate instances.";
                                    return FormattedText.FromPlain(String.Format(formatProvider, text, filterData.InstanceCount, detailsLevel == IssueDetailsLevel.Type ? "type" : "filter"));
                                }

                                return FormattedText.FromPlain("This filter has one set of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance set below for more information.");
                            }

                            if (foundIssue.IssueLinks.Count != 0)
                            {
                                return FormattedText.FromPlain(String.Format(formatProvider, "This filter has {0:N0} sets of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance sets below for more information.", foundIssue.IssueLinks.Count));
                            }

                            return FormattedText.FromPlain("This filter has one set of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance sets below for more information.");
                        }

                    case IssueDetailsLevel.Instance:
                        return FormattedText.FromPlain("This instance is part of a set of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance set below for more information.");

                    default:
                        throw new ArgumentException("Unknown detailsLevel");
                }
            }

            /// <summary>
            /// Filter issue for one held set, linking it to the set that holds it, with the set's
            /// own member count and size.
            /// </summary>
            protected override FoundAnalysisIssue CreateSetFilterIssue(TypeInstancesFilterDefinition filter, DuplicateInstancesSetFilterDefinition duplicateInstancesFilter, CombinedIssueSource instanceIssueSource)
            {
                IList<IssueLink> holderLinks = null;
                DuplicateInstancesSet instancesSet = duplicateInstancesFilter.InstancesSet;

                if (instancesSet.FullyHeldBy != null)
                {
                    holderLinks = new IssueLink[] { new DuplicateSetIssueLink(instancesSet.FullyHeldBy, true) };
                }

                return new FoundAnalysisIssue(IssueDetailsLevel.Filter, filter, this, instanceIssueSource,
                    CollectionUtils.ToReadOnly(holderLinks), holderLinks.Count,
                    new DuplicatesFilterData
                    {
                        InstanceCount = instancesSet.Instances.Count,
                        IsSetFilter = true,
                        DuplicatedSize = instancesSet.DuplicatedSize,
                        TrivialOnly = false
                    });
            }
        }

        /// <summary>
        /// Bucket of instances with equal structural hash within one map. DeepHash is the first
        /// member's deep hash, IsUnique turns false on any mismatch, and HasDeepReferences is set
        /// once any member reaches past the depth.
        /// </summary>
        private class HashGroup
        {
            internal bool HasDeepReferences;
            internal bool IsUnique;
            internal CompactList<TypeInstanceId> Instances;
            internal Hash128 DeepHash;

            public HashGroup()
            {
            }
        }

        /// <summary>
        /// Per-type issue for candidate groups left after deepening. It offers no filter creation
        /// and no instance level.
        /// </summary>
        private class PotentialDuplicateInstancesIssue : AnalysisIssue
        {
            internal PotentialDuplicateInstancesIssue()
                : base(TypeIssueIds.PotentialDuplicateInstance, AnalysisInfoLevel.Pending, 70, "Possible duplicate instances",
                      (AnalysisIssueDescription)null, (AnalysisIssueDescription)null, (AnalysisIssueDescription)null, true)
            {
            }

            public override bool CanCreateFilter
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Summary texts count types; type and filter texts read set and instance counts from
            /// the DuplicatesSummary stored as data.
            /// </summary>
            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                switch (foundIssue.DetailsLevel)
                {
                    case IssueDetailsLevel.Summary:
                        DuplicatesSummary summaryData = (DuplicatesSummary)foundIssue.Data;

                        string summaryText;
                        if (foundIssue.IssueLinks.Count == 1)
                        {
                            summaryText = "One type with possibly duplicate instances has been found. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the type below for more information.";
                        }
                        else
                        {
                            summaryText = "{0:N0} types with possibly duplicate instances have been found. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the types below for more information.";
                        }
                        return FormattedText.FromPlain(String.Format(formatProvider, summaryText, foundIssue.Count));

                    case IssueDetailsLevel.Type:
                        DuplicatesSummary typeSummaryData2 = (DuplicatesSummary)foundIssue.Data;

                        if (typeSummaryData2.SetCount == 1)
                        {
                            return FormattedText.FromPlain(String.Format(formatProvider, "One set with {0:N0} possibly duplicate instances has been found for this type. Duplicate instances can cause unnecessary memory consumption.\r\nDetect duplicates for more information.", typeSummaryData2.InstanceCount));
                        }
                        else
                        {
                            return FormattedText.FromPlain(String.Format(formatProvider, "{0:N0} sets with {1:N0} possibly duplicate instances have been found for this type. Duplicate instances can cause unnecessary memory consumption.\r\nDetect duplicates for more information.", typeSummaryData2.SetCount, typeSummaryData2.InstanceCount));
                        }

                    case IssueDetailsLevel.Filter:
                        DuplicatesSummary filterSummaryData = (DuplicatesSummary)foundIssue.Data;

                        if (filterSummaryData.SetCount == 1)
                        {
                            return FormattedText.FromPlain(String.Format(formatProvider, "This filter has {0:N0} possibly duplicate instances in one set. Duplicate instances can cause unnecessary memory consumption.\r\nDetect duplicates for more information.", filterSummaryData.InstanceCount));
                        }
                        else
                        {
                            return FormattedText.FromPlain(String.Format(formatProvider, "This filter has {0:N0} possibly duplicate instances in {1:N0} sets. Duplicate instances can cause unnecessary memory consumption.\r\nDetect duplicates for more information.", filterSummaryData.InstanceCount, filterSummaryData.SetCount));
                        }
                }

                throw new ArgumentException("Invalid detailsLevel");
            }

            public override bool IncludeLevel(IssueDetailsLevel level)
            {
                return level != IssueDetailsLevel.Instance;
            }

            /// <summary>
            /// Sums the summaries of the types the base filter includes and builds one link per
            /// such type. For example, included types with (2 sets, 7 instances) and (1 set, 3
            /// instances) give 3 sets and 10 instances. Returns null when no type with a summary is
            /// included.
            /// </summary>
            internal override FoundAnalysisIssue CreateTypeFilter(ITypeInstancesFilter baseFilter, ManagedType type, IList<IssueData> issueData, ProfilerComparison comparison, OpInfoToken token)
            {
                int totalPotentialDuplicatesCount = 0;
                int totalSetCount = 0;

                CombinedIssueSourceBuilder combinedTypeFilter = new CombinedIssueSourceBuilder(comparison, 100);

                List<ManagedType> duplicateTypes = new List<ManagedType>();

                foreach (FilterAnalysisIssueData data in issueData)
                {
                    if (baseFilter.IsTypeIncluded(data.Type))
                    {
                        DuplicatesSummary summary = data.Data as DuplicatesSummary;
                        if (summary != null)
                        {
                            totalSetCount += summary.SetCount;
                            totalPotentialDuplicatesCount += summary.InstanceCount;
                            duplicateTypes.Add(data.Type);
                            combinedTypeFilter.Append(data.Type);
                        }
                    }
                }

                if (duplicateTypes.Count > 0)
                {
                    IssueLink filterLink = new PotentialDuplicateIssueLink(duplicateTypes);

                    List<IssueLink> typeIssues = new List<IssueLink>();

                    foreach (ManagedType duplicateType in duplicateTypes)
                    {
                        typeIssues.Add(new TypeIssueLink(duplicateType));
                    }

                    int linkCount;
                    ReadOnlyCollection<IssueLink> readonlyDuplicateInstances = MergeDuplicateSets(typeIssues, out linkCount);

                    return new FoundAnalysisIssue(IssueDetailsLevel.Filter,
                        (TypeInstancesFilterDefinition)null, this,
                        combinedTypeFilter.Build(),
                        filterLink, readonlyDuplicateInstances, linkCount,
                        new DuplicatesSummary(false) { InstanceCount = totalPotentialDuplicatesCount, SetCount = totalSetCount });
                }

                return null;
            }

            /// <summary>
            /// The count passed on is the number of types in the combined source.
            /// </summary>
            internal override FoundAnalysisIssue CreateTypeSummary(CombinedIssueSource instanceIssueSource, IList<IssueData> issueData)
            {
                int linkCount;
                ReadOnlyCollection<IssueLink> typeLinks = CreateTypeIssueLinks(issueData, out linkCount);

                return new FoundAnalysisIssue(IssueDetailsLevel.Summary, (TypeInstancesFilterDefinition)null, this,
                    instanceIssueSource,
                    new PotentialDuplicateIssueLink((ManagedType)null), typeLinks, instanceIssueSource.Types.Count, (object)null);
            }

            /// <summary>
            /// The per-type summary is passed as data only when exactly one data item is present.
            /// </summary>
            internal override FoundAnalysisIssue CreateTypeDetails(ProfilerComparison comparison, ManagedType type, CombinedIssueSource instanceIssueSource, IList<IssueData> issueData, OpInfoToken token)
            {
                object summaryData = null;
                if (issueData.Count == 1)
                {
                    FilterAnalysisIssueData data = issueData[0] as FilterAnalysisIssueData;
                    if (data != null)
                    {
                        summaryData = data.Data;
                    }
                }

                return new FoundAnalysisIssue(IssueDetailsLevel.Type, (TypeInstancesFilterDefinition)null, this,
                    instanceIssueSource,
                    new PotentialDuplicateIssueLink(type), (ReadOnlyCollection<IssueLink>)null, issueData.Count,
                    summaryData);
            }
        }

        /// <summary>
        /// Flag values: TrivialFiltered is Trivial | Filtered, so bit tests for Trivial or Filtered
        /// also match it. All is a separate bit without filtering.
        /// </summary>
        [Flags]
        private enum DuplicatePhase
        {
            None = 0,
            Trivial = 1,
            Filtered = 2,
            TrivialFiltered = 3,
            All = 4,
        }

        /// <summary>
        /// Callback for VisitReferences. visitedInstanceIndex is the target's discovery order,
        /// hasVisited says whether the target was reached before, and currLevel is the level of the
        /// referencing instance.
        /// </summary>
        private delegate ReferenceWalkerAction InstanceVisitor(RelatedReference reference, int visitedInstanceIndex, bool hasVisited, int currLevel);
    }
}
