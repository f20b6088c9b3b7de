/*
 * Finds sets of managed heap instances whose reference graphs match up to a growing depth,
 * publishes them as duplicate, held-duplicate and potential-duplicate issues, and works out the
 * extra bytes they take. Analyse loads candidate lists and earlier sets from the comparison's
 * packed data, then calls AnalyseLevel at depths 1, 2, 4, 8 and so on. At each depth
 * CollectNewData hashes each candidate's references, ProcessNewData turns groups with equal hashes
 * into sets or smaller candidate lists, and UpdateIssues mirrors the sets into issue objects.
 * FindHeldDuplicates then links each set to the set holding it, and CalculateDuplicatedSizes fills
 * in byte counts that are cached by hash. The instance-to-list and instance-to-set dictionaries,
 * the set records and the walk buffers are fields shared by all these steps, so Initialize and
 * SetupLists must run before the search.
 */
namespace  GaltaVan.Profiler.Memory
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using GaltaVan.Profiler.Memory.Analysis;
    using System.Globalization;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Collections;
    using GaltaVan.Profiler;
    using GaltaVan.Presenters;
    using GaltaVan.Threading;
    using GaltaVan.IO;
    using A;

    /// <summary>
    /// Keeps all search state in instance fields, including the buffers and enumerator that
    /// WalkReferences reuses, so one analyser must not run two analyses or two walks at the same
    /// time.
    /// </summary>
    internal class DuplicateInstancesAnalyser : IssueAnalyser
    {
        /// <summary>
        /// Seed for every HashBuilder in this class. Set, type and overall size keys are built with
        /// it both when sizes are computed and when they are looked up in duplicatedSizes. Changing
        /// it means no cached size loaded from the packed data is found any more, so every size is
        /// computed again.
        /// </summary>
        const Int32 HashSeed = 932489060;

        const Int32 FormatVersion = 1;

        /// <summary>
        /// Times the whole depth-doubling loop in Analyse; the active stopwatch is disposed when
        /// the loop ends or breaks.
        /// </summary>
        static readonly StopwatchEx FindDuplicatesStopwatch = new StopwatchEx("FindDuplicates");
        /// <summary>
        /// Minimum gap between two progress messages for the same depth. A change of depth is
        /// reported at once regardless.
        /// </summary>
        static readonly TimeSpan ProgressInterval = TimeSpan.FromSeconds(0.2);

        /// <summary>
        /// Instances whose references WalkReferences enumerates in the current round. After each
        /// round it is cleared and swapped with nextLevelInstances, so neither list is allocated
        /// again for each walk.
        /// </summary>
        List<TypeInstanceId> currentLevelInstances;

        /// <summary>
        /// Found duplicate sets. A record's position in this list is its set index: the value
        /// stored in setIndexMap, the slot in duplicateSets and the number held in
        /// IndexFullyHeldBy. Reordering the list would break all of these.
        /// </summary>
        List<FAV> setInfos;

        /// <summary>
        /// Byte counts cached by hash: one entry per set, keyed by the set's P hash, one per type
        /// issue and one for the whole result. Loaded from the packed data in SetupLists and handed
        /// back through packedData.IV after CalculateDuplicatedSizes adds entries.
        /// </summary>
        Dictionary<Hash128, ExtendedSize> duplicatedSizes;

        /// <summary>
        /// Counters shared by every direct DuplicatesTypeIssue. UpdateIssues sets SetCount, and
        /// CalculateDuplicatedSizes or TryRestoreDuplicatedSizes sets DuplicatedSize.
        /// </summary>
        DuplicatesData duplicatesData;
        /// <summary>
        /// Runtime type ids chosen in the settings. Filled only when the configured mode has the
        /// SelectedTypes bit, and checked by CollectNewData and ProcessNewData when a depth runs
        /// with that bit.
        /// </summary>
        ICollection<RuntimeTypeId> includedTypeIds;

        /// <summary>
        /// Mode derived from the settings in Initialize; GetAnalysisMode turns it into the mode
        /// used at each depth.
        /// </summary>
        DuplicateAnalysisMode configuredMode;
        /// <summary>
        /// Counterpart of duplicatesData for sets that are fully held by another set.
        /// </summary>
        DuplicatesData indirectDuplicatesData;

        /// <summary>
        /// Maps each instance of a found set to its set index. CollectNewData hashes this index
        /// instead of the raw instance, and the ProcessNewData walk stops at such instances.
        /// </summary>
        InstanceDictionary<Int32> setIndexMap;
        /// <summary>
        /// Maps each instance still under consideration to the index of the candidate list it is
        /// in. Instances leave it when they join a set or are left alone in a group, and the depth
        /// loop runs while it is non-empty.
        /// </summary>
        InstanceDictionary<Int32> pendingInstances;

        /// <summary>
        /// DuplicateInstancesSet objects parallel to setInfos. A null slot means no set has been
        /// built or restored for that record yet.
        /// </summary>
        DuplicateInstancesSet[] duplicateSets;

        private List<TypeInstanceId> nextLevelInstances;
        /// <summary>
        /// Next candidate list index to hand out. It only grows, so a list split off in
        /// RemoveInstances never shares an index with an older list, and hashes that include list
        /// indexes keep them apart.
        /// </summary>
        private Int32 nextListIndex;

        /// <summary>
        /// Candidate lists for the current depth. AnalyseLevel replaces it with the contents of
        /// remainingLists at the end of every depth.
        /// </summary>
        private TypeInstanceId[][] candidateLists;

        /// <summary>
        /// One enumerator reused by every walk. WalkReferences calls E with an instance before
        /// reading MoveNext and Current.
        /// </summary>
        private AJV.GJV referencesEnumerator;

        /// <summary>
        /// Source of the candidate lists, set records, cached sizes and depth watermarks read in
        /// SetupLists and Analyse. Analyse hands updated state back through EV and IV.
        /// </summary>
        private OO packedData;

        /// <summary>
        /// Discovery index of each instance met in the current walk; the start instance gets 0.
        /// Cleared at the start of every WalkReferences call.
        /// </summary>
        private InstanceDictionary<Int32> visitedInstances;

        /// <summary>
        /// Registers five issue definitions once, before the class is first used: trivial and full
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

        /// <summary>
        /// Collects the references met beyond the current depth for one instance. CollectNewData
        /// clears it for each instance, and a group stays final only while this hash matches across
        /// all its members.
        /// </summary>
        readonly HashBuilder wildcardBuilder = new HashBuilder(HashSeed);

        /// <summary>
        /// Collects the references met within the current depth for one instance. CollectNewData
        /// groups instances under the hash of this builder.
        /// </summary>
        private readonly HashBuilder referenceBuilder = new HashBuilder(HashSeed);

        /// <summary>
        /// Lists to examine at the next depth: groups split off by RemoveInstances and lists that
        /// CollectNewData could not finish.
        /// </summary>
        readonly List<TypeInstanceId[]> remainingLists = new List<TypeInstanceId[]>();

        /// <summary>
        /// Passed to every DuplicateInstancesSet built in UpdateDuplicateSets, so all of them share
        /// one lock object.
        /// </summary>
        readonly Object syncRoot = new Object();


        /// <summary>
        /// Depths used here start at 1, so the initial -1 matches none of them and the first
        /// ReportProgress call always writes a message.
        /// </summary>
        private Int32 lastProgressLevel = -1;

        /// <summary>
        /// Time of the last progress message, in UTC.
        /// </summary>
        private DateTime lastProgressTime = DateTime.MinValue;

        public DuplicateInstancesAnalyser()
            : base("Duplicate instances", -100)
        {

        }

        /// <summary>
        /// Analyse reads IsResumed so that, after a resume, sets restored from the packed data are
        /// republished only when a new depth finds something.
        /// </summary>
        public override Boolean CanResume
        {
            get { return true; }
        }

        /// <summary>
        /// Drives the whole search. SetupLists comes first. Then come the depth loop, the potential
        /// issues from the lists still left, the held-duplicate pass and a final issue update. Byte
        /// sizes come last because they need the issue objects that update returns. Nearly every
        /// step checks StopPending, so a stop request leaves the later steps undone.
        /// </summary>
        public override void Analyse()
        {
            if (IsIssueIgnored(InstanceIssueIds.DuplicateInstance))
                return;

            SetupLists();

            // Depth starts at 1. If a previous run recorded a finished full depth, it starts at
            // twice that depth, because the loop doubles after each depth; for example a recorded
            // 4 restarts the search at 8.
            Int32 level = 1;
            Int32 maxTrivialLevel = packedData.TV;
            // currMaximum tracks the deepest finished depth. GetAnalysisMode allows trivial mode
            // only while it is below 1.
            Int32 currMaximum = packedData.AV;

            if (maxTrivialLevel > 0)
                level = maxTrivialLevel * 2;

            IEnumerable<DuplicatesTypeIssue> notResumedDuplicateIssues = null;
            IEnumerable<DuplicatesTypeIssue> notResumedIndirectDuplicateIssues = null;

            Boolean hasFoundNonResumed = false;
            Boolean saveResult = false;

            if (this.candidateLists.Length > 0)
            {
                // On a fresh run, sets restored from the packed data are published before the
                // search goes deeper. saveResult records that issues now exist.
                if (!this.IsResumed)
                {
                    if (this.setInfos.Count > 0)
                    {
                        this.UpdateIssues(out notResumedDuplicateIssues, out notResumedIndirectDuplicateIssues);
                        saveResult = true;
                    }

                    if (!this.StopPending)
                        this.RH.PV(true);

                }

                using (StopwatchEx.ActiveStopwatch findStopwatch = FindDuplicatesStopwatch.Start())
                {
                    // Each pass handles one depth. The loop ends when nothing is pending, a stop
                    // is requested, or AnalyseLevel reports no work.
                    while (!this.StopPending && this.pendingInstances.Count > 0)
                    {
                        DuplicateAnalysisMode analysisMode = this.GetAnalysisMode(level, currMaximum);
                        // AnalyseLevel returns false for mode None or when no list produced a
                        // group, and the search ends there.
                        if (!this.AnalyseLevel(analysisMode, level, ref saveResult))
                            break;

                        hasFoundNonResumed = true;

                        CheckCancelled();

                        if (!this.StopPending)
                        {
                            // Only finished depths move the watermarks. A full depth raises both,
                            // a trivial depth (with or without type selection) raises only
                            // currMaximum, and a SelectedTypes depth raises neither.
                            if (analysisMode == DuplicateAnalysisMode.Full && !this.StopPending)
                            {
                                currMaximum = level;
                                maxTrivialLevel = level;
                            }


                            if ((analysisMode & DuplicateAnalysisMode.Trivial) != DuplicateAnalysisMode.None)
                            {
                                currMaximum = level;
                            }
                        }

                        // State goes to packedData after every depth. The last argument is false
                        // here and true after the held-duplicate pass below.
                        this.packedData.EV(candidateLists, setInfos.ToArray(), maxTrivialLevel, currMaximum, false);

                        // If packedData.LV throws, the exception is swallowed unless
                        // ExceptionManager deems it fatal, so the analysis carries on with its
                        // in-memory state.
                        try
                        {
                            this.packedData.LV(this.Session.KZ.Z);
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionManager.IsFatalException(ex))
                                throw;
                        }
                        // Depths double on each pass: 1, 2, 4, 8 and so on.
                        level *= 2;
                    }
                }
            }
            else
            {
                // With no candidate lists left, sets loaded from the packed data still count as
                // new results unless this run is a resume.
                hasFoundNonResumed = this.setInfos.Count > 0 && !this.IsResumed;
            }

            // Candidate lists that were never resolved become potential duplicate issues, grouped
            // by type.
            this.AddPotentialDuplicateIssues();

            this.CheckCancelled();

            // The held-duplicate pass runs only while packedData.FV is false, and afterwards EV
            // receives true as its last argument.
            if (!this.packedData.FV && !this.StopPending)
            {
                // Publishes the sets now if the loop found some but has not published them yet.
                // FindHeldDuplicates below only changes the set records, and a later UpdateIssues
                // mirrors those changes into issues.
                if (!saveResult & hasFoundNonResumed)
                {
                    this.UpdateIssues();

                    if (!this.StopPending)
                        this.RH.PV(false);
                }

                if (!this.StopPending)
                {
                    this.NJ("Identifying held duplicates", true);

                    this.FindHeldDuplicates();

                    this.packedData.EV(candidateLists, setInfos.ToArray(), maxTrivialLevel, currMaximum, true);

                    try
                    {
                        this.packedData.LV(this.Session.KZ.Z);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                            throw;
                    }
                }
            }

            if (!this.StopPending)
            {
                if (hasFoundNonResumed)
                {
                    // This update picks up the IndexFullyHeldBy values set by FindHeldDuplicates,
                    // so held sets move from direct issues to indirect ones. The direct issues it
                    // returns feed the size calculation.
                    this.UpdateIssues(out notResumedDuplicateIssues, out notResumedIndirectDuplicateIssues);
                    saveResult = true;
                }
            }

            if (!this.StopPending)
            {
                this.RH.PV(true);

                // Sizes are worked out only for the direct issues returned by this run. The size
                // cache goes back to packedData only when CalculateDuplicatedSizes computed the
                // sizes rather than restoring them.
                if (saveResult && CalculateDuplicatedSizes(notResumedDuplicateIssues, duplicatesData))
                {
                    this.packedData.IV(this.duplicatedSizes);
                    try
                    {
                        this.packedData.OV(this.Session.KZ.Z);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                            throw;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the settings into configuredMode. OnlyTrivial gives Trivial, or
        /// TrivialSelectedTypes when DuplicateTypes is set. All gives Full, or SelectedTypes when
        /// there is a type list. Any other level gives None, so every depth's mode is None and the
        /// depth loop ends on its first pass.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            AnalysisSettings settings = this.RH.UV;
            DuplicateAnalysisLevel duplicatesLevel = settings.DuplicatesLevel;
            if (duplicatesLevel == DuplicateAnalysisLevel.OnlyTrivial)
            {
                if (settings.DuplicateTypes == null)
                    this.configuredMode = DuplicateAnalysisMode.Trivial;
                else
                    this.configuredMode = DuplicateAnalysisMode.TrivialSelectedTypes;
            }
            else if (duplicatesLevel == DuplicateAnalysisLevel.All)
            {
                if (settings.DuplicateTypes == null)
                    this.configuredMode = DuplicateAnalysisMode.Full;
                else
                    this.configuredMode = DuplicateAnalysisMode.SelectedTypes;
            }
            else
            {
                this.configuredMode = DuplicateAnalysisMode.None;
            }

            this.includedTypeIds = new HashSet<RuntimeTypeId>();
            // The SelectedTypes bit is set in SelectedTypes (2) and TrivialSelectedTypes (3) but
            // not in Full (4), so only the type-limited modes fill includedTypeIds.
            if ((this.configuredMode & DuplicateAnalysisMode.SelectedTypes) != DuplicateAnalysisMode.None)
            {
                foreach (ManagedType type in settings.DuplicateTypes)
                {
                    // Every RuntimeType yielded by the selected managed type's UV adds its S id,
                    // so all runtime forms of a chosen type count as selected.
                    foreach (RuntimeType runtimeType in type.UV)
                    {
                        this.includedTypeIds.Add(runtimeType.S);
                    }
                }
            }

            // The enumerator is built once, with no filter, and reused by every WalkReferences
            // call.
            this.referencesEnumerator = this.OH.TP((ReferencesFilter)null);
        }

        /// <summary>
        /// Sorts the instances inside each record, then orders the records by their smallest
        /// instance. Every record must hold at least one instance, because the comparison reads
        /// Instances[0].
        /// </summary>
        private static void SortSetInfos(List<FAV> setInfoList)
        {
            foreach (var item in setInfoList)
            {
                var itemArray = item.Instances;
                if (itemArray == null)
                {
                    itemArray = XEV.C<TypeInstanceId>(item.Instances);
                    item.Instances = itemArray;
                }
                Array.Sort(itemArray);
            }
            setInfoList.Sort((x, y) => x.Instances[0].CompareTo(y.Instances[0]));
        }

        /// <summary>
        /// Turns the groups that CollectNewData built for one depth into sets or smaller candidate
        /// lists. A group becomes a set only if it has two or more instances and IsFinal is true.
        /// On the first pass, groups with deep references are deferred into newNotFinalNewData, or
        /// split off again when no dictionary is given. With isFinal true (the second pass in
        /// AnalyseLevel), such groups are turned into sets as well. Groups that do not become sets
        /// go to RemoveInstances, which drops singletons and re-lists the rest.
        /// </summary>
        void ProcessNewData(Dictionary<Hash128, NewData> allNewData, Int32 level, bool isFinal, bool includeFullTypes, Dictionary<Hash128, NewData> newNotFinalNewData)
        {
            ProfilerComparison comparison = this.Comparison;
            ProfiledProcess process = this.Process;

            InstanceDictionary<Int32> loi = this.pendingInstances;
            InstanceDictionary<Int32> indexMap = this.setIndexMap;

            ReportProgress(level);

            foreach (KeyValuePair<Hash128, NewData> kvp in allNewData)
            {
                NewData newData = kvp.Value;
                UEV<TypeInstanceId> instances = newData.Instances;
                // When a stop is pending the group skips set creation and falls through to
                // RemoveInstances, so its instances stay pending as a new list instead of being
                // dropped.
                if (!StopPending && instances.Count > 1 && newData.IsFinal)
                {
                    TypeInstanceId firstInstanceId = instances[0];
                    TypeInstanceAccessor typeInstance;
                    // Under type selection the group's type comes from its first instance, and a
                    // group of an unselected type is skipped. The continue also bypasses
                    // RemoveInstances, so those instances are not placed on a new list.
                    if (includeFullTypes)
                    {
                        typeInstance = GetTypeInstanceAccessor(firstInstanceId);

                        if (!includedTypeIds.Contains(typeInstance.TypeId))
                            continue;
                    }

                    // Groups whose graphs reach past the current depth wait until every list at
                    // this depth has been processed. By then setIndexMap holds every set found at
                    // this depth, and the walk below stops at those sets.
                    if (!isFinal && newData.HasDeepReferences)
                    {
                        if (newNotFinalNewData != null)
                        {
                            newNotFinalNewData.Add(kvp.Key, kvp.Value);
                            continue;
                        }

                        // Without a deferral dictionary, which is the case in pure trivial mode,
                        // such a group is re-listed for the next depth instead.
                        this.RemoveInstances(instances);
                        continue;
                    }

                    // Members leave pendingInstances as soon as they join the tentative set, even
                    // if the walk below later drops them from it.
                    InstanceSet newInstances = this.CreateInstanceSet();

                    foreach (TypeInstanceId instanceId in instances)
                    {
                        newInstances.Add(instanceId);
                        loi.Remove(instanceId);
                    }

                    // For graphs that reach past the depth, walks from the first member. Within
                    // the depth it does not follow visited instances or members of known sets. At
                    // or beyond the depth it follows everything and drops each group member it
                    // meets from the tentative set, stopping once at most one member is left.
                    if (newData.HasDeepReferences)
                    {
                        this.WalkReferences(firstInstanceId, Int32.MaxValue, (instanceId, visitedInstanceIndex, hasVisited, currLevel) =>
                        {
                            if (currLevel >= level)
                            {
                                if (newInstances.Contains(instanceId.D))
                                {
                                    newInstances.Remove(instanceId.D);
                                    if (newInstances.Count <= 1)
                                        return ReferenceWalkerAction.Stop;
                                }

                                return ReferenceWalkerAction.Follow;
                            }

                            if (hasVisited || indexMap.ContainsKey(instanceId.D))
                                return ReferenceWalkerAction.NoFollow;

                            return ReferenceWalkerAction.Follow;
                        });
                    }

                    // A set that still has two or more members is appended to setInfos, and its
                    // index is recorded for every member. The index is the count before the
                    // append: 7 when seven sets already exist.
                    if (newInstances.Count > 1)
                    {
                        typeInstance = GetTypeInstanceAccessor(firstInstanceId);
                        process.GetManagedType(typeInstance.TypeId);

                        int res = setInfos.Count;
                        setInfos.Add(new FAV(newInstances));

                        foreach (var newInstanceId in newInstances)
                        {
                            indexMap[newInstanceId] = res;
                        }
                    }

                    ReportProgress(level);
                }

                // Every group reaches this call except deferred, type-skipped and already
                // re-listed groups. For a group just turned into a set, all members have left
                // pendingInstances, so nothing is re-listed.
                this.RemoveInstances(kvp.Value.Instances);
            }
        }

        /// <summary>
        /// A group of one is dropped from pendingInstances, since nothing else shares its hash at
        /// this depth. A larger group gets a fresh list index from nextListIndex: each member still
        /// pending is moved to that index, and together they become a new entry in remainingLists.
        /// Members no longer pending are skipped, and if none remain no list is added. For example,
        /// a group of 4 of which 1 already joined a set yields a new list of 3.
        /// </summary>
        private void RemoveInstances(UEV<TypeInstanceId> instances)
        {
            InstanceDictionary<Int32> loi = this.pendingInstances;

            if (instances.Count == 1)
            {
                loi.Remove(instances[0]);
            }
            else
            {
                List<TypeInstanceId> ids = new List<TypeInstanceId>();
                int level = nextListIndex++;
                foreach (TypeInstanceId item in instances)
                {

                    if (loi.ContainsKey(item))
                    {
                        ids.Add(item);
                        loi[item] = level;
                    }
                }

                if (ids.Count > 0)
                {
                    remainingLists.Add(ids.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns true only when the sizes had to be computed rather than restored, which tells
        /// Analyse to hand duplicatedSizes back to packedData. Issues are sorted by type id, so the
        /// hashes built here match those that TryRestoreDuplicatedSizes builds from the same sorted
        /// array.
        /// </summary>
        Boolean CalculateDuplicatedSizes(IEnumerable<DuplicatesTypeIssue> issues, DuplicatesData data)
        {
            InstanceSet allInstances = this.CreateInstanceSet();
            Int32 allCount = 0;
            Int64 allBytes = 0;

            DuplicatesTypeIssue[] managedTypeIssues = XEV.C<DuplicatesTypeIssue>(issues);
            Array.Sort(managedTypeIssues, (x, y) => x.T.Id.CompareTo(y.T.Id));
            Boolean hasHeldDuplicatedSize = this.TryRestoreDuplicatedSizes(data, managedTypeIssues);
            if (!hasHeldDuplicatedSize)
            {

                ProfilerComparison comparison = this.Comparison;

                // b hashes the whole result: a leading 0, then each type's hash in order. sb
                // hashes one type: a leading 1, then the P hash of every set. The leading numbers
                // keep overall and type keys apart from set hashes, which UpdateDuplicateSets
                // starts with 2.
                HashBuilder b = new HashBuilder(HashSeed);
                HashBuilder sb = new HashBuilder(HashSeed);
                b.Append(0);
                foreach (var managedTypeIssue in managedTypeIssues)
                {
                    this.ReportSizeProgress(managedTypeIssue.T);

                    sb.Clear();
                    sb.Append(1);

                    // A new walker for each type. setInstances, typeInstances and allInstances
                    // below track what has already been counted at set, type and overall scope.
                    using (ReferenceWalker walker = new ReferenceWalker(comparison, (ReferencesFilter)null, this.ZJ))
                    {
                        InstanceSet typeInstances = this.CreateInstanceSet();
                        Int32 typeCount = 0;
                        Int64 typeBytes = 0;

                        foreach (DuplicateInstancesSet item in managedTypeIssue.Sets)
                        {
                            if (StopPending)
                                break;

                            Hash128 hash = item.P;
                            sb.Append(hash.Value1);
                            sb.Append(hash.Value2);

                            // The first instance is the baseline. setInstances is walker.T() after
                            // the walk from it, and objects already in it are neither counted nor
                            // followed when the other members are walked. So only what the other
                            // members add on top of the first is counted.
                            InstanceSet setInstances = null;
                            TypeInstanceId firstInstanceId = TypeInstanceId.Empty;
                            foreach (TypeInstanceId instanceId in item.Instances)
                            {
                                GetTypeInstanceAccessor(instanceId);
                                firstInstanceId = instanceId;
                                walker.P(new TypeInstanceId[] { instanceId }, true, id => ReferenceWalkerAction.Follow);
                                setInstances = walker.T();
                                break;
                            }

                            Int32 setCount = 0;
                            Int64 setBytes = 0;
                            // Each remaining member is walked. An object is counted at most once
                            // per set, once per type and once overall through the three
                            // InstanceSets, and its Size is added to each matching byte total. For
                            // example, if the second and third members each reach their own
                            // 24-byte object, the set counts 2 objects and 48 bytes.
                            foreach (TypeInstanceId instanceId in item.Instances)
                            {
                                if (instanceId != firstInstanceId)
                                {
                                    walker.P(new TypeInstanceId[] { instanceId }, true, id =>
                                    {
                                        if (setInstances.Add(id))
                                        {
                                            Int64 size = this.GetTypeInstanceAccessor(id).Size;

                                            setCount++;
                                            setBytes += size;

                                            if (typeInstances.Add(id))
                                            {
                                                typeCount++;
                                                typeBytes += size;
                                            }

                                            if (allInstances.Add(id))
                                            {
                                                allCount++;
                                                allBytes += size;
                                            }

                                            return ReferenceWalkerAction.Follow;
                                        }

                                        return ReferenceWalkerAction.NoFollow;
                                    });
                                }
                            }

                            // Sizes are stored only where none is known yet.
                            // TryRestoreDuplicatedSizes left DuplicatedSize null exactly when the
                            // cache had no entry for the set's hash, so Add meets no existing key
                            // there.
                            if (item.DuplicatedSize == null)
                            {
                                item.DuplicatedSize = new ExtendedSize(setCount, setBytes);
                                this.duplicatedSizes.Add(item.P, item.DuplicatedSize.Value);
                            }
                        }

                        // A stop leaves the current type without a size and skips the overall
                        // size.
                        if (StopPending)
                            break;

                        Hash128 htKey = sb.GetHash128Code();
                        b.Append(htKey.Value1);
                        b.Append(htKey.Value2);

                        // The type's key is the hash of its set hashes, which is how
                        // TryRestoreDuplicatedSizes finds it on a later run.
                        if (managedTypeIssue.DuplicatesSize == null)
                        {
                            managedTypeIssue.DuplicatesSize = new ExtendedSize(typeCount, typeBytes);
                            this.duplicatedSizes.Add(htKey, managedTypeIssue.DuplicatesSize.Value);
                        }
                    }
                }

                // The overall size is stored only when every type finished without a stop request.
                if (!StopPending)
                {
                    Hash128 allKey = b.GetHash128Code();
                    data.DuplicatedSize = new ExtendedSize(allCount, allBytes);
                    this.duplicatedSizes.Add(allKey, data.DuplicatedSize.Value);
                }
            }

            return !hasHeldDuplicatedSize;
        }

        /// <summary>
        /// Makes duplicateSets match setInfos. A DuplicateInstancesSet is built for each record
        /// that has none yet, and for each record whose held state (IndexFullyHeldBy at least 0) no
        /// longer matches whether its set has FullyHeldBy. Returns true when a replaced set was
        /// removed from a direct issue, so callers know the issue content changed.
        /// </summary>
        Boolean UpdateDuplicateSets()
        {
            ProfilerComparison comparison = this.Comparison;
            ProfiledProcess process = this.Process;

            ManagedExecutionContextFilter executionContextFilter = comparison.ExecutionContextFilter;

            Array.Resize(ref duplicateSets, setInfos.Count);

            HashBuilder fsb = new HashBuilder(HashSeed);

            Boolean mustUpdate = false;
            for (int i = 0, count = setInfos.Count; i < count; i++)
            {
                if (this.StopPending)
                    break;

                FAV info = setInfos[i];
                DuplicateInstancesSet set = duplicateSets[i];

                // UpdateIssues assigns FullyHeldBy after this method runs, so a freshly built set
                // has none. The mismatch test then fires when FindHeldDuplicates later marks the
                // record as held.
                Boolean isFullyHeld = info.IndexFullyHeldBy >= 0;
                Boolean hasHeldRepresentation = set != null ? set.FullyHeldBy != null : false;

                if (set == null || isFullyHeld != hasHeldRepresentation)
                {
                    ManagedType type = null;
                    // Only instances that pass the execution context filter and whose issue kind
                    // is not ignored are kept. The set's type comes from the first instance,
                    // whether or not that instance is kept.
                    List<TypeInstanceId> filteredInstances = new List<TypeInstanceId>(info.Instances.Length);
                    IssueSource src = new IssueSource(process, comparison.BD);

                    Boolean isIndirectInstancesSet = info.IndexFullyHeldBy >= 0;

                    // The set's hash covers a leading 2, the set index and every kept instance. A
                    // set with the same members at another index therefore gets a different size
                    // cache key.
                    fsb.Clear();
                    fsb.Append(2);
                    fsb.Append(i);
                    Int32 newCount = 0;
                    foreach (var instanceId in info.Instances)
                    {
                        this.CheckCancelled();

                        TypeInstanceAccessor instance = GetTypeInstanceAccessor(instanceId);
                        RuntimeType runtimeType = process.GetRuntimeType(instance.TypeId);

                        if (type == null)
                            type = runtimeType.ManagedType;
                        if (executionContextFilter.N(runtimeType.Runtime, instance.N))
                        {
                            // newCount counts the new instances among those passing the context
                            // filter, including ones later dropped by an ignore rule.
                            if (instance.IsNew)
                                newCount++;

                            src.Z(process, instance);

                            if ((!isIndirectInstancesSet && !this.IsIssueIgnored(InstanceIssueIds.DuplicateInstance, src))
                                || (isIndirectInstancesSet && !this.IsIssueIgnored(InstanceIssueIds.IndirectDuplicateInstance, src)))
                            {

                                filteredInstances.Add(instanceId);

                                fsb.Append(instanceId.ToValue());
                            }
                        }
                    }

                    // The replaced set is taken out of its type's direct issue, and an issue left
                    // with no instances is removed. This happens when a direct set becomes a held
                    // one.
                    if (set != null)
                    {
                        DuplicatesTypeIssue ps = (DuplicatesTypeIssue)this.Result.NV(InstanceIssueIds.DuplicateInstance, type);
                        if (ps != null)
                        {
                            using (Result.B())
                            {
                                if (ps.RemoveSet(set))
                                {
                                    if (ps.XV == 0)
                                        Result.YV(InstanceIssueIds.DuplicateInstance, type);

                                    mustUpdate = true;
                                }
                            }
                        }
                    }

                    // When nothing was filtered out, the record's own array is shared instead of
                    // copied.
                    TypeInstanceId[] instanceArray;
                    if (filteredInstances.Count == info.Instances.Length)
                        instanceArray = info.Instances;
                    else
                        instanceArray = filteredInstances.ToArray();

                    set = new DuplicateInstancesSet(type, instanceArray, newCount, fsb.GetHash128Code(), i, this.syncRoot);

                    duplicateSets[i] = set;

                }
            }

            return mustUpdate;
        }

        /// <summary>
        /// Convenience overload for callers that only need to know whether the issues changed.
        /// </summary>
        Boolean UpdateIssues()
        {
            IEnumerable<DuplicatesTypeIssue> duplicateIssues;
            IEnumerable<DuplicatesTypeIssue> indirectDuplicateIssues;
            return this.UpdateIssues(out duplicateIssues, out indirectDuplicateIssues);
        }

        /// <summary>
        /// Rebuilds stale sets, then adds every set with more than one instance to the per-type
        /// DuplicatesTypeIssue, direct or indirect depending on FullyHeldBy, creating the issue on
        /// first use. When RH.GV is true, a set is added only if it has at least one new instance.
        /// Returns true if any set was added or removed. The outputs hold only the issues touched
        /// in this call, one per type and kind through IssueKey.
        /// </summary>
        Boolean UpdateIssues(out IEnumerable<DuplicatesTypeIssue> duplicateIssues, out IEnumerable<DuplicatesTypeIssue> indirectDuplicateIssues)
        {
            ProfilerComparison comparison = this.Comparison;

            Boolean mustUpdate = UpdateDuplicateSets();

            Dictionary<IssueKey, DuplicatesTypeIssue> ar = new Dictionary<IssueKey, DuplicatesTypeIssue>();
            Dictionary<IssueKey, DuplicatesTypeIssue> rx = new Dictionary<IssueKey, DuplicatesTypeIssue>();

            if (!StopPending)
            {
                Int32 duplicateSetCount = 0;
                Int32 indirectSetCount = 0;

                Boolean dfcs = this.RH.GV;

                for (int i = 0, count = setInfos.Count; i < count; i++)
                {
                    if (StopPending)
                        break;

                    FAV info = setInfos[i];
                    DuplicateInstancesSet set = duplicateSets[i];

                    // The holder's set is looked up by index. FindHeldDuplicates stores the top of
                    // the holder chain, so FullyHeldBy points at a set that has no holder itself.
                    if (info.IndexFullyHeldBy >= 0)
                        set.FullyHeldBy = duplicateSets[info.IndexFullyHeldBy];

                    ManagedType type = set.Type;

                    if (set.FullyHeldBy != null)
                    {
                        if (set.Instances.Count > 1 && (!dfcs || set.NewInstancesCount > 0))
                        {
                            DuplicatesTypeIssue np = (DuplicatesTypeIssue)this.Result.NV(InstanceIssueIds.IndirectDuplicateInstance, type);

                            if (np == null)
                            {
                                np = new DuplicatesTypeIssue(type, indirectDuplicatesData);
                                this.Result.UV(InstanceIssueIds.IndirectDuplicateInstance, np);
                            }

                            using (Result.B())
                            {
                                // IssueData is assigned on every pass, so restored and new issues
                                // of a kind share the current counter object.
                                np.IssueData = this.indirectDuplicatesData;

                                // AddSet ignores a set that is already present, so repeated calls
                                // report a change only for new sets.
                                if (np.AddSet(set))
                                    mustUpdate = true;
                            }

                            indirectSetCount++;

                            rx[new IssueKey(type, true)] = np;
                        }
                    }
                    else
                    {
                        DuplicatesTypeIssue ps = (DuplicatesTypeIssue)this.Result.NV(InstanceIssueIds.DuplicateInstance, type);

                        if (set.Instances.Count > 1)
                        {
                            if (!dfcs || set.NewInstancesCount > 0)
                            {
                                if (ps == null)
                                {
                                    ps = new DuplicatesTypeIssue(type, duplicatesData);
                                    this.Result.UV(InstanceIssueIds.DuplicateInstance, ps);
                                }

                                using (Result.B())
                                {
                                    ps.IssueData = this.duplicatesData;

                                    if (ps.AddSet(set))
                                        mustUpdate = true;
                                }

                                duplicateSetCount++;
                                ar[new IssueKey(type, false)] = ps;

                            }
                        }

                    }

                }

                // SetCount becomes the number of sets reported in this pass, not the number of
                // records in setInfos.
                this.duplicatesData.SetCount = duplicateSetCount;

                this.indirectDuplicatesData.SetCount = indirectSetCount;
            }

            duplicateIssues = ar.Values;
            indirectDuplicateIssues = rx.Values;

            return mustUpdate;
        }

        /// <summary>
        /// Reports candidate lists that were never resolved as potential duplicates, one issue per
        /// type. A list needs at least two instances. When RH.GV is true it also needs a new
        /// instance, whose type is used; otherwise the first instance's type is used. Counts add up
        /// per type: lists of 3 and 5 instances of one type give SetCount 2 and InstanceCount 8.
        /// Result.XV is called with the potential duplicate id before the new issues are added
        /// through Result.VV.
        /// </summary>
        private void AddPotentialDuplicateIssues()
        {
            this.Result.XV(TypeIssueIds.PotentialDuplicateInstance);

            Dictionary<ManagedType, DuplicatesData> foundIssues = new Dictionary<ManagedType, DuplicatesData>();

            Boolean dfcs = this.RH.GV;

            foreach (TypeInstanceId[] list in this.candidateLists)
            {
                if (list.Length > 1)
                {
                    Boolean hasNew = false;
                    TypeInstanceAccessor typeInstance = default(TypeInstanceAccessor);
                    if (dfcs)
                    {
                        for (int i = 0; i < list.Length; i++)
                        {
                            typeInstance = this.Comparison.GetTypeInstanceAccessor(list[i]);
                            if (typeInstance.IsNew)
                            {
                                hasNew = true;
                                break;
                            }
                        }
                    }

                    else
                    {
                        typeInstance = GetTypeInstanceAccessor(list[0]);
                        hasNew = true;
                    }

                    if (hasNew)
                    {
                        ManagedType type = this.Process.GetManagedType(typeInstance.TypeId);

                        DuplicatesData issueData;
                        if (!foundIssues.TryGetValue(type, out issueData))
                        {
                            issueData = new DuplicatesData(false);
                            foundIssues.Add(type, issueData);
                        }

                        issueData.SetCount++;
                        issueData.InstanceCount += list.Length;
                    }
                }
            }

            foreach (KeyValuePair<ManagedType, DuplicatesData> item in foundIssues)
            {
                this.Result.VV(TypeIssueIds.PotentialDuplicateInstance, item.Key, null, new IssueLink[] { new PotentialDuplicateIssueLink(item.Key) }, 1, item.Value);
            }
        }

        /// <summary>
        /// Puts sets from issues already in Result back into duplicateSets, at the slot given by
        /// each set's N, so UpdateDuplicateSets reuses them instead of building them again. Returns
        /// the IssueData of the first issue found, so new issues share the restored counters, or a
        /// new non-trivial DuplicatesData when there is no issue. duplicateSets must already be
        /// sized to setInfos.
        /// </summary>
        private DuplicatesData RestoreIssueData(AnalysisIssueId id)
        {
            DuplicatesData lastOI = null;
            foreach (DuplicatesTypeIssue i in this.Result.MV(id))
            {
                if (lastOI == null)
                    lastOI = i.IssueData;

                foreach (DuplicateInstancesSet set in i.Sets)
                {
                    Int32 index = set.N;
                    this.duplicateSets[index] = set;
                }
            }

            if (lastOI == null)
                lastOI = new DuplicatesData(false);

            return lastOI;
        }

        /// <summary>
        /// Runs one depth over every candidate list, in two passes. The first pass collects and
        /// processes the groups of each list at once and defers groups with deep references into
        /// one shared dictionary. The second pass processes that dictionary with isFinal true.
        /// UpdateIssues runs after each pass, and RH.PV is called whenever it reports a change,
        /// with true only until a result has been saved. Returns whether any list produced groups.
        /// </summary>
        Boolean AnalyseLevel(DuplicateAnalysisMode mode, Int32 level, ref Boolean hasSavedResult)
        {
            ProfilerComparison comparison = this.Comparison;

            if (mode == DuplicateAnalysisMode.None)
                return false;

            // The deferral dictionary is null only when the mode is exactly Trivial;
            // TrivialSelectedTypes still defers.
            Dictionary<Hash128, NewData> yds = (mode == DuplicateAnalysisMode.Trivial ? null : new Dictionary<Hash128, NewData>());

            Boolean pending = false;

            for (Int32 i = 0; i < candidateLists.Length; i++)
            {
                Dictionary<Hash128, NewData> allNewData = new Dictionary<Hash128, NewData>();
                bool includeTypeFilter = (mode & DuplicateAnalysisMode.SelectedTypes) != DuplicateAnalysisMode.None;
                if (this.CollectNewData(candidateLists[i], level, includeTypeFilter,
                    allNewData))
                {
                    if (allNewData.Count > 0)
                    {
                        pending = true;
                        ProcessNewData(allNewData, level, false, includeTypeFilter, yds);
                    }
                }
                else
                {
                    // A list that CollectNewData gave up on, because of a stop request or an
                    // unselected type, goes to the next depth unchanged.
                    remainingLists.Add(candidateLists[i]);
                }
            }

            if (this.UpdateIssues())
            {
                this.RH.PV(!hasSavedResult);
                hasSavedResult = true;
            }

            if (mode != DuplicateAnalysisMode.Trivial)
            {
                Boolean includeFullTypes = (mode & DuplicateAnalysisMode.SelectedTypes) != DuplicateAnalysisMode.None;
                ProcessNewData(yds, level, true, includeFullTypes, null);

                if (this.UpdateIssues())
                {
                    this.RH.PV(!hasSavedResult);
                    hasSavedResult = true;
                }
            }

            // The lists for the next depth are the split-off groups and unfinished lists gathered
            // during this depth.
            candidateLists = remainingLists.ToArray();
            remainingLists.Clear();

            return pending;
        }

        /// <summary>
        /// Gives the mode for one depth. Full and SelectedTypes apply at every depth. Plain Trivial
        /// applies only at depth 1 with no finished depth (maxPossibleLevel below 1), and gives
        /// None after that, which ends the loop. TrivialSelectedTypes falls back to SelectedTypes
        /// after that first depth. For example, with Trivial configured and currMaximum 0, depth 1
        /// runs as Trivial, currMaximum becomes 1, and depth 2 gets None.
        /// </summary>
        private DuplicateAnalysisMode GetAnalysisMode(Int32 level, Int32 maxPossibleLevel)
        {
            DuplicateAnalysisMode currentLevel = DuplicateAnalysisMode.None;
            switch (this.configuredMode)
            {
                case DuplicateAnalysisMode.Full:
                    currentLevel = DuplicateAnalysisMode.Full;
                    break;
                case DuplicateAnalysisMode.SelectedTypes:
                    currentLevel = DuplicateAnalysisMode.SelectedTypes;
                    break;
                case DuplicateAnalysisMode.Trivial:
                    if (level <= 1 && maxPossibleLevel < 1)
                        currentLevel = DuplicateAnalysisMode.Trivial;
                    break;
                case DuplicateAnalysisMode.TrivialSelectedTypes:
                    if (level <= 1 && maxPossibleLevel < 1)
                        currentLevel = DuplicateAnalysisMode.TrivialSelectedTypes;
                    else
                        currentLevel = DuplicateAnalysisMode.SelectedTypes;
                    break;
            }

            return currentLevel;
        }

        /// <summary>
        /// Rebuilds the same hashes as CalculateDuplicatedSizes: overall 0 then type hashes, per
        /// type 1 then set hashes. It copies any cached sizes into the sets and type issues and
        /// clears those not cached. Returns true only when the overall size is cached. In that case
        /// data also gets that size and a SetCount equal to the total number of sets across the
        /// issues; for example, issues with 3 and 4 sets give 7.
        /// </summary>
        private Boolean TryRestoreDuplicatedSizes(DuplicatesData data, DuplicatesTypeIssue[] issues)
        {
            HashBuilder fsb = new HashBuilder(HashSeed);
            HashBuilder sb = new HashBuilder(HashSeed);
            fsb.Append(0);
            Int32 i = 0;
            foreach (var managedTypeIssue in issues)
            {
                i += managedTypeIssue.Sets.Count;

                sb.Clear();
                sb.Append(1);
                foreach (var item in managedTypeIssue.Sets)
                {
                    Hash128 hash = item.P;
                    sb.Append(hash.Value1);
                    sb.Append(hash.Value2);
                    ExtendedSize s;
                    if (this.duplicatedSizes.TryGetValue(hash, out s))
                    {
                        item.DuplicatedSize = s;
                    }
                    else
                    {
                        item.DuplicatedSize = null;
                    }
                }

                Hash128 htKey = sb.GetHash128Code();
                ExtendedSize key;
                if (this.duplicatedSizes.TryGetValue(htKey, out key))
                {
                    managedTypeIssue.DuplicatesSize = key;
                }
                else
                {
                    managedTypeIssue.DuplicatesSize = null;
                }

                fsb.Append(htKey.Value1);
                fsb.Append(htKey.Value2);
            }

            Hash128 allKey = fsb.GetHash128Code();
            ExtendedSize value;
            Boolean res = this.duplicatedSizes.TryGetValue(allKey, out value);
            if (res)
            {
                data.DuplicatedSize = value;
                data.SetCount = i;
            }

            return res;
        }

        /// <summary>
        /// Hashes the reference graph of each instance in one candidate list up to the given depth,
        /// and groups instances with equal hashes in newDataMap. Instances with id value 0, or not
        /// reachable, are skipped. Returns false when a stop is pending or, under type selection,
        /// when an instance of an unselected type is met; groups added before that point stay in
        /// newDataMap, and the caller re-lists the whole list.
        /// </summary>
        Boolean CollectNewData(TypeInstanceId[] instanceIds, Int32 level, bool includeType, Dictionary<Hash128, NewData> newDataMap)
        {
            HashBuilder builder = this.referenceBuilder;
            HashBuilder replacementBuilder = this.wildcardBuilder;
            InstanceDictionary<Int32> listIndexMap = this.pendingInstances;
            InstanceDictionary<Int32> indexMap = this.setIndexMap;

            AJV accessor = this.OH;

            Int32? firstTypeId = null;

            for (Int32 i = 0; i < instanceIds.Length; i++)
            {
                TypeInstanceId itemId = instanceIds[i];
                UInt32 itemValue = itemId.ToValue();

                this.CheckCancelled();

                if (this.StopPending)
                    return false;

                if (itemValue == 0)
                    continue;

                TypeInstanceAccessor itsi = new TypeInstanceAccessor(accessor, itemValue);
                if (!itsi.IsReachable)
                    continue;

                builder.Clear();
                replacementBuilder.Clear();
                if (includeType)
                {
                    if (!this.includedTypeIds.Contains(itsi.TypeId))
                        return false;
                }

                // The first instance's entry in pendingInstances is its list index. It is read
                // once and hashed first for every instance. AnalyseLevel gathers deferred groups
                // from all lists into one dictionary, and this prefix keeps groups of different
                // lists apart there.
                if (firstTypeId == null)
                    firstTypeId = listIndexMap[itemId];

                builder.Append(1);
                builder.Append(0);
                builder.Append(firstTypeId.Value);

                // lastContextLevel starts at 0, so the depth-change marker is first appended when
                // the walk reaches depth 1. heldByLOI becomes true if any reference lies beyond
                // the depth.
                Int32 lastContextLevel = 0;
                Boolean heldByLOI = false;
                this.WalkReferences(instanceIds[i], Int32.MaxValue, (instanceId, visitedInstanceIndex, hasVisited, currLevel) =>
                {
                    // currLevel is the depth of the instance whose references are being reported;
                    // the start instance is at depth 0. So at depth 1 only the start's direct
                    // references are hashed. Each reference is hashed as its W plus a code: a
                    // visited instance by its discovery index, a set member by set index, a
                    // pending instance by list index, and anything else by raw id. Hashing indexes
                    // rather than ids lets two instances that hold distinct but equivalent objects
                    // hash the same.
                    if (currLevel < level)
                    {
                        if (lastContextLevel != currLevel)
                        {
                            lastContextLevel = currLevel;
                            builder.Append(4); // Start of the referencers at the next depth
                        }

                        if (hasVisited)
                        {
                            builder.Append(3); // Referencer that has already been visited
                            builder.Append(instanceId.W);
                            builder.Append(visitedInstanceIndex);
                            return ReferenceWalkerAction.NoFollow;
                        }

                        Int32 knownListIndex;
                        if (indexMap.TryGetValue(instanceId.D, out knownListIndex))
                        {
                            builder.Append(0); // Referencer that belongs to a found duplicate set
                            builder.Append(instanceId.W);
                            builder.Append(knownListIndex);
                            return ReferenceWalkerAction.Follow;
                        }

                        Int32 listIndex;
                        if (listIndexMap.TryGetValue(instanceId.D, out listIndex))
                        {
                            builder.Append(1); // Referencer that is still a possible duplicate
                            builder.Append(instanceId.W);
                            builder.Append(listIndex);
                        }
                        else
                        {
                            builder.Append(2); // Any other referencer
                            builder.Append(instanceId.W);
                            builder.Append(instanceId.D.ToValue());
                        }
                        return ReferenceWalkerAction.Follow;
                    }

                    // Referencer beyond the current depth
                    heldByLOI = true;
                    // References beyond the depth are not followed. They go into the wildcard hash
                    // by raw id, so a group stays final only if its members reach exactly the same
                    // instances there.
                    replacementBuilder.Append(instanceId.W);
                    replacementBuilder.Append(instanceId.D.ToValue());
                    return ReferenceWalkerAction.NoFollow;
                });
                // The first instance with a given hash creates the group. Later ones keep IsFinal
                // only while their wildcard hash equals the first one's, and any deep reference
                // marks the group as having them. For example, three instances with equal hashes,
                // one of which has a different deep reference, give a group of 3 with IsFinal
                // false.
                Hash128 dfsb = builder.GetHash128Code();
                NewData pns;
                newDataMap.TryGetValue(dfsb, out pns);
                if (pns == null)
                {
                    pns = new NewData
                    {
                        WildcardHash = replacementBuilder.GetHash128Code(),
                        IsFinal = true,
                        HasDeepReferences = heldByLOI
                    };

                    newDataMap.Add(dfsb, pns);
                }
                else
                {
                    if (pns.IsFinal)
                        pns.IsFinal = replacementBuilder.GetHash128Code() == pns.WildcardHash;

                    if (heldByLOI)
                        pns.HasDeepReferences = true;
                }

                pns.Instances.Add(itemId);
            }

            return true;
        }

        /// <summary>
        /// Loads the candidate lists, set records and cached sizes from the comparison's packed
        /// data, and rebuilds the lookup dictionaries. Each candidate list gets a new index from
        /// nextListIndex, and its members are entered in pendingInstances under it. Reachability is
        /// checked, and unreachable members skipped, only when the comparison reports unreachable
        /// instances. Every member of a set record is entered in setIndexMap. Walk buffers are
        /// created only if missing, so they survive repeated calls.
        /// </summary>
        private void SetupLists()
        {
            ProfilerComparison comparison = this.Comparison;
            packedData = comparison.TW;
            this.candidateLists = packedData.CV();
            setInfos = new List<FAV>(packedData.SV());
            this.duplicatedSizes = new Dictionary<Hash128, ExtendedSize>(packedData.YV());

            if (this.visitedInstances == null)
                this.visitedInstances = comparison.CreateInstanceDictionary<Int32>();

            if (this.nextLevelInstances == null)
                this.nextLevelInstances = new List<TypeInstanceId>();

            if (this.currentLevelInstances == null)
                this.currentLevelInstances = new List<TypeInstanceId>();

            pendingInstances = comparison.CreateInstanceDictionary<Int32>();

            setIndexMap = comparison.CreateInstanceDictionary<Int32>();

            AJV accessor = this.OH;
            Boolean hasUnreachable = comparison.HasUnreachableInstances;
            for (int i = 0; i < candidateLists.Length; i++)
            {
                TypeInstanceId[] item = candidateLists[i];
                Int32 level = nextListIndex++;
                foreach (TypeInstanceId instanceId in item)
                {
                    if (hasUnreachable)
                    {
                        TypeInstanceAccessor instance = new TypeInstanceAccessor(accessor, instanceId.ToValue());
                        if (!instance.IsReachable)
                            continue;
                    }

                    pendingInstances[instanceId] = level;
                }
            }

            for (Int32 i = 0; i < setInfos.Count; i++)
            {
                var item = setInfos[i];
                var instances = item.Instances;
                foreach (TypeInstanceId instanceId in instances)
                {
                    setIndexMap[instanceId] = i;
                }
            }

            // duplicateSets is sized before RestoreIssueData writes the restored sets into it by
            // index.
            Array.Resize(ref duplicateSets, setInfos.Count);

            duplicatesData = RestoreIssueData(InstanceIssueIds.DuplicateInstance);
            indirectDuplicatesData = RestoreIssueData(InstanceIssueIds.IndirectDuplicateInstance);
        }

        /// <summary>
        /// Hands every group in the map to RemoveInstances, which drops singletons and re-lists the
        /// rest.
        /// </summary>
        private void RemoveAllInstances(Dictionary<Hash128, NewData> newDataMap)
        {
            foreach (var item in newDataMap.Values)
            {
                this.RemoveInstances(item.Instances);
            }
        }

        /// <summary>
        /// Writes a progress line when the depth has changed or more than ProgressInterval has
        /// passed since the last one. The found figure is setIndexMap.Count, the number of
        /// instances in sets rather than the number of sets. The left figure is
        /// pendingInstances.Count.
        /// </summary>
        void ReportProgress(
            Int32 level)
        {
            if (this.lastProgressLevel != level || ((DateTime.UtcNow - this.lastProgressTime) > ProgressInterval))
            {
                this.lastProgressLevel = level;
                this.lastProgressTime = DateTime.UtcNow;

                // The trivial wording is used only when configuredMode is exactly Trivial, not for
                // TrivialSelectedTypes.
                String format = this.configuredMode == DuplicateAnalysisMode.Trivial ?
                    "Trivial duplicate instances at depth {0}: {1:N0} duplicates found, {2:N0} possible duplicates left." :
                    "Duplicate instances at depth {0}: {1:N0} duplicates found, {2:N0} possible duplicates left.";

                String progressTxt = String.Format(
                    CultureInfo.CurrentCulture,
                    format,
                    level,
                    setIndexMap.Count,
                    pendingInstances.Count);
                this.NJ(progressTxt, true);
            }
        }

        /// <summary>
        /// Called once per type issue while CalculateDuplicatedSizes computes sizes.
        /// </summary>
        private void ReportSizeProgress(ManagedType type)
        {
            String progressTxt = String.Format(
                CultureInfo.CurrentCulture,
                "Calculating additional duplicate bytes for type {0}.",
                type);

            this.NJ(progressTxt, true);
        }

        /// <summary>
        /// Replaces a record's holder with the top of its holder chain. For example, if set 5 is
        /// held by 2, 2 is held by 7, and 7 is held by nobody (-1), then set 5 ends up held by 7.
        /// The loop relies on chains having no cycle, which FindHeldDuplicates keeps by rejecting
        /// any holder whose chain leads back to the set.
        /// </summary>
        void ResolveFullyHeldBy(FAV setInfo)
        {
            Int32 w = setInfo.IndexFullyHeldBy;
            if (w != -1)
            {
                while (true)
                {
                    FAV heldBy = setInfos[w];
                    if (heldBy.IndexFullyHeldBy == -1)
                        break;

                    w = heldBy.IndexFullyHeldBy;
                }

                setInfo.IndexFullyHeldBy = w;
            }
        }

        /// <summary>
        /// For each set, combines the heldByFinder results of its instances in temp and picks a
        /// holder from the keys that remain. heldByFinder is built over the comparison with
        /// GetSetIndex as its instance-to-set lookup, and started with A. The holder is stored as
        /// the top of its chain at that moment. The final loop resolves chains again, since holders
        /// picked early may gain holders of their own later.
        /// </summary>
        private void FindHeldDuplicates()
        {
            var heldByFinder = new VSV<Int32>(this.Comparison, this.ZJ, this.GetSetIndex);
            heldByFinder.A();

            this.CreateInstanceSet();
            EPV<Int32> temp = new EPV<Int32>();

            for (Int32 i = 0; i < setInfos.Count; i++)
            {
                Boolean foundInstances = false;

                FAV item = setInfos[i];

                foreach (TypeInstanceId instance in item.Instances)
                {
                    EPV<Int32> kvp;

                    if (heldByFinder.F(instance, out kvp))
                    {
                        if (!foundInstances)
                        {
                            // The first instance that gives a result seeds temp, and -1 is passed
                            // to temp.C. Results from later instances are merged through temp.F.
                            temp.M(kvp);
                            temp.C(-1);
                            foundInstances = true;
                        }
                        else
                        {
                            temp.F(kvp);
                        }

                        // Once no candidate is left, checking more instances cannot add
                        // anything.
                        if (temp.G == 0)
                            break;
                    }
                }

                // Keys from temp are tried in order. The first key other than i whose chain top is
                // not i becomes the holder, stored as that top.
                if (foundInstances && temp.G > 0)
                {
                    using (IEnumerator<Int32> enumerator = temp.A())
                    {
                        while (enumerator.MoveNext())
                        {
                            Int32 key = enumerator.Current;
                            // A set is never marked as held by itself, nor by a holder whose
                            // chain leads back to it.
                            if (key != i)
                            {
                                Int32 top = key;
                                while (this.setInfos[top].IndexFullyHeldBy != -1)
                                    top = this.setInfos[top].IndexFullyHeldBy;

                                if (top != i)
                                {
                                    item.IndexFullyHeldBy = top;
                                    break;
                                }
                            }
                        }
                    }
                }
                // temp.S is called after each set, and the same temp object then serves the next
                // set.
                temp.S();
            }

            for (Int32 i = 0; i < setInfos.Count; i++)
            {
                var item = setInfos[i];
                this.ResolveFullyHeldBy(item);
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are dropped unless
        /// VERIFY_DUPLICATES is defined.
        /// </summary>
        [System.Diagnostics.Conditional("VERIFY_DUPLICATES")]
        void VerifyDuplicates()
        {
        }

        /// <summary>
        /// Breadth-first walk from startId, one depth at a time. It calls callback for every
        /// non-empty reference of each instance reached, and for the target of any GC handle
        /// pseudo-instance. Each instance gets a discovery index in visitedInstances the first time
        /// it is seen, whether or not it is followed, and later sightings report hasVisited true
        /// with that index. Follow queues an unseen instance for the next depth, NoFollow does not,
        /// and Stop ends the walk at once. Because the buffers and enumerator are fields, a
        /// callback must not start another walk.
        /// </summary>
        private void WalkReferences(TypeInstanceId startId, Int32 maxLevel, ReferenceCallback callback)
        {
            InstanceDictionary<Int32> d = this.visitedInstances;

            ProfilerComparison comparison = this.Comparison;
            AJV accessor = this.OH;
            ProfiledProcess process = this.Process;

            d.Clear();
            this.currentLevelInstances.Clear();
            this.nextLevelInstances.Clear();

            Int32 iIndex = 0;
            d.Add(startId, iIndex++);
            currentLevelInstances.Add(startId);

            // With maxLevel 0 only the start instance is registered, and no callback is made.
            if (maxLevel == 0)
                return;

            Int32 l = 0;

            while (currentLevelInstances.Count > 0)
            {
                for (Int32 i = 0; i < currentLevelInstances.Count; i++)
                {
                    this.CheckCancelled();

                    var instance = currentLevelInstances[i];
                    TypeInstanceAccessor instAcc = new TypeInstanceAccessor(accessor, instance.ToValue());
                    RuntimeType runtimeType = process.GetRuntimeType(instAcc.TypeId);
                    // A GC handle pseudo-instance first reports its target, as a reference built
                    // with 0 as its first argument, and then its ordinary references.
                    if (runtimeType != null && runtimeType.IsGCHandlePseudoType)
                    {
                        var handleTarget = comparison.GetGCHandleTarget(instance);
                        if (handleTarget != TypeInstanceId.Empty)
                        {
                            Int32 res;
                            GMV handleReference = new GMV(0, handleTarget);
                            if (d.TryGetValue(handleTarget, out res))
                            {
                                if (callback(handleReference, res, true, l) == ReferenceWalkerAction.Stop)
                                    return;
                            }
                            else
                            {
                                res = iIndex++;
                                d.Add(handleTarget, res);
                                switch (callback(handleReference, res, false, l))
                                {
                                    case ReferenceWalkerAction.Follow:
                                        nextLevelInstances.Add(handleTarget);
                                        break;
                                    case ReferenceWalkerAction.Stop:
                                        return;
                                }

                            }
                        }
                    }

                    this.referencesEnumerator.E(instance);
                    while (this.referencesEnumerator.MoveNext())
                    {
                        GMV reference = this.referencesEnumerator.Current;
                        var id = reference.D;
                        if (id != TypeInstanceId.Empty)
                        {
                            Int32 res;
                            if (d.TryGetValue(id, out res))
                            {
                                if (callback(reference, res, true, l) == ReferenceWalkerAction.Stop)
                                    return;
                            }
                            else
                            {
                                res = iIndex++;
                                d.Add(id, res);
                                switch (callback(reference, res, false, l))
                                {
                                    case ReferenceWalkerAction.Follow:
                                        nextLevelInstances.Add(id);
                                        break;
                                    case ReferenceWalkerAction.Stop:
                                        return;
                                }
                            }
                        }
                    }
                }

                // After each depth the current list is cleared and swapped with the next one. l
                // counts finished depths, so the walk ends when l reaches maxLevel or nothing was
                // queued. With Int32.MaxValue it ends only when the queue runs dry or a callback
                // stops it.
                currentLevelInstances.Clear();
                l++;


                if (l >= maxLevel || nextLevelInstances.Count == 0)
                    return;

                List<TypeInstanceId> tX = nextLevelInstances;
                nextLevelInstances = currentLevelInstances;
                currentLevelInstances = tX;
            }
        }

        /// <summary>
        /// Returns the set index of an instance, or -1 when it belongs to no set. The ignoreNew
        /// argument does not affect the result.
        /// </summary>
        private Int32 GetSetIndex(TypeInstanceId instanceId, bool ignoreNew)
        {
            Int32 res;
            if (setIndexMap.TryGetValue(instanceId, out res))
                return res;

            return -1;
        }

        /// <summary>
        /// Key for one issue per type and kind in UpdateIssues. Equality uses == on the types and
        /// compares IsIndirect. The hash adds both hashes, so Type must not be null.
        /// </summary>
        private struct IssueKey : IEquatable<IssueKey>
        {
            internal readonly Boolean IsIndirect;
            internal readonly ManagedType Type;

            internal IssueKey(ManagedType type, Boolean isIndirect)
            {
                this.Type = type;
                this.IsIndirect = isIndirect;
            }

            public bool Equals(IssueKey other)
            {
                return other.Type == this.Type && other.IsIndirect == this.IsIndirect;
            }

            public override bool Equals(Object obj)
            {
                return obj is IssueKey && this.Equals((IssueKey)obj);
            }

            public override int GetHashCode()
            {
                return this.Type.GetHashCode() + this.IsIndirect.GetHashCode();
            }
        }

        /// <summary>
        /// Unordered pair of instances. The constructor stores the one with the lower value first,
        /// so a pair built as (a, b) equals one built as (b, a).
        /// </summary>
        private struct InstancePair : IEquatable<InstancePair>
        {
            private TypeInstanceId First;
            private TypeInstanceId Second;

            internal InstancePair(TypeInstanceId first, TypeInstanceId second)
            {
                if (first.ToValue() < second.ToValue())
                {
                    this.First = first;
                    this.Second = second;
                }
                else
                {
                    this.First = second;
                    this.Second = first;
                }
            }

            public Boolean Equals(InstancePair other)
            {
                return this.First == other.First && this.Second == other.Second;
            }

            public override bool Equals(Object obj)
            {
                return obj is InstancePair && this.Equals((InstancePair)obj);
            }

            public override Int32 GetHashCode()
            {
                Int32 hashCode2 = this.Second.GetHashCode();
                // Second's hash is rotated by 16 bits before the XOR, so two ids with the same
                // hash h give h XOR rotate(h) instead of 0.
                return this.First.GetHashCode() ^ ((hashCode2 >> 16) | (hashCode2 << 16));
            }
        }

        /// <summary>
        /// Detail data for type- and filter-level texts. DuplicatedSize stays null while the size
        /// is unknown, which selects the in-progress or byte-less wording.
        /// </summary>
        private class DuplicateSetData
        {
            internal ExtendedSize? DuplicatedSize;
            internal Int32 InstanceCount;
            internal Boolean IsSetFilter;
            internal Boolean IsTrivial;
        }

        /// <summary>
        /// Counters for a whole issue kind. SetCount is refreshed by UpdateIssues, InstanceCount is
        /// used by potential duplicate issues, and DuplicatedSize is null until sizes are known,
        /// which makes the summary say the analysis is in progress. IsTrivial is fixed at
        /// construction and selects the trivial wording.
        /// </summary>
        private class DuplicatesData
        {
            private Int32 instanceCount;
            private Int32 setCount;
            private readonly Boolean isTrivial;

            private ExtendedSize? duplicatedSize;

            internal DuplicatesData(Boolean isTrivial)
            {
                this.isTrivial = isTrivial;
            }

            public ExtendedSize? DuplicatedSize
            {
                get { return this.duplicatedSize; }
                set { this.duplicatedSize = value; }
            }

            public Int32 InstanceCount
            {
                get { return this.instanceCount; }
                internal set { this.instanceCount = value; }
            }

            public Int32 SetCount
            {
                get { return this.setCount; }
                internal set { this.setCount = value; }
            }

            public Boolean IsTrivial
            {
                get { return this.isTrivial; }
            }
        }

        /// <summary>
        /// Issue data for one managed type and one kind, holding its sets in a HashSet.
        /// instanceCount is kept equal to the sum of the sets' instance counts by AddSet, RemoveSet
        /// and HV, and XV exposes it. UpdateDuplicateSets removes the issue when that count reaches
        /// 0.
        /// </summary>
        private class DuplicatesTypeIssue : QYV
        {
            private Int32 instanceCount;

            private DuplicatesData issueData;

            private ManagedType type;
            private ExtendedSize? duplicatesSize;
            private HashSet<DuplicateInstancesSet> sets = new HashSet<DuplicateInstancesSet>();

            internal DuplicatesTypeIssue(ManagedType type, DuplicatesData issueData)
            {
                this.type = type;
                this.issueData = issueData;
            }

            public ExtendedSize? DuplicatesSize
            {
                get { return this.duplicatesSize; }
                set { this.duplicatesSize = value; }
            }

            /// <summary>
            /// Yields one entry per instance. All entries of one set share a single link array that
            /// points to that set.
            /// </summary>
            internal override IEnumerable<OYV> KV
            {
                get
                {
                    foreach (DuplicateInstancesSet i in this.sets)
                    {
                        IssueLink[] links = new IssueLink[] { new DuplicateSetIssueLink(i, false) };
                        foreach (TypeInstanceId id in i.Instances)
                        {
                            yield return new OYV { K = id, V = null, W = links };
                        }
                    }
                }
            }

            /// <summary>
            /// Every instance of every set, set by set.
            /// </summary>
            internal override IEnumerable<TypeInstanceId> VV
            {
                get
                {
                    foreach (DuplicateInstancesSet i in this.sets)
                    {
                        foreach (TypeInstanceId id in i.Instances)
                        {
                            yield return id;
                        }
                    }
                }
            }

            internal override Int32 XV
            {
                get { return this.instanceCount; }
            }

            internal override Boolean WV
            {
                get { return false; }
            }

            internal ICollection<DuplicateInstancesSet> Sets
            {
                get { return this.sets; }
            }

            internal DuplicatesData IssueData
            {
                get { return this.issueData; }
                set { this.issueData = value; }
            }

            internal override ManagedType T
            {
                get { return this.type; }
            }

            /// <summary>
            /// Adds a set only once. A repeated call returns false and leaves instanceCount
            /// unchanged, so UpdateIssues reports a change only for new sets.
            /// </summary>
            internal Boolean AddSet(DuplicateInstancesSet set)
            {
                if (sets.Contains(set))
                    return false;

                sets.Add(set);
                instanceCount += set.Instances.Count;

                return true;
            }

            /// <summary>
            /// Linear search through every set's instances.
            /// </summary>
            internal override Boolean DV(TypeInstanceId instanceId)
            {
                foreach (DuplicateInstancesSet i in this.sets)
                {
                    if (i.Instances.Contains(instanceId))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Subtracts the set's instance count only when the set was actually present.
            /// </summary>
            internal Boolean RemoveSet(DuplicateInstancesSet set)
            {
                if (this.sets.Remove(set))
                {
                    instanceCount -= set.Instances.Count;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Removes from each set the instances for which predicate returns true, passes the
            /// kept ids to the set's M, and lowers instanceCount by the number removed. For
            /// example, if 2 of 5 instances match, 3 are kept and the count drops by 2. Sets with
            /// nothing removed are left untouched.
            /// </summary>
            internal override void HV(Predicate<OYV> predicate)
            {
                foreach (DuplicateInstancesSet i in this.sets)
                {
                    IssueLink[] links = new IssueLink[] { new DuplicateSetIssueLink(i, false) };
                    List<TypeInstanceId> ids = new List<TypeInstanceId>(i.Instances.Count);
                    foreach (TypeInstanceId id in i.Instances)
                    {
                        if (!predicate(new OYV { K = id, V = null, W = links }))
                        {
                            ids.Add(id);
                        }
                    }

                    if (ids.Count < i.Instances.Count)
                    {
                        instanceCount -= i.Instances.Count - ids.Count;
                        i.M(ids.ToArray());
                    }

                }
            }
        }

        /// <summary>
        /// Texts and the single-set filter issue for direct duplicate sets. The constructor picks
        /// the trivial or full issue id and name.
        /// </summary>
        private class DuplicateInstancesIssue : DuplicateIssueBase
        {
            internal DuplicateInstancesIssue(Boolean isTrivial)
                : base(isTrivial ? InstanceIssueIds.TrivialDuplicateInstance : InstanceIssueIds.DuplicateInstance, AnalysisInfoLevel.Information, 70, isTrivial ? "Duplicate instances (trivial only)" : "Duplicate instances")
            {
            }

            /// <summary>
            /// Chooses text by detail level. Summary and type texts fall back to the in-progress
            /// wording while the relevant DuplicatedSize is null. Singular or plural types and sets
            /// are picked from IssueLinks.Count and SetCount.
            /// </summary>
            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                IssueDetailsLevel level = foundIssue.DetailsLevel;
                switch (level)
                {
                    case IssueDetailsLevel.Summary:
                        {
                            const string formatTextRes = "One type has {1} instances ({2:N0} sets, {3:N0} duplicated bytes). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the type below for more information.";
                            const string formatTextsRes = "{0:N0} types have {1} instances ({2:N0} sets, {3:N0} duplicated bytes). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the types below for more information.";
                            const string formatTextSingleNewRes = "One type has {1} instances (1 set, {3:N0} duplicated bytes). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the type below for more information.";
                            const string formatTextsSingleNewRes = "{0:N0} types have {1} instances (1 set, {3:N0} duplicated bytes). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the types below for more information.";

                            DuplicatesData intraData = (DuplicatesData)foundIssue.Data;
                            String text;
                            // Format arguments are {0} the type count from foundIssue.Count, {1}
                            // the duplicate wording, {2} SetCount and {3} the bytes. The
                            // single-set texts write "1 set" in place of {2}.
                            if (foundIssue.IssueLinks.Count == 1)
                            {
                                if (intraData.SetCount != 1)
                                    text = formatTextRes;
                                else
                                    text = formatTextSingleNewRes;
                            }
                            else
                            {
                                if (intraData.SetCount != 1)
                                    text = formatTextsRes;
                                else
                                    text = formatTextsSingleNewRes;
                            }

                            String instancesTxt = GetInstancesText(intraData.IsTrivial);

                            ExtendedSize? bytesCount = intraData.DuplicatedSize;
                            if (bytesCount != null)
                            {
                                return FormattedText.FromPlain(
                                String.Format(
                                    formatProvider,
                                    text,
                                    foundIssue.Count,
                                    instancesTxt,
                                    intraData.SetCount,
                                    bytesCount.Value.BytesCount
                                    )
                                    );
                            }
                            else
                            {
                                // The in-progress texts use only {0}; SetCount is passed but not
                                // shown.
                                const string formatTextDelayedRes = "One type with duplicate instances has been found (analysis in progress). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the type below for more information.";
                                const string formatTextsDelayedRes = "{0:N0} types with duplicate instances have been found (analysis in progress). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the types below for more information.";

                                if (foundIssue.IssueLinks.Count == 1)
                                    text = formatTextDelayedRes;
                                else
                                    text = formatTextsDelayedRes;

                                return FormattedText.FromPlain(
                                String.Format(
                                    formatProvider,
                                    text,
                                    foundIssue.Count,
                                    intraData.SetCount
                                    )
                                    );
                            }
                        }
                    case IssueDetailsLevel.Type:
                        {
                            // The one-set text takes the wording as {0} and the bytes as {1}; the
                            // many-sets text moves them to {1} and {2}, after the count.
                            const string formatTextOneSetRes = "This type has one set of {0} instances, consuming up to {1:N0} additional bytes. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance set below for more information.";
                            const string formatTextManySetsRes = "This type has {0:N0} sets of {1} instances, consuming up to {2:N0} additional bytes. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance sets below for more information.";
                            const string formatTextDelayedOneSetRes = "One set of {0} instances has been found for this type (analysis in progress). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance set below for more information.";
                            const string formatTextDelayedManySetsRes = "{0:N0} sets of {1} instances have been found for this type (analysis in progress). Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance sets below for more information.";

                            DuplicateSetData itypeIssueData = (DuplicateSetData)foundIssue.Data;
                            String itypeInstancesTxt = GetInstancesText(itypeIssueData.IsTrivial);

                            ExtendedSize? bytesCount = itypeIssueData.DuplicatedSize;
                            if (bytesCount != null)
                            {
                                if (foundIssue.IssueLinks.Count == 1)
                                    return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextOneSetRes,
                                        itypeInstancesTxt,
                                        bytesCount.Value.BytesCount
                                        )
                                        );
                                else
                                    return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextManySetsRes,
                                        foundIssue.Count,
                                        itypeInstancesTxt,
                                        bytesCount.Value.BytesCount
                                        )
                                        );
                            }
                            else
                            {
                                if (foundIssue.IssueLinks.Count == 1)
                                    return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextDelayedOneSetRes,
                                        itypeInstancesTxt
                                        )
                                        );
                                else
                                    return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextDelayedManySetsRes,
                                        foundIssue.Count,
                                        itypeInstancesTxt
                                        )
                                        );
                            }
                        }
                    case IssueDetailsLevel.Filter:
                        {
                            const string formatTextOneNewRes = "This filter has one {1} instance. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance set below for more information.";
                            const string formatTextOneRes = "This filter has {0:N0} {1} instances in one set. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance set below for more information.";
                            const string formatTextManyNewRes = "This filter has {0:N0} {1} instances in {2:N0} sets. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the instance sets below for more information.";

                            const string formatTextAllNewRes = "All {0:N0} instances of this filter are duplicates, consuming up to {2:N0} additional bytes.";
                            const string formatTextAllNewNoBytesRes = "All {0:N0} instances of this filter are duplicates.";

                            DuplicateSetData itypeIssueData = (DuplicateSetData)foundIssue.Data;
                            String itypeInstancesTxt = GetInstancesText(itypeIssueData.IsTrivial);

                            // A filter on exactly one set shows that set's instance count and,
                            // when known, its bytes as {2}. The wording argument is passed but not
                            // shown by these two texts.
                            if (itypeIssueData.IsSetFilter)
                            {
                                ExtendedSize? bytesCount = itypeIssueData.DuplicatedSize;
                                if (bytesCount != null)
                                    return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextAllNewRes,
                                        itypeIssueData.InstanceCount,
                                        itypeInstancesTxt,
                                        bytesCount.Value.BytesCount
                                        )
                                        );
                                else
                                    return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextAllNewNoBytesRes,
                                        itypeIssueData.InstanceCount,
                                        itypeInstancesTxt
                                        )
                                        );
                            }
                            else
                            {
                                // Other filters pick a text by foundIssue.Count and InstanceCount.
                                // With one set and one instance, the singular text is used.
                                if (foundIssue.Count == 1)
                                {
                                    if (itypeIssueData.InstanceCount == 1)
                                        return FormattedText.FromPlain(
                                            String.Format(
                                                formatProvider,
                                                formatTextOneNewRes,
                                                itypeIssueData.InstanceCount,
                                                itypeInstancesTxt
                                                )
                                                );
                                    else
                                        return FormattedText.FromPlain(
                                            String.Format(
                                                formatProvider,
                                                formatTextOneRes,
                                                itypeIssueData.InstanceCount,
                                                itypeInstancesTxt
                                                )
                                                );
                                }
                                else
                                    return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextManyNewRes,
                                        itypeIssueData.InstanceCount,
                                        itypeInstancesTxt,
                                        foundIssue.Count
                                        )
                                        );
                            }
                        }
                    case IssueDetailsLevel.Instance:
                        const String formatTextNew = "This instance is part of a set of duplicate instances, consuming up to {0:N0} additional bytes.\r\nInvestigate the instance set below for more information.";
                        const String formatTextOldNew = "This instance is part of a set of duplicate instances.\r\nInvestigate the instance set below for more information.";

                        // Shows the bytes of the instance's set when the issue has exactly one
                        // DuplicateSetIssueLink and that set's size is known; otherwise it shows
                        // the text without bytes.
                        if (foundIssue.IssueLinks.Count == 1)
                        {
                            DuplicateSetIssueLink dsg = foundIssue.IssueLinks[0] as DuplicateSetIssueLink;
                            if (dsg != null)
                            {
                                ExtendedSize? bytesCount = dsg.InstancesSet.DuplicatedSize;
                                if (bytesCount != null)
                                    return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextNew,
                                        bytesCount.Value.BytesCount
                                        )
                                        );
                                else
                                    return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextOldNew
                                        )
                                        );
                            }
                        }

                        return FormattedText.FromPlain(formatTextOldNew);
                    default:
                        throw new ArgumentException("Unknown detailsLevel");
                }
            }

            /// <summary>
            /// A filter on exactly one set gets no links, a link count of 0, and the set's own
            /// instance count and size.
            /// </summary>
            protected override FoundAnalysisIssue CreateSetFilterIssue(TypeInstancesFilterDefinition filterDefinition, DuplicateInstancesSetFilterDefinition setFilter, CombinedIssueSource source)
            {
                DuplicateInstancesSet set = setFilter.InstancesSet;
                return new FoundAnalysisIssue(IssueDetailsLevel.Filter, filterDefinition, this, source, ArrayUtilities<IssueLink>.EmptyCollection, 0,
                    new DuplicateSetData
                    {
                        InstanceCount = set.Instances.Count,
                        IsSetFilter = true,
                        DuplicatedSize = set.DuplicatedSize,
                        IsTrivial = false
                    }
                    );
            }

            /// <summary>
            /// Wording placed into the texts according to the issue data's IsTrivial flag.
            /// </summary>
            private static String GetInstancesText(Boolean isTrivial)
            {
                if (!isTrivial)
                    return "duplicate";

                return "trivial duplicate";
            }
        }

        /// <summary>
        /// Builds the filter-, summary- and type-level issues for both direct and held duplicates.
        /// Subclasses supply only the texts and the single-set filter issue.
        /// </summary>
        private abstract class DuplicateIssueBase : AnalysisIssue
        {
            protected abstract FoundAnalysisIssue CreateSetFilterIssue(TypeInstancesFilterDefinition filterDefinition, DuplicateInstancesSetFilterDefinition setFilter, CombinedIssueSource source);

            internal DuplicateIssueBase(AnalysisIssueId issueId, AnalysisInfoLevel infoLevel, Int32 priority, String name)
                : base(issueId, infoLevel, priority, name, null, null, null, true)
            {
            }

            public override Boolean IncludeLevel(IssueDetailsLevel level)
            {
                return true;
            }

            /// <summary>
            /// Builds a filter-level issue. For each set, it counts the instances for which
            /// comparison.XH(filter, id) is true, passes them to sourceBuilder.N, and links every
            /// set with at least one such instance. Returns null when no instance matches.
            /// isTrivial ends up taken from the last issue seen.
            /// </summary>
            internal override FoundAnalysisIssue A(
                ITypeInstancesFilter filter,
                ManagedType type,
                IList<IssueData> issues,
                ProfilerComparison comparison,
                OpInfoToken token
                )
            {
                DuplicateInstancesSetFilterDefinition setFilter = filter.Definition as DuplicateInstancesSetFilterDefinition;
                Boolean isSetFilter = setFilter != null;
                Boolean isSingleType = filter.Definition != null && filter.Definition.IsSingleType;

                MFV sourceBuilder = new MFV(comparison, 100);
                List<IssueLink> links = new List<IssueLink>();
                Int32 totalInstances = 0;
                Boolean isTrivial = false;

                foreach (DuplicatesTypeIssue issue in issues)
                {
                    isTrivial = issue.IssueData.IsTrivial;
                    foreach (DuplicateInstancesSet set in issue.Sets)
                    {
                        Int32 includedCount = 0;
                        foreach (TypeInstanceId instanceId in set.Instances)
                        {
                            token.CheckCancelled();
                            if (comparison.XH(filter, instanceId))
                            {
                                includedCount++;
                                sourceBuilder.N(instanceId);
                            }
                        }

                        if (includedCount > 0)
                        {
                            // The link's flag is true unless the filter covers a single type.
                            links.Add(new DuplicateSetIssueLink(set, !isSingleType));
                            totalInstances += includedCount;
                        }
                    }
                }

                if (totalInstances > 0)
                {
                    TypeInstancesFilterDefinition filterDefinition = TypeInstancesFilterDefinition.Combine(CreateFilter(null), filter.Definition);
                    // When the filter is itself a set filter and the only match is that very set
                    // (same reference), the subclass builds the single-set issue instead.
                    if (isSetFilter && links.Count == 1 && Object.ReferenceEquals(((DuplicateSetIssueLink)links[0]).InstancesSet, setFilter.InstancesSet))
                        return this.CreateSetFilterIssue(filterDefinition, setFilter, sourceBuilder.A());

                    Int32 linkCount;
                    ReadOnlyCollection<IssueLink> issueLinks = AnalysisIssue.B(links, out linkCount);
                    IssueLink filterLink = AnalysisIssue.L(filter, filterDefinition);
                    return new FoundAnalysisIssue(IssueDetailsLevel.Filter, filterDefinition, this, sourceBuilder.A(), filterLink, issueLinks, linkCount,
                        new DuplicateSetData
                        {
                            InstanceCount = totalInstances,
                            IsTrivial = isTrivial
                        }
                        );
                }

                return null;
            }

            /// <summary>
            /// Summary issue: one link per type issue, carrying its sets and type size. The data is
            /// the first issue's shared DuplicatesData.
            /// </summary>
            internal override FoundAnalysisIssue S(CombinedIssueSource source, IList<IssueData> issues)
            {
                DuplicatesData issueData = null;
                List<IssueLink> links = new List<IssueLink>();
                foreach (DuplicatesTypeIssue issue in issues)
                {
                    links.Add(new DuplicatesTypeIssueLink(IssueId, issue.T, issue.Sets, issue.DuplicatesSize));
                    if (issueData == null)
                        issueData = issue.IssueData;
                }

                Int32 linkCount;
                ReadOnlyCollection<IssueLink> issueLinks = AnalysisIssue.B(links, out linkCount);
                return new FoundAnalysisIssue(IssueDetailsLevel.Summary, CreateFilter(null), this, source, issueLinks, linkCount, issueData);
            }

            /// <summary>
            /// Type-level issue: one link per set across all the given issues. The size and trivial
            /// flag come from the first issue.
            /// </summary>
            internal override FoundAnalysisIssue T(ProfilerComparison comparison, ManagedType type, CombinedIssueSource source, IList<IssueData> issues, OpInfoToken token)
            {
                DuplicateSetData issueData = null;
                List<IssueLink> links = new List<IssueLink>();
                foreach (DuplicatesTypeIssue issue in issues)
                {
                    foreach (DuplicateInstancesSet set in issue.Sets)
                    {
                        links.Add(new DuplicateSetIssueLink(set, false));
                    }

                    if (issueData == null)
                    {
                        issueData = new DuplicateSetData
                        {
                            IsSetFilter = false,
                            DuplicatedSize = issue.DuplicatesSize,
                            IsTrivial = issue.IssueData.IsTrivial
                        };
                    }
                }

                Int32 linkCount;
                ReadOnlyCollection<IssueLink> issueLinks = AnalysisIssue.B(links, out linkCount);
                return new FoundAnalysisIssue(IssueDetailsLevel.Type, CreateFilter(new PersistableType(comparison, type)), this, source, issueLinks, linkCount, issueData);
            }
        }

        /// <summary>
        /// Texts and the single-set filter issue for sets fully held by another set, registered
        /// with the IndirectInformation level.
        /// </summary>
        private class HeldDuplicateInstancesIssue : DuplicateIssueBase
        {
            internal HeldDuplicateInstancesIssue(Boolean isTrivial)
                : base(isTrivial ? InstanceIssueIds.TrivialIndirectDuplicateInstance : InstanceIssueIds.IndirectDuplicateInstance, AnalysisInfoLevel.IndirectInformation, 70, isTrivial ? "Held duplicate instances (trivial only)" : "Held duplicate instances")
            {
            }

            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                IssueDetailsLevel level = foundIssue.DetailsLevel;
                switch (level)
                {
                    case IssueDetailsLevel.Summary:
                        {
                            const String formatTextRes = "One type has {1:N0} sets of duplicate instances that are held by other duplicate instances.\r\nInvestigate the type below for more information.";
                            const String formatTextsRes = "{0:N0} types have {1:N0} sets of duplicate instances that are held by other duplicate instances.\r\nInvestigate the types below for more information.";

                            const String formatTextSingleRes = "One type has one set if duplicate instances that are held by other duplicate instances.\r\nInvestigate the type below for more information.";
                            const String formatTextsSingleRes = "{0:N0} types have {1:N0} sets of duplicate instances that are held by other duplicate instances.\r\nInvestigate the types below for more information.";


                            DuplicatesData issueData = (DuplicatesData)foundIssue.Data;
                            String text;
                            // Summary arguments are {0} IssueLinks.Count and {1} SetCount. The
                            // plural single-set text is identical to the plural text.
                            if (foundIssue.IssueLinks.Count == 1)
                            {
                                if (issueData.SetCount != 1)
                                    text = formatTextRes;
                                else
                                    text = formatTextSingleRes;
                            }
                            else
                            {
                                if (issueData.SetCount != 1)
                                    text = formatTextsRes;
                                else
                                    text = formatTextsSingleRes;
                            }

                            return
                                FormattedText.FromPlain(
                                String.Format(
                                    formatProvider,
                                    text,
                                    foundIssue.IssueLinks.Count,
                                    issueData.SetCount
                                    )
                                    );
                        }
                    case IssueDetailsLevel.Type:
                        const String formatTextRes2 = "This type has {0:N0} sets of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance sets below for more information.";

                        return FormattedText.FromPlain(
                                String.Format(
                                    formatProvider,
                                    formatTextRes2,
                                    foundIssue.IssueLinks.Count
                                    )
                                    );
                    case IssueDetailsLevel.Filter:
                        const String formatTextRes3 = "This filter has one set of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance set below for more information.";
                        const String formatTextRes4 = "This filter has {0:N0} sets of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance sets below for more information.";
                        const String formatTextRes5 = "All {0:N0} instances of this {1} are duplicates that are held by another set of duplicated instances.\r\nInvestigate the instance set below to get information about the other duplicate instances.";
                        const String formatTextRes7 = "This filter has one set of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance sets below for more information.";
                        // In this branch level is always Filter, so {1} in the all-instances text
                        // becomes "filter". That text is used when the linked set has no holder of
                        // its own, which is true of a holder chosen as the top of its chain.
                        DuplicateSetData info = foundIssue.Data as DuplicateSetData;
                        if (info != null && info.IsSetFilter)
                        {
                            DuplicateSetIssueLink dsg = foundIssue.IssueLinks[0] as DuplicateSetIssueLink;
                            if (dsg != null && dsg.InstancesSet.FullyHeldBy == null)
                            {
                                return FormattedText.FromPlain(
                                        String.Format(
                                            formatProvider,
                                            formatTextRes5,
                                            info.InstanceCount,
                                            level == IssueDetailsLevel.Type ? "type" : "filter"
                                            )
                                            );
                            }
                            else
                                return FormattedText.FromPlain(
                                        formatTextRes3
                                        );
                        }

                        // With links the count text is used; with none, the fixed singular text.
                        if (foundIssue.IssueLinks.Count != 0)
                            return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextRes4,
                                        foundIssue.IssueLinks.Count
                                        )
                                        );
                        return FormattedText.FromPlain(
                                        formatTextRes7
                                        );

                    case IssueDetailsLevel.Instance:
                        const string formatTextRes6 = "This instance is part of a set of duplicate instances that are held by other duplicated instances.\r\nInvestigate the instance set below for more information.";

                        if (foundIssue.IssueLinks.Count == 1 && foundIssue.IssueLinks[0] is DuplicateSetIssueLink)
                            return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatTextRes6
                                        )
                                        );

                        return FormattedText.FromPlain(
                                    formatTextRes6
                                        );
                    default:
                        throw new ArgumentException("Unknown detailsLevel");
                }
            }

            /// <summary>
            /// Links the filtered set to its holder, flagged true, or gives no links when it has
            /// none; the link count follows.
            /// </summary>
            protected override FoundAnalysisIssue CreateSetFilterIssue(TypeInstancesFilterDefinition filterDefinition, DuplicateInstancesSetFilterDefinition setFilter, CombinedIssueSource source)
            {
                IList<IssueLink> links = null;

                DuplicateInstancesSet set = setFilter.InstancesSet;
                if (set.FullyHeldBy != null)
                    links = new IssueLink[] { new DuplicateSetIssueLink(set.FullyHeldBy, true) };

                return new FoundAnalysisIssue(IssueDetailsLevel.Filter, filterDefinition, this, source, XEV.S<IssueLink>(links), links != null ? links.Count : 0,
                    new DuplicateSetData
                    {
                        InstanceCount = set.Instances.Count,
                        IsSetFilter = true,
                        DuplicatedSize = set.DuplicatedSize,
                        IsTrivial = false
                    }
                    );

            }
        }

        /// <summary>
        /// One group of instances sharing a reference hash at one depth. IsFinal stays true only
        /// while every member has the same wildcard hash. HasDeepReferences becomes true if any
        /// member reaches beyond the depth.
        /// </summary>
        private class NewData
        {
            internal Boolean HasDeepReferences;
            internal Boolean IsFinal;



            internal UEV<TypeInstanceId> Instances;
            internal Hash128 WildcardHash;
        }

        /// <summary>
        /// Issue for candidate lists that were never resolved. It cannot create filters and has no
        /// instance-level entry.
        /// </summary>
        private class PotentialDuplicateInstancesIssue : AnalysisIssue
        {
            internal PotentialDuplicateInstancesIssue()
                : base(TypeIssueIds.PotentialDuplicateInstance, AnalysisInfoLevel.Pending, 70, "Possible duplicate instances", null, null, null, true)
            {
            }

            public override Boolean CanCreateFilter
            {
                get { return false; }
            }

            public override FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
            {
                IssueDetailsLevel level = foundIssue.DetailsLevel;
                switch (level)
                {
                    case IssueDetailsLevel.Summary:
                        {
                            DuplicatesData issueData = (DuplicatesData)foundIssue.Data;

                            const String formatTextRes = "One type with possibly duplicate instances has been found. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the type below for more information.";
                            const String formatTextsRes = "{0:N0} types with possibly duplicate instances have been found. Duplicate instances can cause unnecessary memory consumption.\r\nInvestigate the types below for more information.";

                            String text;
                            if (foundIssue.IssueLinks.Count == 1)
                                text = formatTextRes;
                            else
                                text = formatTextsRes;

                            return
                                FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        text,
                                        foundIssue.Count
                                        )
                                    );
                        }
                    case IssueDetailsLevel.Type:
                        {
                            DuplicatesData issueData = (DuplicatesData)foundIssue.Data;

                            if (issueData.SetCount == 1)
                            {
                                const String formatText = "One set with {0:N0} possibly duplicate instances has been found for this type. Duplicate instances can cause unnecessary memory consumption.\r\nDetect duplicates for more information.";
                                return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatText,
                                        issueData.InstanceCount
                                        )
                                    );

                            }
                            else
                            {
                                const String formatText = "{0:N0} sets with {1:N0} possibly duplicate instances have been found for this type. Duplicate instances can cause unnecessary memory consumption.\r\nDetect duplicates for more information.";
                                return FormattedText.FromPlain(
                                    String.Format(
                                        formatProvider,
                                        formatText,
                                        issueData.SetCount,
                                        issueData.InstanceCount
                                        )
                                    );
                            }
                        }
                    case IssueDetailsLevel.Filter:
                        {
                            DuplicatesData issueData2 = (DuplicatesData)foundIssue.Data;
                            const String formatText = "This filter has {0:N0} possibly duplicate instances in one set. Duplicate instances can cause unnecessary memory consumption.\r\nDetect duplicates for more information.";
                            const String formatText2 = "This filter has {0:N0} possibly duplicate instances in {1:N0} sets. Duplicate instances can cause unnecessary memory consumption.\r\nDetect duplicates for more information.";

                            if (issueData2.SetCount == 1)
                            {
                                return FormattedText.FromPlain(
                                String.Format(
                                    formatProvider,
                                    formatText,
                                    issueData2.InstanceCount
                                    )
                                );
                            }
                            else
                            {
                                return FormattedText.FromPlain(
                                String.Format(
                                    formatProvider,
                                    formatText2,
                                    issueData2.InstanceCount,
                                    issueData2.SetCount
                                    )
                                );
                            }
                        }
                    default:
                        throw new ArgumentException("Invalid detailsLevel");
                }
            }

            public override Boolean IncludeLevel(IssueDetailsLevel level)
            {
                return level != IssueDetailsLevel.Instance;
            }

            /// <summary>
            /// Sums the set and instance counts of every issue whose type the filter includes and
            /// whose L is a DuplicatesData. Returns null when no such type is found.
            /// </summary>
            internal override FoundAnalysisIssue A(
                ITypeInstancesFilter filter,
                ManagedType type,
                IList<IssueData> issues,
                ProfilerComparison comparison,
                OpInfoToken token
                )
            {
                Boolean includeType = filter.Definition != null ? filter.Definition.IsSingleType : false;

                Int32 totalInstances = 0;
                Int32 totalSets = 0;

                MFV setBuilder = new MFV(comparison, 100);

                List<ManagedType> foundTypes = new List<ManagedType>();
                foreach (BYV xV in issues)
                {
                    if (!filter.IsTypeIncluded(xV.T))
                        continue;

                    var iti = xV.L as DuplicatesData;
                    if (iti != null)
                    {
                        totalSets += iti.SetCount;
                        totalInstances += iti.InstanceCount;

                        foundTypes.Add(xV.T);

                        setBuilder.M(xV.T);
                    }
                }

                if (foundTypes.Count > 0)
                {
                    IssueLink link = new PotentialDuplicateIssueLink(foundTypes);
                    List<IssueLink> items = new List<IssueLink>();
                    foreach (ManagedType ps in foundTypes)
                    {
                        items.Add(new TypeIssueLink(ps));
                    }
                    Int32 linkCount;
                    var issueLinks = AnalysisIssue.B(items, out linkCount);

                    return new FoundAnalysisIssue(IssueDetailsLevel.Filter, null, this, setBuilder.A(), link, issueLinks, linkCount, new DuplicatesData(false) { InstanceCount = totalInstances, SetCount = totalSets });
                }
                return null;
            }

            /// <summary>
            /// Summary with a link that carries no type. Its count is the number of types in the
            /// source.
            /// </summary>
            internal override FoundAnalysisIssue S(CombinedIssueSource source, IList<IssueData> issues)
            {
                Int32 linkCount;
                var issueLinks = AnalysisIssue.Q(issues, out linkCount);

                return new FoundAnalysisIssue(IssueDetailsLevel.Summary, null, this, source, new PotentialDuplicateIssueLink((ManagedType)null), issueLinks, source.Types.Count, null);
            }

            /// <summary>
            /// Type-level issue whose data is the L of the only issue, or null when there is not
            /// exactly one issue.
            /// </summary>
            internal override FoundAnalysisIssue T(ProfilerComparison comparison, ManagedType type, CombinedIssueSource source, IList<IssueData> issues, OpInfoToken token)
            {
                Object v = null;
                if (issues.Count == 1)
                {
                    BYV bpo = issues[0] as BYV;
                    if (bpo != null)
                        v = bpo.L;
                }
                return new FoundAnalysisIssue(IssueDetailsLevel.Type, null, this, source, new PotentialDuplicateIssueLink(type), null, issues.Count, v);
            }
        }

        /// <summary>
        /// visitedInstanceIndex is the discovery order of the reported instance, hasVisited says it
        /// was seen earlier in the walk, and currLevel is the depth of the instance whose
        /// references are being reported.
        /// </summary>
        private delegate ReferenceWalkerAction ReferenceCallback(GMV instanceId, Int32 visitedInstanceIndex, Boolean hasVisited, Int32 currLevel);

        /// <summary>
        /// Trivial and SelectedTypes are bits that combine into TrivialSelectedTypes (3). Full is a
        /// bit of its own, so a test for the SelectedTypes bit is false in Full mode.
        /// </summary>
        [Flags]
        private enum DuplicateAnalysisMode
        {
            None = 0,
            Trivial = 1,
            SelectedTypes = 2,
            TrivialSelectedTypes = 3,
            Full = 4
        }

        private enum SizeState
        {
            Unknown,
            Partial,
            Complete
        }

        /// <summary>
        /// The values 0 to 4 match the codes CollectNewData appends to its hash: 0 for a known set,
        /// 1 for a pending list, 2 for any other instance, 3 for a visited instance and 4 for a
        /// change of depth.
        /// </summary>
        private enum ReferenceCode
        {
            KnownSet,
            PendingList,
            Other,
            Visited,
            LevelChange
        }
    }
}
