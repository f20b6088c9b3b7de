/*
 * Compares a primary and a secondary process snapshot, updates instance filters, builds compressed
 * call stacks and searches for the root paths that keep instances alive. The async methods either
 * take this object's read lock or decide under SyncRoot whether work is needed. They then run the
 * heavy work through Task.Run with the operation token's cancellation token, and the locks stay
 * held until that work finishes. GetInstanceRootPaths is an iterator that holds the read lock
 * while it yields. For each requested instance it does a breadth-first walk over referenced
 * instances and yields one path per usable referrer of each matching root.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory
{
    public partial class ProfilerComparison : ReadWriteSynchronized, IDisposable
    {

        /// <summary>
        /// Wraps the single filter in a one-element array so the batch UpdateFilter can run it, and
        /// returns the first element of the result. The read lock is held until the background work
        /// completes.
        /// </summary>
        public async Task<ComparedFilterInfo> UpdateFilterAsync(TypeInstancesFilterDefinition filter, OpInfoToken operationToken)
        {
            Check.ArgumentNotNull(filter, nameof(filter));
            using (this.EnterRead())
            {
                operationToken.Start("Updating filter", true);
                return (await Task.Run(() => this.UpdateFilter(new[] { filter }, operationToken), operationToken.CancellationToken).ConfigureAwait(false))[0];
            }
        }

        public async Task UpdateFiltersAsync(IList<TypeInstancesFilterDefinition> filters, OpInfoToken operationToken)
        {
            Check.ArgumentNotNull(filters, nameof(filters));
            using (this.EnterRead())
            {
                // Without a primary snapshot the filters are not updated at all, whereas
                // UpdateFilterAsync has no such check.
                if (this.PrimarySnapshot != ProcessSnapshotHeader.Empty)
                {
                    await Task.Run(() => this.UpdateFilter(filters, operationToken), operationToken.CancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs a comparison only when the stored comparison state differs from the requested one.
        /// The decision is made under SyncRoot, but the work itself runs outside it.
        /// </summary>
        public async Task UpdateComparisonAsync(
            ProcessSnapshotHeader primarySnapshot,
            ProcessSnapshotHeader secondarySnapshot,
            ManagedRuntime comparisonRuntime,
            ManagedAppDomain comparisonAppDomain,
            ManagedThread comparisonThread,
            TypeInstancesFilterDefinition filter,
            OpInfoToken token)
        {
            bool comparisonMustProceed = false;
            lock (this.SyncRoot)
            {
                // Called inside the lock before any comparison state is read, so the checks below
                // see whatever state this call leaves.
                this.ManagedComparison();

                // Any one differing input forces a new comparison. The filter uses object.Equals,
                // so two null filters count as equal and a null compared with a non-null filter
                // forces an update.
                comparisonMustProceed = !this.ComparisonUpToDate
                    || this.ComparedSnapshotsInvalid(primarySnapshot, secondarySnapshot)
                    || this.ComparisonRuntime != comparisonRuntime
                    || this.ComparisonAppDomain != comparisonAppDomain
                    || this.ComparisonThread != comparisonThread
                    || !object.Equals(this.Filter, filter);
            }
            if (comparisonMustProceed)
            {
                token.Start("Comparing snapshots", true);
                this.OnComparisonStarted(EventArgs.Empty);
                using (var header = this.UpdateComparedHeader())
                {
                    // Captured once so the same profiler data instance is both read-locked and
                    // passed to the comparison.
                    var profilerData = this.ProfilerDataSnapshot;
                    using (var readLock = profilerData.EnterRead())
                    {
                        // The header and the profiler-data read lock are disposed only after this
                        // awaited work has finished or thrown.
                        await Task.Run(() => this.CompareAndUpdateProfiles(primarySnapshot, secondarySnapshot, comparisonRuntime, comparisonAppDomain, comparisonThread, filter, header, profilerData, token), token.CancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on every successful path. Any failure marks the update as failed, raises
        /// the failure event and rethrows.
        /// </summary>
        public async Task<bool> UpdateComparisonAsync(
            ProcessSnapshotHeader primarySnapshot,
            ProcessSnapshotHeader secondarySnapshot,
            OpInfoToken token,
            ManagedRuntime comparisonRuntime,
            ManagedAppDomain comparisonAppDomain,
            ManagedThread comparisonThread,
            TypeInstancesFilterDefinition filter)
        {
            // UpdateRegion.End in the finally block pairs with this call on every exit path,
            // including a rethrow.
            UpdateRegion.Begin();
            try
            {
                // The snapshot update task is started before EnterSnapshotsUpdate is entered, and
                // awaited inside that scope.
                var updateSnapshotsTask = this.UpdateComparedSnapshotsAsync(primarySnapshot, secondarySnapshot, token);

                using (this.EnterSnapshotsUpdate())
                {
                    await updateSnapshotsTask;
                }

                // Unlike the other overload, snapshots are not compared here, because
                // UpdateComparedSnapshotsAsync has just handled them.
                bool comparisonWasUpToDate = this.ComparisonUpToDate
                    && this.ComparisonRuntime == comparisonRuntime
                    && this.ComparisonAppDomain == comparisonAppDomain
                    && this.ComparisonThread == comparisonThread
                    && object.Equals(this.Filter, filter);

                if (!comparisonWasUpToDate)
                {
                    // The token is reset before it is reused for the filter change and restart.
                    token.Reset();
                    this.SetFilterSettings(comparisonRuntime, comparisonAppDomain, comparisonThread, filter, token);
                    this.InvalidateAndRestartComparison(true, false, this.GetProfilerDataSnapshot(), token);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Fatal exceptions are also reported. Every exception, including cancellation,
                // still reaches the failure handling and the rethrow.
                if (ExceptionManager.IsFatalException(ex))
                {
                    ExceptionManager.UnexpectedException(ex);
                }
                this.IndicateUpdateFailed();
                this.OnComparisonFailed(EventArgs.Empty);
                // A bare throw keeps the original stack trace.
                throw;
            }
            finally
            {
                UpdateRegion.End();
            }
        }

        /// <summary>
        /// Return compact info with all tracked objects.
        /// </summary>
        /// <param name="useUpdatedInfo"></param>
        /// <returns></returns>
        internal IEnumerable<KeyValuePair<ComparedInfoKey, CompactComparedInfo>> All(bool useUpdatedInfo)
        {
            // Keys and order come only from m_AllTrackedInfo; an updated entry whose key is
            // missing there is never yielded. With useUpdatedInfo, an updated value replaces the
            // original for the same key. No lock is taken, and enumeration is lazy.
            foreach (var pair in this.m_AllTrackedInfo)
            {
                if (useUpdatedInfo && this.m_UpdatedTrackedInfo.TryGetValue(pair.Key, out CompactComparedInfo updatedInfo))
                {
                    yield return new KeyValuePair<ComparedInfoKey, CompactComparedInfo>(pair.Key, updatedInfo);
                }
                else
                {
                    yield return pair;
                }
            }
        }

        public async Task<ReadOnlyCollection<ComparedInstanceSetCallStack>> GetCompressedCallStackAsync(
            ConstructedCallStack callStack,
            int maxFunctionPerDir,
            FunctionVisibilityLevel minVisibility,
            OpInfoToken opToken)
        {
            using (this.EnterRead())
            {
                // The builder is created under the read lock and records the current Version with
                // its inputs.
                CallStacksBuilder callStackBuilder = new CallStacksBuilder(this, this.Version, callStack, maxFunctionPerDir, minVisibility, opToken);
                var comparedCallStacks = await Task.Run(() => callStackBuilder.Create(), opToken.CancellationToken).ConfigureAwait(false);

                return new ReadOnlyCollection<ComparedInstanceSetCallStack>(comparedCallStacks);
            }
        }

        /// <summary>
        /// Return instance root paths.
        /// </summary>
        /// <exception cref="ArgumentException">realFromInstance is not null, a TypeInstanceId or a ResourceInstanceId</exception>
        public IEnumerable<InstanceRootPath> GetInstanceRootPaths(ICollection<TypeInstanceId> instances,
            object realFromInstance, ReferencesFilter referenceFilter, bool walkUpDelegates,
            ICollection<InstanceReference> ignoreReferences, ICollection<TypeInstanceId> ignoreAncestorInstances,
            OpInfoToken operationToken)
        {
            // Because this is an iterator, this check and the empty-input exit run only when
            // enumeration starts, not when the method is called.
            if (realFromInstance != null && !(realFromInstance is TypeInstanceId) && !(realFromInstance is ResourceInstanceId))
                throw new ArgumentException("realFromInstance must be a TypeInstanceId or a ResourceInstanceId");

            if ( instances == null || instances.Count == 0)
                yield break;

            // There is no using block. LeaveRead in the finally block runs when enumeration ends
            // or the enumerator is disposed, so the read lock stays held across every yield.
            this.EnterRead();
            try
            {
                ProfiledProcess profiledProcess = this.PrimaryProcess;
                ISharedTypeHeap heap = this.SharedTypeHeap;

                List<ToVisit> itemsToVisit = new List<ToVisit>();
                // MaxRootPaths is only the initial capacity; the list can grow beyond it.
                List<int> pathNumbers = new List<int>(MaxRootPaths);
                // Only the presence of a key matters; the stored bool is never read.
                Dictionary<TypeInstanceId, Boolean> visitedItems = new Dictionary<TypeInstanceId, Boolean>(1000);

                var heapView = this.HeapView;
                var visitedSpecialObjects = new HashSet<RootReferrerKey>();

                // The queue and visited set are cleared for each instance, so each search is
                // independent of the others.
                foreach (TypeInstanceId realInstanceId in instances)
                {
                    visitedItems.Clear();
                    itemsToVisit.Clear();
                    TypeInstanceId instanceId = realInstanceId;
                    // A parent index of -1 marks the starting item, and the chain walk below stops
                    // there.
                    itemsToVisit.Add(new ToVisit(instanceId.ToValue(), -1));
                    visitedItems[instanceId] = true;

                    // iVisit advances inside the body while references append to the same list,
                    // which makes the walk breadth-first.
                    for (int iVisit = 0; iVisit < itemsToVisit.Count;)
                    {
                        operationToken.CheckCancelled();

                        // The index of the current item, recorded as the parent of every instance
                        // it discovers.
                        int parentVisitedIndex = iVisit;
                        var currentToVisit = itemsToVisit[iVisit++];
                        var instanceValue = currentToVisit.InstanceId;
                        var instanceAccessor = heap.GetInstance(instanceValue);
                        var state = instanceAccessor.State;

                        // A non-root instance is neither matched nor expanded, because continue
                        // also skips the reference loop below.
                        if ((state & (TypeInstanceStates.Root)) == 0)
                        {
                            // Instance is not a root
                            continue;
                        }

                        var curRuntimeType = profiledProcess.GetRuntimeType(instanceAccessor.TypeId);
                        // After the increment, iVisit is 1 only for the starting item. GC-handle
                        // pseudo-type instances reached later are skipped and not expanded.
                        if (iVisit > 1 && curRuntimeType.IsGCHandlePseudoType)
                        {
                            continue;
                        }

                        if (heapView.Matches(instanceValue, true, true, false)
                            && (ignoreAncestorInstances == null || !ignoreAncestorInstances.Contains(new TypeInstanceId(instanceValue))))
                        {
                            // Collects ids from the current item up to, but not including, the
                            // start. Example: start S at index 0, A at 1 with parent 0, B at 3
                            // with parent 1; visiting B gives [B, A], and [B, A, S] when
                            // realFromInstance is set.
                            ToVisit parentItem = currentToVisit;
                            while (parentItem.ParentIndex != -1)
                            {
                                pathNumbers.Add((int)parentItem.InstanceId);
                                parentItem = itemsToVisit[parentItem.ParentIndex];
                            }

                            if (realFromInstance != null)
                            {
                                pathNumbers.Add((int)parentItem.InstanceId);
                            }

                            // Entries run from the matched root toward the start. When the root is
                            // the start itself and realFromInstance is null, the array is empty.
                            var itemsChain = new RootPathEntry<TypeInstanceId>[pathNumbers.Count];
                            for (int i = 0; i < itemsChain.Length; i++)
                            {
                                TypeInstanceId currentInstanceId = new TypeInstanceId((uint)pathNumbers[i]);
                                IReadOnlyList<StructuredField> walkFields = null;

                                if (walkUpDelegates)
                                {
                                    TypeInstanceId parentInstanceId = TypeInstanceId.Empty;
                                    // For entries other than the last, the parent is the next
                                    // entry, one step closer to the start.
                                    if (i < (pathNumbers.Count - 1))
                                    {
                                        // This means a calculated item, which isn't the end item or the parent of the end item
                                        parentInstanceId = new TypeInstanceId((uint)pathNumbers[i + 1]);
                                    }
                                    else if(realFromInstance!=null)
                                    {
                                        // The last entry links to realFromInstance. For a
                                        // ResourceInstanceId, the fields come from
                                        // GetWrapperFields instead of a parent instance.
                                        if (realFromInstance is TypeInstanceId tid)
                                        {
                                            parentInstanceId = tid;
                                        }
                                        else
                                        {
                                            walkFields = this.GetWrapperFields(currentInstanceId, (ResourceInstanceId)realFromInstance);
                                        }
                                    }
                                    else
                                    {
                                        // Without realFromInstance, the last entry's parent is the
                                        // starting instance, where the chain walk ended.
                                        parentInstanceId = new TypeInstanceId(parentItem.InstanceId);
                                    }

                                    if (parentInstanceId != TypeInstanceId.Empty)
                                    {
                                        var parentAccessor = new TypeInstanceAccessor(heap, currentInstanceId.ToValue());
                                        // Reads the current instance's non-embedded references
                                        // that point to the parent, filtered by referenceFilter.
                                        walkFields = parentAccessor.GetNonEmbeddedReferences(parentInstanceId, true, referenceFilter);
                                    }
                                }

                                itemsChain[i] = new RootPathEntry<TypeInstanceId>(
                                    new TypeInstanceId((uint)pathNumbers[i]), walkFields, false);
                            }

                            // Cleared so the next matched root starts a fresh path.
                            pathNumbers.Clear();

                            visitedSpecialObjects.Clear();
                            // Each distinct referrer key yields at most one path. A weak-ref
                            // referrer is recorded as seen before it is skipped.
                            var referrers = heapView.GetReferrers(instanceValue);

                            if (referrers.Count > 0)
                            {
                                for (int irefferer = 0; irefferer < referrers.Count; irefferer++)
                                {
                                    var referer = referrers[irefferer];
                                    if (visitedSpecialObjects.Contains(new RootReferrerKey(referer)))
                                    {
                                        continue;
                                    }

                                    visitedSpecialObjects.Add(new RootReferrerKey(referer));
                                    if ((referer.RootFlags & RootFlags.WeakRef) != 0)
                                    {
                                        // A weak ref, so skip this reference
                                        continue;
                                    }

                                    // Every path yielded for this root shares the same itemsChain
                                    // array.
                                    InstanceRootPath path = new InstanceRootPath(itemsChain, referer);
                                    yield return path;
                                }
                            }
                        }

                        // References are expanded whether or not this instance matched, so the
                        // search continues past matched roots.
                        var references = instanceAccessor.GetReferencedInstances(referenceFilter);

                        foreach (TypeInstanceId refInstanceId in references)
                        {
                            if (ignoreReferences != null)
                            {
                                // Built as (referenced, current), and must match how the caller
                                // builds ignoreReferences entries to exclude them.
                                InstanceReference instanceRef = new InstanceReference(refInstanceId, new TypeInstanceId(instanceValue));
                                if (ignoreReferences.Contains(instanceRef))
                                {
                                    continue;
                                }
                            }

                            // The first discovery fixes the parent, so the recorded chain is the
                            // shortest in steps, and cycles are never revisited.
                            if (!visitedItems.ContainsKey(refInstanceId))
                            {
                                visitedItems[refInstanceId] = true;

                                itemsToVisit.Add(new ToVisit(refInstanceId.ToValue(), parentVisitedIndex));
                            }
                        }
                    }
                }
            }
            finally
            {
                this.LeaveRead();
            }
        }
    }
}
