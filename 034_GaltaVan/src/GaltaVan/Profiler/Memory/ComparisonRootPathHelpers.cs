/*
 * Finds the reference paths that lead from GC roots to a set of instances in the primary snapshot,
 * and groups instances whose paths match. RetrieveRootPaths walks breadth-first outward from root
 * instances, holding the profiler's read lock. Each queued item remembers its parent's queue index
 * and the field it was reached through, so a path can be rebuilt when a wanted instance is
 * reached. Each rebuilt path may be shortened by TruncatePath and is keyed by RootPathKey
 * (entries, root referrer, truncation kind). It is then merged into a shared TypeRootPathInfo, and
 * path entries are recycled through RootPathEntryPool. ComparisonWildCardedMatch is a separate
 * case-insensitive prefix or substring matcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using A;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Matches text either by prefix or, when the pattern starts with a wildcard character, by
    /// substring.
    /// </summary>
    internal class ComparisonWildCardedMatch
    {
        private string contains;
        private bool hasWildcards;
        /// <summary>
        /// A leading '%' or '*' is stripped and switches to substring matching, so "*Foo" looks for
        /// "Foo" anywhere while "Foo" must start the field. A lone "*" leaves an empty pattern, so
        /// HasValue is false and every field matches. A null or empty value leaves the pattern null
        /// with the same effect.
        /// </summary>
        internal ComparisonWildCardedMatch(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                char ch = value[0];
                if (ch == '%' || ch == '*') // Contains match.
                {
                    this.hasWildcards = true;

                    this.contains = value.Substring(1);
                }
                else
                {
                    this.contains = value;
                }
            }
        }

        internal bool HasValue
        {
            get { return !string.IsNullOrEmpty(this.contains); }
        }

        /// <summary>
        /// An empty pattern matches anything, even a null field. Otherwise a null or empty field
        /// never matches. Both modes ignore case under the invariant culture: "*bar" matches
        /// "FooBAR", and "foo" matches "FooBar" but not "BarFoo".
        /// </summary>
        internal bool IsMatch(string field)
        {
            if (string.IsNullOrEmpty(this.contains))
                return true;

            if (!string.IsNullOrEmpty(field))
            {
                if (this.hasWildcards)
                    return field.IndexOf(this.contains, StringComparison.InvariantCultureIgnoreCase) >= 0;
                else
                    return field.StartsWith(this.contains, StringComparison.InvariantCultureIgnoreCase);

            }
            else
                return false;
        }
    }

    /// <summary>
    /// Builds grouped root paths for a list of instances, with limits on path depth, on total
    /// stored entries and on instances per path.
    /// </summary>
    internal class ComparisonTypeRootPathsRetriever
    {
        private const int DefaultCapacity = 512;
        private const RootPriority HighestPriority = RootPriority.StaticField;
        private const RootPriority LowestPriority = RootPriority.Other;

        private readonly ProfilerComparison profiler;
        private readonly object version;
        private readonly OpInfoToken progressToken;
        private readonly IList<TypeInstanceId> instanceIds;
        private readonly bool staticRootsFirst;
        private readonly int wantedDepth;
        private readonly RootPathTrunc wantTruncate;
        private readonly int maxTotalEntries;
        private readonly int maxPathInstances;
        private readonly ReferencesFilter referencesFilter;

        /// <summary>
        /// Only None, Middle, AtInstance and AtRoot are accepted for wantTruncate. Any truncating
        /// mode needs a positive wantedDepth, because TruncatePath sizes the kept path from it.
        /// </summary>
        internal ComparisonTypeRootPathsRetriever(ProfilerComparison profiler, object version, IList<TypeInstanceId> instanceIds, bool staticRootsFirst, int wantedDepth, RootPathTrunc wantTruncate, int maxTotalEntries, int maxPathInstances, OpInfoToken progressToken)
        {
            if (wantTruncate != RootPathTrunc.None && wantTruncate != RootPathTrunc.Middle && wantTruncate != RootPathTrunc.AtInstance && wantTruncate != RootPathTrunc.AtRoot)
            {
                throw new ArgumentException("Invalid value for wantTruncate", "wantTruncate");
            }
            if (wantTruncate != RootPathTrunc.None && wantedDepth <= 0)
            {
                throw new ArgumentException("wantedDepth must be > 0 when truncating.");
            }
            this.profiler = profiler;
            this.version = profiler.Version;
            this.progressToken = progressToken;
            this.referencesFilter = profiler.ReferencesFilter;
            this.instanceIds = instanceIds;
            this.staticRootsFirst = staticRootsFirst;
            this.wantedDepth = wantedDepth;
            this.wantTruncate = wantTruncate;
            this.maxTotalEntries = maxTotalEntries;
            this.maxPathInstances = maxPathInstances;
        }

        /// <summary>
        /// Returns one TypeRootPathInfo per distinct path, plus counts of attached instances and of
        /// new ones. The final flag is false when any path was dropped for exceeding
        /// maxTotalEntries. The read lock is released in the finally block even if cancellation
        /// throws.
        /// </summary>
        internal RetrievedTypeRootPaths RetrieveRootPaths()
        {
            this.profiler.EnterRead();
            try
            {
                this.CheckCancelled();
                InstanceSnapshot instances = this.profiler.PrimarySnapshot.Instances;
                ProfiledProcess primaryProcess = this.profiler.PrimaryProcess;
                // Progress is later reported as the number of requested instances already found,
                // which is the requested count minus those still pending.
                this.progressToken.SetExpectedTotalProgress(this.instanceIds.Count);
                Dictionary<RootPathKey, TypeRootPathInfo> pathInfos = new Dictionary<RootPathKey, TypeRootPathInfo>();
                int totalEntries = 0;
                List<QueueItem> queue = new List<QueueItem>();
                List<TypeRootPathEntry> pathEntries = new List<TypeRootPathEntry>();
                // Reused for every dictionary probe so that a lookup does not allocate. It points
                // at the shared pathEntries list, so it must never be stored as a dictionary key.
                RootPathKey lookupKey = new RootPathKey();
                int instanceCount = 0;
                int newInstanceCount = 0;
                bool truncatedResult = false;
                RootPathEntryPool entryPool = new RootPathEntryPool();
                // The visited set spans both passes. Instances already reached from static roots
                // are therefore never revisited, or re-attributed, from other roots in the second
                // pass.
                using (InstanceSet visitedInstances = new InstanceSet())
                {
                    // Holds the wanted instances not yet reached. The walk stops as soon as this
                    // set is empty.
                    HashSet<uint> pendingInstances = new HashSet<uint>();
                    for (int i = 0; i < this.instanceIds.Count; i++)
                    {
                        uint pendingValue = this.instanceIds[i].ToValue();
                        TypeInstanceAccessor pendingAccessor = this.profiler.GetTypeInstanceAccessor(new TypeInstanceId(pendingValue));
                        if (pendingAccessor.IsReachable)
                        {
                            // A GC-handle pseudo-type instance becomes a target only if at least
                            // one of its referrers is reachable and not hidden by the references
                            // filter. Otherwise it is skipped and never waited for.
                            if (primaryProcess.GetRuntimeType(pendingAccessor.TypeId).IsGCHandlePseudoType)
                            {
                                IList<TypeInstanceId> referrers = instances.GetReferrers(new TypeInstanceId(pendingValue));
                                bool hasReachableReferrer = false;
                                if (referrers.Count > 0)
                                {
                                    foreach (TypeInstanceId referrerId in referrers)
                                    {
                                        TypeInstanceAccessor referrerAccessor = this.profiler.GetTypeInstanceAccessor(referrerId);
                                        if (referrerAccessor.IsReachable && (this.referencesFilter == null || !this.referencesFilter.IsReferenceHidden(referrerId, new TypeInstanceId(pendingValue))))
                                        {
                                            hasReachableReferrer = true;
                                            break;
                                        }
                                    }
                                }
                                if (!hasReachableReferrer)
                                {
                                    continue;
                                }
                            }
                            pendingInstances.Add(pendingValue);
                        }
                        else
                        {
                            primaryProcess.GetRuntimeType(pendingAccessor.TypeId);
                        }
                    }
                    // Collects every instance that has at least one non-weak root referrer,
                    // because GetRootReferrer returns null when only weak roots exist.
                    List<TypeInstanceId> roots = new List<TypeInstanceId>();
                    foreach (TypeInstance rootInstance in instances.Instances)
                    {
                        if (this.GetRootReferrer(rootInstance.InstanceId) != null)
                        {
                            roots.Add(rootInstance.InstanceId);
                        }
                    }
                    InstanceSnapshot.InstanceReferencesIterator referencesEnumerator = this.profiler.PrimarySnapshot.InstanceReferences(this.referencesFilter);
                    bool includeStaticRoots = true;
                    // With staticRootsFirst the first pass starts from static-field roots only and
                    // a second pass from all other roots. Without it a single pass uses every
                    // root.
                    bool includeOtherRoots = !this.staticRootsFirst;
                    while (true)
                    {
                        // The queue is rebuilt each pass, so ParentIndex values refer only to
                        // positions within the current pass's queue.
                        queue.Clear();
                        for (int i = 0; i < roots.Count; i++)
                        {
                            TypeInstanceId rootId = roots[i];
                            if (!visitedInstances.Contains(rootId))
                            {
                                bool includeRoot;
                                if (this.GetRootReferrer(rootId).RootType == RootType.StaticField)
                                {
                                    includeRoot = includeStaticRoots;
                                }
                                else
                                {
                                    includeRoot = includeOtherRoots;
                                }
                                if (includeRoot)
                                {
                                    // Roots get -1 as parent and field. They are marked visited at
                                    // once so that later references to them are not enqueued
                                    // again.
                                    queue.Add(new QueueItem(rootId.ToValue(), -1, -1));
                                    visitedInstances.Add(rootId.ToValue());
                                }
                            }
                        }
                        int queueIndex = 0;
                        while (queueIndex < queue.Count)
                        {
                            this.CheckCancelled();
                            this.progressToken.SetProgress(this.instanceIds.Count - pendingInstances.Count);
                            // Captures this item's own index before the increment. Children store
                            // it as their ParentIndex.
                            int parentIndex = queueIndex;
                            QueueItem item = queue[queueIndex++];
                            uint instanceValue = item.InstanceId;
                            TypeInstanceId instanceId = new TypeInstanceId(instanceValue);
                            TypeInstanceAccessor instanceAccessor = this.profiler.GetTypeInstanceAccessor(instanceId);
                            if (pendingInstances.Contains(instanceValue))
                            {
                                List<TypeRootPathEntry> path = pathEntries;
                                path.Clear();
                                RootPathTrunc truncateType = RootPathTrunc.None;
                                uint rootValue = 0u;
                                // Follows the parent chain and records the parent's type and
                                // instance for each step. Each entry also gets the field through
                                // which the child below it was reached. For root R -> A.f -> B.g
                                // -> target T this builds [B(g), A(f), R(field to A)] with
                                // rootValue R. The target itself is never an entry.
                                if (item.ParentIndex != -1)
                                {
                                    do
                                    {
                                        // In AtRoot mode the walk stops once wantedDepth entries
                                        // are collected, keeping those nearest the target.
                                        // TruncatePath then marks the cut.
                                        if (this.wantTruncate == RootPathTrunc.AtRoot && path.Count >= this.wantedDepth)
                                        {
                                            break;
                                        }
                                        int fieldId = item.FieldId;
                                        item = queue[item.ParentIndex];
                                        uint parentValue = item.InstanceId;
                                        TypeInstanceAccessor parentAccessor = this.profiler.GetTypeInstanceAccessor(new TypeInstanceId(parentValue));
                                        RuntimeType runtimeType = primaryProcess.GetRuntimeType(parentAccessor.TypeId);
                                        var structuredFields = default(InlineValueCollection<StructuredField>);
                                        // A negative field id leaves the entry with an empty field
                                        // collection.
                                        if (fieldId >= 0)
                                        {
                                            var structuredField = RelatedReference.GetField(fieldId, runtimeType, primaryProcess, 0, false);
                                            structuredFields.Add(structuredField);
                                        }
                                        TypeRootPathEntry entry = entryPool.Get();
                                        entry.Set(runtimeType.ManagedType, new TypeInstanceId(parentValue), structuredFields, false);
                                        path.Add(entry);
                                        rootValue = parentValue;
                                    } while (item.ParentIndex != -1);
                                }
                                else
                                {
                                    // The target is itself a root, so its path is empty and the
                                    // root referrer is its own.
                                    rootValue = instanceValue;
                                }
                                // Truncation runs before Reverse, so TruncatePath sees the
                                // target-side entries first. Reverse then puts the root side
                                // first.
                                truncateType = TruncatePath(entryPool, this.wantedDepth, this.wantTruncate, path);
                                path.Reverse();
                                // When cut at the root end, the last recorded parent is not the
                                // real root. The root referrer is therefore looked up for 0
                                // instead.
                                if (truncateType == RootPathTrunc.AtRoot)
                                {
                                    rootValue = 0u;
                                }
                                RootReferrer rootReferrer = this.GetRootReferrer(new TypeInstanceId(rootValue));
                                lookupKey.Set(path, rootReferrer, truncateType);
                                // Keys compare by content, so different instances with equivalent
                                // paths share one TypeRootPathInfo.
                                if (!pathInfos.TryGetValue(lookupKey, out TypeRootPathInfo pathInfo))
                                {
                                    // Example: with maxTotalEntries 100, totalEntries 97 and a
                                    // 3-entry path, 100 is not below 100 and the path is dropped.
                                    // A stored path keeps its entries, so they are not returned to
                                    // the pool.
                                    if (totalEntries + path.Count < this.maxTotalEntries)
                                    {
                                        TypeRootPathEntry[] entries = path.ToArray();
                                        pathInfo = new TypeRootPathInfo(new TypeRootPath(new ReadOnlyCollection<RootPathEntry<ManagedType>>(entries), rootReferrer, truncateType));
                                        // The stored key wraps the new array, not the reused
                                        // pathEntries list, so later path building cannot change a
                                        // key inside the dictionary.
                                        pathInfos.Add(new RootPathKey(entries, rootReferrer, truncateType), pathInfo);
                                        totalEntries += path.Count;
                                    }
                                    else
                                    {
                                        // The instance still leaves the pending set below, but
                                        // pathInfo stays null, so it is not counted in the result.
                                        truncatedResult = true;
                                        entryPool.ReturnAll(path);
                                    }
                                }
                                else
                                {
                                    // The existing group receives this path's entries, together
                                    // with the maxPathInstances limit and the shared fields
                                    // buffer. Afterwards the temporary entries go back to the
                                    // pool.
                                    pathInfo.RootPath.SetTypeRootPathEntryMembers(path, this.maxPathInstances, entryPool.FieldsBuffer);
                                    entryPool.ReturnAll(path);
                                }
                                if (pathInfo != null)
                                {
                                    bool isNew = instanceAccessor.IsNew;
                                    pathInfo.AddInstance(instanceAccessor, isNew);
                                    instanceCount++;
                                    if (isNew)
                                    {
                                        newInstanceCount++;
                                    }
                                }
                                // The break leaves only the breadth-first loop. The check after it
                                // then ends the outer pass loop.
                                pendingInstances.Remove(instanceValue);
                                if (pendingInstances.Count == 0)
                                {
                                    break;
                                }
                            }
                            // Children are expanded even for targets, since one target can lie on
                            // the path to another.
                            referencesEnumerator.IterateReachable(instanceId);
                            while (referencesEnumerator.MoveNext())
                            {
                                RelatedReference reference = referencesEnumerator.Current;
                                TypeInstanceId referencedId = reference.TargetInstanceId;
                                if (!visitedInstances.Contains(referencedId.ToValue()))
                                {
                                    visitedInstances.Add(referencedId.ToValue());
                                    // The reference index is stored as FieldId so the parent's
                                    // field can be resolved when a path is rebuilt.
                                    queue.Add(new QueueItem(referencedId.ToValue(), parentIndex, reference.Index));
                                }
                            }
                        }
                        if (pendingInstances.Count == 0)
                        {
                            break;
                        }
                        // A pass that already included non-static roots is the final one, so any
                        // still-pending instances are left without a path.
                        if (includeOtherRoots)
                        {
                            break;
                        }
                        // The second pass starts only from non-static roots. Static roots were
                        // handled and marked visited in the first pass.
                        includeOtherRoots = true;
                        includeStaticRoots = false;
                    }
                }
                // The result order follows dictionary enumeration, with no sorting.
                TypeRootPathInfo[] result = new TypeRootPathInfo[pathInfos.Count];
                pathInfos.Values.CopyTo(result, 0);
                return new RetrievedTypeRootPaths(result, instanceCount, newInstanceCount, !truncatedResult);
            }
            finally
            {
                this.profiler.LeaveRead();
            }
        }

        /// <summary>
        /// Ignores weak-reference roots and returns the referrer with the lowest RootPriority
        /// value, keeping the first one among ties. Returns null for the empty id or when only weak
        /// roots exist.
        /// </summary>
        private RootReferrer GetRootReferrer(TypeInstanceId instanceId)
        {
            RootReferrer bestReferrer = null;
            RootPriority bestPriority = RootPriority.Other;
            if (instanceId != TypeInstanceId.Empty)
            {
                IList<RootReferrer> referrers = this.profiler.PrimarySnapshot.Instances.GetRootReferrers(instanceId.ToValue());
                int count = referrers.Count;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        RootReferrer referrer = referrers[i];
                        if ((referrer.RootFlags & RootFlags.WeakRef) == 0)
                        {
                            RootPriority priority = this.GetRootPriority(referrer);
                            if (bestReferrer == null || priority < bestPriority)
                            {
                                bestReferrer = referrer;
                                bestPriority = priority;
                            }
                        }
                    }
                }
            }
            return bestReferrer;
        }

        /// <summary>
        /// Stack roots cover arguments, locals and methods. A GC-handle root ranks as GCHandle only
        /// if the handle instance has data and has referrers; otherwise it ranks as Other.
        /// </summary>
        private RootPriority GetRootPriority(RootReferrer referrer)
        {
            RootType rootType = referrer.RootType;
            switch (rootType)
            {
                case RootType.StaticField:
                    return RootPriority.StaticField;
                case RootType.Argument:
                case RootType.Local:
                case RootType.Method:
                    return RootPriority.Stack;
                case RootType.GCHandle:
                    {
                        GCHandleRootReferrer gcHandleReferrer = (GCHandleRootReferrer)referrer;
                        if (gcHandleReferrer.GcHandleInstanceId != TypeInstanceId.Empty)
                        {
                            TypeInstanceAccessor handleAccessor = this.profiler.GetTypeInstanceAccessor(gcHandleReferrer.GcHandleInstanceId);
                            if (handleAccessor.HasInstanceData && this.profiler.PrimarySnapshot.Instances.GetReferrers(gcHandleReferrer.GcHandleInstanceId).Count > 0)
                            {
                                return RootPriority.GCHandle;
                            }
                        }
                        return RootPriority.Other;
                    }
                default:
                    return RootPriority.Other;
            }
        }

        /// <summary>
        /// Receives the path target-side first and shortens it in place to wantedDepth entries,
        /// with a null entry marking the cut. Returns the truncation kind that was applied, or None
        /// when the path was short enough.
        /// </summary>
        private static RootPathTrunc TruncatePath(RootPathEntryPool entryPool, int wantedDepth, RootPathTrunc wantTruncate, List<TypeRootPathEntry> path)
        {
            switch (wantTruncate)
            {
                case RootPathTrunc.AtRoot:
                    // Example: with wantedDepth 3 and a 3-entry path a null is appended, making 4
                    // items. After Reverse that null comes first, on the root side.
                    if (path.Count >= wantedDepth)
                    {
                        path.Add(null);
                        return RootPathTrunc.AtRoot;
                    }
                    break;
                case RootPathTrunc.Middle:
                    {
                        // Example: 10 entries [e0..e9] with wantedDepth 4 give removeCount 7 and
                        // startIndex 2. e2..e8 are released, six are removed, and e8 is replaced
                        // by null, leaving [e0, e1, null, e9]. That keeps both ends and reports
                        // AtInstance.
                        int removeCount = path.Count - wantedDepth + 1;
                        if (removeCount > 0)
                        {
                            // With a path of exactly wantedDepth entries, removeCount is 1, so one
                            // entry is still replaced by null without shortening the list.
                            int startIndex = wantedDepth / 2;
                            for (int i = startIndex; i < startIndex + removeCount; i++)
                            {
                                entryPool.Release(path[i]);
                            }
                            path.RemoveRange(startIndex, removeCount - 1);
                            path[startIndex] = null;
                            return RootPathTrunc.AtInstance;
                        }
                        break;
                    }
                case RootPathTrunc.AtInstance:
                    {
                        // Example: 10 entries with wantedDepth 4 give removeCount 7. e0..e6 are
                        // released, six are removed, and e6 becomes null, leaving [null, e7, e8,
                        // e9]. The entries nearest the target are dropped, and after Reverse the
                        // null sits at the end.
                        int removeCount = path.Count - wantedDepth + 1;
                        if (removeCount > 0)
                        {
                            for (int i = 0; i < removeCount; i++)
                            {
                                entryPool.Release(path[i]);
                            }
                            path.RemoveRange(0, removeCount - 1);
                            path[0] = null;
                            return RootPathTrunc.AtInstance;
                        }
                        break;
                    }
            }
            return RootPathTrunc.None;
        }

        private void CheckCancelled()
        {
            this.progressToken.CheckCancelled();
        }

        /// <summary>
        /// Recycles TypeRootPathEntry objects between rebuilt paths. It also owns a fields scratch
        /// list that is passed to SetTypeRootPathEntryMembers.
        /// </summary>
        private class RootPathEntryPool
        {
            private Stack<TypeRootPathEntry> freeEntries = new Stack<TypeRootPathEntry>();
            internal readonly List<StructuredField> FieldsBuffer = new List<StructuredField>();

            internal TypeRootPathEntry Get()
            {
                if (this.freeEntries.Count > 0)
                {
                    return this.freeEntries.Pop();
                }
                return new TypeRootPathEntry();
            }

            /// <summary>
            /// Resets every non-null entry and pushes it back for reuse. Null cut markers are
            /// skipped.
            /// </summary>
            internal void ReturnAll(List<TypeRootPathEntry> entries)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    TypeRootPathEntry entry = entries[i];
                    if (entry != null)
                    {
                        entry.Reset();
                        this.freeEntries.Push(entry);
                    }
                }
            }

            /// <summary>
            /// Resets the entry but does not push it onto the free stack, so it is not handed out
            /// again by Get.
            /// </summary>
            internal void Release(TypeRootPathEntry entry)
            {
                if (entry != null)
                {
                    entry.Reset();
                }
            }
        }

        /// <summary>
        /// Breadth-first queue item. ParentIndex is the parent's position in the current pass's
        /// queue and FieldId is the index of the reference from that parent; both are -1 for roots.
        /// </summary>
        private struct QueueItem
        {
            internal uint InstanceId;
            internal int ParentIndex;
            internal int FieldId;

            internal QueueItem(uint instanceId, int parentIndex, int fieldId)
            {
                this.InstanceId = instanceId;
                this.ParentIndex = parentIndex;
                this.FieldId = fieldId;
            }
        }

        /// <summary>
        /// Dictionary key for a path: its entries in order, the root referrer and the truncation
        /// kind. The hash is computed once in Set, so the entries must not change while the key is
        /// in use.
        /// </summary>
        private sealed class RootPathKey : IEquatable<RootPathKey>
        {
            private IList<TypeRootPathEntry> entries;
            private RootReferrer rootReferrer;
            private RootPathTrunc truncateType;
            private int hashCode;

            internal RootPathKey()
            {
            }

            internal RootPathKey(IList<TypeRootPathEntry> entries, RootReferrer rootReferrer, RootPathTrunc truncateType)
            {
                this.Set(entries, rootReferrer, truncateType);
            }

            /// <summary>
            /// For each entry the running hash is shifted left by 8 and its top bits are added back
            /// before the entry's hash is added. A null cut marker adds only the shift, so its
            /// position still affects the result. The root referrer's match hash and the truncation
            /// kind are added last.
            /// </summary>
            internal void Set(IList<TypeRootPathEntry> entries, RootReferrer rootReferrer, RootPathTrunc truncateType)
            {
                this.entries = entries;
                this.rootReferrer = rootReferrer;
                this.hashCode = 0;
                this.truncateType = truncateType;
                for (int i = 0; i < entries.Count; i++)
                {
                    RootPathEntry<ManagedType> entry = entries[i];
                    this.hashCode = (this.hashCode << 8) + (this.hashCode >> 24);
                    if (entry != null)
                    {
                        this.hashCode += entry.GetHashCode(true);
                    }
                }
                if (rootReferrer != null)
                {
                    this.hashCode += rootReferrer.GetMatchHashCode();
                }
                this.hashCode += ((int)truncateType).GetHashCode();
            }

            public override int GetHashCode()
            {
                return this.hashCode;
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as RootPathKey);
            }

            /// <summary>
            /// Root referrers are equal if they are the same reference or Matches says so, so a
            /// null referrer equals only another null. Truncation kind and entry count must match,
            /// and nulls must sit at the same positions. The remaining entries are compared in
            /// order with Equals(other, true).
            /// </summary>
            public bool Equals(RootPathKey other)
            {
                if (other != null)
                {
                    if ((object)this.rootReferrer == (object)other.rootReferrer || (this.rootReferrer != null && this.rootReferrer.Matches(other.rootReferrer)))
                    {
                        if (other.truncateType == this.truncateType && this.entries.Count == other.entries.Count)
                        {
                            int count = this.entries.Count;
                            for (int i = 0; i < count; i++)
                            {
                                RootPathEntry<ManagedType> entry = this.entries[i];
                                RootPathEntry<ManagedType> otherEntry = other.entries[i];
                                if (entry == null)
                                {
                                    if (otherEntry != null)
                                    {
                                        return false;
                                    }
                                }
                                else if (!entry.Equals(otherEntry, true))
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Lower values are preferred by GetRootReferrer, so the declaration order is the ranking.
        /// </summary>
        private enum RootPriority
        {
            StaticField,
            Stack,
            GCHandle,
            Other
        }
    }
}
