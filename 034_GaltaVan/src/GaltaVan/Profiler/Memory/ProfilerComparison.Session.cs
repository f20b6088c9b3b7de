using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// What the session views read from the comparison: whether it is being replaced, the read
    /// tasks that end with its version, and the compared filters.
    /// </summary>
    public partial class ProfilerComparison
    {
        private readonly HashSet<AsyncOp> readOps = new HashSet<AsyncOp>();
        private Dictionary<TypeInstancesFilterDefinition, ComparedFilterInfo> comparedFilters = new Dictionary<TypeInstancesFilterDefinition, ComparedFilterInfo>();
        private ReadOnlyCollection<TypeInstancesFilterDefinition> activeTypeInstancesFilters = new ReadOnlyCollection<TypeInstancesFilterDefinition>(new TypeInstancesFilterDefinition[0]);
        private ProfilerTaskScheduler taskScheduler;
        private int modifyCount;

        /// <summary>
        /// Raised through the EventInvoker after Version has changed.
        /// </summary>
        public event EventHandler VersionChanged;

        /// <summary>
        /// True while the compared data is being replaced; readers wait for the change events.
        /// </summary>
        public bool IsModifying
        {
            get { return Volatile.Read(ref this.modifyCount) > 0; }
        }

        /// <summary>
        /// True when the compared snapshots are taken from two different sessions.
        /// </summary>
        public bool DualSessions
        {
            get { return !this.comparisonSnapshot.IsEmpty && !this.primarySnapshot.Snapshot.SameSession(this.comparisonSnapshot.Snapshot); }
        }

        public long InstanceDataSize
        {
            get { return this.primarySnapshot.InstanceDataSize; }
        }

        /// <summary>
        /// Whether the instances of the primary snapshot hold their allocation call stacks.
        /// </summary>
        public bool HasComparisonCallStacks
        {
            get { return this.primarySnapshot.Instances.Instances.Any(i => i.CallStack != null); }
        }

        /// <summary>
        /// Whether the compared session tracked every instance (not only their types).
        /// </summary>
        public bool HasFullInstanceTracking
        {
            get { return this.primarySession != null && this.primarySession.InstanceTracking == InstanceTracking.Full; }
        }

        /// <summary>
        /// Whether the primary snapshot is a peak snapshot.
        /// </summary>
        public bool IsPeakComparison
        {
            get { return this.primarySnapshot.SnapshotGC == SnapshotCollection.Peak; }
        }

        /// <summary>
        /// The analysis result that the filters needing one are compared with; null until an
        /// analysis of the current Version is set.
        /// </summary>
        public AnalysisResult ActiveAnalysisResult { get; private set; }

        /// <summary>
        /// Whether the analysis of the comparison has found potential duplicate instances, which
        /// a full duplicates analysis can look into.
        /// </summary>
        public bool HasAnyPotentialDuplicates
        {
            get
            {
                AnalysisResult result = this.ActiveAnalysisResult;
                return result != null && result.HasInstanceIssue(TypeIssueIds.PotentialDuplicateInstance);
            }
        }

        /// <summary>
        /// Sets the analysis result of the comparison; with <paramref name="updateFilters"/>, the
        /// active filters that need an analysis result are compared again with it.
        /// </summary>
        public async Task SetActiveAnalysisResultAsync(AnalysisResult result, bool updateFilters, OpInfoToken opInfo)
        {
            this.ActiveAnalysisResult = result;
            if (!updateFilters)
                return;

            List<TypeInstancesFilterDefinition> filters = this.activeTypeInstancesFilters.Where(f => f.RequiresAnalysisResult).ToList();
            if (filters.Count > 0)
                await this.CompareFiltersAsync(filters, opInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Whether an instance of the primary snapshot is not reachable from a root.
        /// </summary>
        public bool HasUnreachableInstances
        {
            get { return this.primarySnapshot.Instances.Instances.Any(i => !i.IsReachable); }
        }

        /// <summary>
        /// The filters that the session views show; the compared data of each is kept until the
        /// comparison changes.
        /// </summary>
        public ReadOnlyCollection<TypeInstancesFilterDefinition> ActiveTypeInstancesFilters
        {
            get { return this.activeTypeInstancesFilters; }
            set { this.activeTypeInstancesFilters = value ?? new ReadOnlyCollection<TypeInstancesFilterDefinition>(new TypeInstancesFilterDefinition[0]); }
        }

        /// <summary>
        /// Keeps the task scheduler of the view that shows the comparison; both must raise their
        /// events through the same EventInvoker.
        /// </summary>
        public void SetTaskScheduler(ProfilerTaskScheduler taskScheduler)
        {
            if (taskScheduler != null && taskScheduler.EventInvoker != this.eventInvoker)
                throw new InvalidOperationException("EventInvoker of the ProfilerComparison and TaskScheduler must be the same.");
            this.taskScheduler = taskScheduler;
        }

        /// <summary>
        /// Runs a task that reads the comparison as it stands now; it is cancelled as soon as
        /// the comparison gets a new Version.
        /// </summary>
        public AsyncOp ExecuteReadTask(TaskMethodInvoker method)
        {
            return this.AddReadOp(AsyncOp.Execute(this.CheckedReadMethod(token => method(token))));
        }

        public AsyncOp<T> ExecuteReadTask<T>(TaskMethodInvoker<T> method)
        {
            return (AsyncOp<T>)this.AddReadOp(AsyncOp.Execute<T>(this.CheckedReadMethod(token => method(token))));
        }

        private TaskMethodInvoker<T> CheckedReadMethod<T>(Func<OpInfoToken, Task<T>> method)
        {
            object startVersion = this.version;
            return token =>
            {
                if (this.version != startVersion)
                    throw new OperationCanceledException("Comparison has changed since operation started.");
                return method(token);
            };
        }

        private TaskMethodInvoker CheckedReadMethod(Func<OpInfoToken, Task> method)
        {
            object startVersion = this.version;
            return token =>
            {
                if (this.version != startVersion)
                    throw new OperationCanceledException("Comparison has changed since operation started.");
                return method(token);
            };
        }

        private AsyncOp AddReadOp(AsyncOp op)
        {
            if (!op.IsCompleted)
            {
                lock (this.readOps)
                    this.readOps.Add(op);
                op.Task.ContinueWith(t => { lock (this.readOps) this.readOps.Remove(op); }, TaskScheduler.Default);
            }
            return op;
        }

        /// <summary>
        /// Starts a new Version (called under the write lock): the compared filters and the
        /// read tasks of the old one are dropped.
        /// </summary>
        private void NewVersion()
        {
            this.version = new object();
            this.comparedFilters = new Dictionary<TypeInstancesFilterDefinition, ComparedFilterInfo>();
            this.ActiveAnalysisResult = null;
            AsyncOp[] ops;
            lock (this.readOps)
            {
                ops = this.readOps.ToArray();
                this.readOps.Clear();
            }
            foreach (AsyncOp op in ops)
                op.Cancel();
        }

        private void OnVersionChanged()
        {
            this.eventInvoker.RaiseEvent(this.VersionChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// The compared data of a filter, or null while it has not been compared.
        /// </summary>
        public ComparedFilterInfo GetComparedFilter(TypeInstancesFilterDefinition filter)
        {
            lock (this.SyncRoot)
            {
                ComparedFilterInfo info;
                this.comparedFilters.TryGetValue(filter, out info);
                return info;
            }
        }

        /// <summary>
        /// Compares the instances that each filter includes: the live instances of the primary
        /// snapshot, and the delta against the comparison snapshot. The results are kept unless
        /// the comparison has changed meanwhile.
        /// </summary>
        public async Task CompareFiltersAsync(IList<TypeInstancesFilterDefinition> filters, OpInfoToken opInfo)
        {
            object startVersion = this.version;
            ProcessSnapshotHeader primary = this.primarySnapshot;
            ProcessSnapshotHeader comparison = this.comparisonSnapshot;
            List<ComparedFilterInfo> results = await Task.Run(
                () => filters.Select(f => this.CompareFilter(f, primary, comparison, opInfo)).ToList(), opInfo.CancellationToken).ConfigureAwait(false);

            lock (this.SyncRoot)
            {
                if (this.version != startVersion)
                    return;
                foreach (ComparedFilterInfo info in results)
                    this.comparedFilters[info.ComparisonFilter] = info;
            }
        }

        private ComparedFilterInfo CompareFilter(TypeInstancesFilterDefinition definition, ProcessSnapshotHeader primary, ProcessSnapshotHeader comparison, OpInfoToken opInfo)
        {
            ITypeInstancesFilter filter = definition.CreateFilter(this, opInfo);
            var info = new ComparedFilterInfo(definition, filter, definition.Name, default(ComparedDataFlag));
            foreach (TypeInstance instance in primary.Instances.Instances)
            {
                opInfo.CheckCancelled();
                if (filter.IsInstanceIncluded(instance.InstanceId, instance.ManagedType, instance.CallStack, GetGeneration(instance)))
                {
                    info.AddResourceInstances(1, instance.Size);
                    if (!comparison.Instances.Contains(instance.InstanceId))
                        info.AddNewInstances(1, instance.Size);
                }
            }
            foreach (TypeInstance instance in comparison.Instances.Instances)
            {
                opInfo.CheckCancelled();
                if (filter.IsInstanceIncluded(instance.InstanceId, instance.ManagedType, instance.CallStack, GetGeneration(instance)))
                {
                    info.RemoveResourceInstances(1, instance.Size);
                    if (!primary.Instances.Contains(instance.InstanceId))
                        info.AddRemovedInstances(1, instance.Size);
                }
            }
            return info;
        }

        internal static int GetGeneration(TypeInstance instance)
        {
            // Numbered as the instance filters get it: 3 for the large object heap.
            return TypeInstanceFilterSelector.GetGeneration(instance.State);
        }

        /// <summary>
        /// Fills <paramref name="heldInstances"/> with the instances of the primary snapshot that
        /// only <paramref name="instanceId"/> keeps alive, the instance itself included: those it
        /// reaches that the roots no longer reach without it. Returns their total size.
        /// </summary>
        public Task<long> CalculateHeldBytesAsync(TypeInstanceId instanceId, InstanceSet heldInstances, OpInfoToken opInfo)
        {
            return this.CalculateHeldBytesAsync(new[] { instanceId }, heldInstances, opInfo);
        }

        public Task<long> CalculateHeldBytesAsync(ICollection<TypeInstanceId> instanceIds, InstanceSet heldInstances, OpInfoToken opInfo)
        {
            InstanceSnapshot snapshot = this.primarySnapshot.Instances;
            return Task.Run(() => CalculateHeldInstances(snapshot, instanceIds, heldInstances, opInfo), opInfo.CancellationToken);
        }

        private static long CalculateHeldInstances(InstanceSnapshot snapshot, ICollection<TypeInstanceId> holders, InstanceSet heldInstances, OpInfoToken opInfo)
        {
            var holderSet = new HashSet<TypeInstanceId>(holders);
            var rootReached = new HashSet<TypeInstanceId>();
            var toVisit = new Stack<TypeInstanceId>();
            foreach (TypeInstance instance in snapshot.Instances)
            {
                if (!holderSet.Contains(instance.InstanceId) && snapshot.GetRootReferrers(instance.InstanceId.ToValue()).Count > 0
                    && rootReached.Add(instance.InstanceId))
                {
                    toVisit.Push(instance.InstanceId);
                }
            }
            VisitReferences(snapshot, toVisit, rootReached, holderSet, opInfo);

            var held = new HashSet<TypeInstanceId>(rootReached);
            foreach (TypeInstanceId holder in holderSet)
            {
                if (snapshot.Contains(holder) && held.Add(holder))
                    toVisit.Push(holder);
            }
            VisitReferences(snapshot, toVisit, held, null, opInfo);

            long heldBytes = 0;
            foreach (TypeInstanceId id in held)
            {
                if (!rootReached.Contains(id))
                {
                    heldInstances.Add(id);
                    heldBytes += snapshot.GetTypeInstance(id).Size;
                }
            }
            return heldBytes;
        }

        private static void VisitReferences(InstanceSnapshot snapshot, Stack<TypeInstanceId> toVisit, HashSet<TypeInstanceId> visited,
            HashSet<TypeInstanceId> skipped, OpInfoToken opInfo)
        {
            while (toVisit.Count > 0)
            {
                opInfo.CheckCancelled();
                TypeInstance instance = snapshot.GetTypeInstance(toVisit.Pop());
                if (instance == null)
                    continue;
                foreach (TypeInstanceId reference in instance.GetReferences(ReferencesOption.Raw))
                {
                    if ((skipped == null || !skipped.Contains(reference)) && visited.Add(reference))
                        toVisit.Push(reference);
                }
            }
        }

        /// <summary>
        /// The failed memory leak assertions of the primary process whose instances are live in
        /// the primary snapshot.
        /// </summary>
        public MemoryLeak[] GetMemoryLeaks()
        {
            ProfiledProcess process = this.PrimaryProcess;
            if (process == null)
                return new MemoryLeak[0];
            return process.GetAllMemoryLeaks()
                .Where(leak => leak.GetInstances().Any(p => this.GetTypeInstance(p.InstanceId) != null))
                .ToArray();
        }
    }
}
