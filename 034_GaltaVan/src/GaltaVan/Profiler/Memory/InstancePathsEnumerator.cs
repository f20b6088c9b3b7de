/*
 * Finds shortest reference chains in a profiled heap snapshot using breadth-first searches over
 * ProfilerData instances. EnumReferencePaths searches forward from one start instance along
 * outgoing references until it reaches target instances. EnumReferrerPaths runs one backward
 * search per target along referrers until it reaches root instances. Both searches keep a flat
 * list of QueueEntry records whose parent indexes let a hit be walked back into an id list, which
 * CreateRootPath turns into a ReferencesPath, optionally resolving the field behind each link. The
 * reference filter, IgnoreReferences and ResolveReferenceFields are read while enumerating, and
 * OpInfo holds the caller's token only while an enumeration runs.
 */
namespace GaltaVan.Profiler.Memory
{
    using A;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Threading;

    /// <summary>
    /// Provides methods for finding all unique shortest paths between a specified instance and a number of other instances.
    /// </summary>
    public class InstancePathsEnumerator
    {
        /// <summary>
        /// Passed to GetReferences and GetReferrers during the searches and to
        /// GetReferenceFieldAccessor when resolving link fields, so changing it between
        /// enumerations changes which edges are followed.
        /// </summary>
        private ReferencesFilter referenceFilter;

        /// <summary>
        /// A collection of instance references that shouldn't be followed.
        /// </summary>
        public ICollection<InstanceReference> IgnoreReferences;

        /// <summary>
        /// A collection of root instances that shouldn't be followed.
        /// </summary>
        public ICollection<TypeInstanceId> IgnoreRoots;

        /// <summary>
        /// Source of the instance accessors for both searches and of the process used to look up
        /// runtime types.
        /// </summary>
        internal readonly ProfilerData profilerData;
        private bool resolveReferenceFields = true;

        /// <summary>
        /// Only sets the data source and filter; IgnoreReferences and IgnoreRoots stay null until a
        /// caller assigns them.
        /// </summary>
        internal InstancePathsEnumerator(ProfilerData profilerData, ReferencesFilter filter)
        {
            this.profilerData = profilerData;
            this.ReferenceFilter = filter;
        }

        /// <summary>
        /// Specifies whether references should resolve the actual fields used to create a reference.
        /// Default is true. Change to false when no need to resolve reference fields to increase performance.
        /// </summary>
        public bool ResolveReferenceFields
        {
            get { return this.resolveReferenceFields; }
            set { this.resolveReferenceFields = value; }
        }

        /// <summary>
        /// Gets or sets a reference filter used to filter references from instances.
        /// </summary>
        public ReferencesFilter ReferenceFilter
        {
            get { return this.referenceFilter; }
            set { this.referenceFilter = value; }
        }

        /// <summary>
        /// Set at the start of an enumeration and reset to OpInfoToken.Empty in its finally block;
        /// it lives on the instance, so it reflects whichever enumeration set it last.
        /// </summary>
        protected OpInfoToken OpInfo { get; private set; }

        /// <summary>
        /// Enumerates all references paths from a specified instance to the specified target instances.
        /// </summary>
        public IEnumerable<ReferencesPath<TypeInstanceId>> EnumReferencePaths(
            TypeInstanceId fromInstance, ICollection<TypeInstanceId> toInstances, OpInfoToken opInfo)
        {
            ProfilerData profilerData = this.profilerData;
            // Because this method is an iterator, nothing here runs until the first MoveNext, so
            // the token is in place only while the caller is consuming results.
            this.OpInfo = opInfo;
            try
            {
                ProfiledProcess process = profilerData.Process;
                // Ids are marked when enqueued, not when processed, so each instance enters the
                // queue at most once and keeps the parent of the first, shortest route that
                // reached it.
                HashSet<TypeInstanceId> queuedInstances = new HashSet<TypeInstanceId>();
                // The queue is never dequeued from; entries stay in place so that QueueEntry.PosInQueue
                // can walk back through the parents to rebuild a path.
                List<QueueEntry> queue = new List<QueueEntry>();
                // Reused buffer for each found path; CreateRootPath copies the ids into its own
                // array, so clearing the buffer right after doesn't affect the returned path.
                List<TypeInstanceId> finalPath = new List<TypeInstanceId>(100);

                int queuePos = 0;
                queuedInstances.Clear();
                queue.Clear();

                {
                    TypeInstanceId id = fromInstance;
                    // A parent index of -1 marks the start entry, where path reconstruction stops.
                    queue.Add(new QueueEntry(id, -1));
                    queuedInstances.Add(id);
                }

                while (queuePos < queue.Count)
                {
                    // Checked once per dequeued entry, so cancellation is observed between
                    // instances instead of only after the whole walk.
                    this.OpInfo.CheckCancelled();

                    // The index of the entry being processed becomes the parent index of every
                    // reference it enqueues.
                    int currentId = queuePos;
                    QueueEntry entry = queue[queuePos++];

                    TypeInstanceId instance = entry.Id;

                    TypeInstanceAccessor accessor = profilerData.GetTypeInstance(instance);

                    if (accessor.HasReferences)
                    {
                        // Instance actually references other instances

                        var runtimeType = process.GetRuntimeType(accessor.TypeId);
                        // GC handle pseudo instances other than the start are dropped before the
                        // target check, so they are neither reported nor expanded; the start is
                        // exempt so a search can begin at one.
                        if (instance != fromInstance
                            && runtimeType.IsGCHandlePseudoType)
                        {
                            // Probably contains a root ref, but always root so skip

                            continue;
                        }

                        // A target ends its branch: its references aren't expanded, so a path
                        // never runs through one target to reach another.
                        if (toInstances.Contains(instance))
                        {
                            // It was one of the target instances, reconstruct the shortest path

                            while (entry.PosInQueue != -1)
                            {
                                // Walks parent indexes from the hit back to the start, so the list
                                // runs target first and start last; e.g. start S at index 0, A at
                                // 1 with parent 0, and target T at 4 with parent 1 give [T, A, S].
                                finalPath.Add(entry.Id);
                                entry = queue[entry.PosInQueue];
                            }

                            // Adds the start entry, which the loop stops at without adding.
                            finalPath.Add(entry.Id);

                            ReferencesPath<TypeInstanceId> foundPath = this.CreateRootPath(finalPath);
                            finalPath.Clear();

                            // Yielded as soon as found, so paths come out in breadth-first order,
                            // with the nearest targets first.
                            yield return foundPath;
                            
                            continue;
                        }

                        foreach (TypeInstanceId newRef in accessor.GetReferences(referenceFilter))
                        {
                            if (IgnoreReferences != null)
                            {
                                // The edge from the current instance to newRef is looked up keyed
                                // as (newRef, instance).
                                InstanceReference reference = new InstanceReference(newRef, instance);
                                if (IgnoreReferences.Contains(reference))
                                    continue;
                            }

                            // Add returns false for ids already seen, so duplicates and cycles are
                            // never enqueued twice.
                            if (queuedInstances.Add(newRef))
                            {
                                // Not previously checked, enque the reference for processing

                                queue.Add(new QueueEntry(newRef, currentId));
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs when the search completes or when the caller disposes the enumerator early,
                // e.g. by breaking out of a foreach.
                this.OpInfo = OpInfoToken.Empty;
            }
        }

        /// <summary>
        /// Internal entry.
        /// </summary>
        internal class QueueEntry
        {
            internal readonly TypeInstanceId Id;
            /// <summary>
            /// Index in the queue list of the entry that discovered this one, or -1 for the search
            /// start.
            /// </summary>
            internal readonly int PosInQueue;

            internal QueueEntry(TypeInstanceId id, int posInQueue)
            {
                this.Id = id;
                this.PosInQueue = posInQueue;
            }
        }

        /// <summary>
        /// Runs a separate backward search from each target over referrers until root instances are
        /// hit, yielding at most one shortest path per target and root; a null or empty target
        /// collection yields nothing.
        /// </summary>
        public IEnumerable<ReferencesPath<TypeInstanceId>> EnumReferrerPaths(
            ICollection<TypeInstanceId> targetInstances, ICollection<TypeInstanceId> rootInstances, OpInfoToken opInfo)
        {
            if (targetInstances == null || targetInstances.Count == 0)
                yield break;

            ProfilerData profilerData = this.profilerData;
            this.OpInfo = opInfo;
            try
            {
                ProfiledProcess process = profilerData.Process;
                HashSet<TypeInstanceId> queuedInstances = new HashSet<TypeInstanceId>();
                List<QueueEntry> queue = new List<QueueEntry>();
                List<TypeInstanceId> finalPath = new List<TypeInstanceId>(100);

                int queuePos = 0;

                foreach (TypeInstanceId firstTarget in targetInstances)
                {
                    // Search state is reset for each target, so results for one target don't
                    // depend on what an earlier search visited.
                    queuePos = 0;
                    queuedInstances.Clear();
                    queue.Clear();

                    {
                        TypeInstanceId id = firstTarget;
                        queue.Add(new QueueEntry(id, -1));
                        queuedInstances.Add(id);
                    }

                    while (queuePos < queue.Count)
                    {
                        this.OpInfo.CheckCancelled();

                        int currentId = queuePos;
                        QueueEntry entry = queue[queuePos++];

                        TypeInstanceId instance = entry.Id;

                        TypeInstanceAccessor accessor = profilerData.GetTypeInstance(instance);

                        if (accessor.HasReferences)
                        {
                            // Instance actually references other instances

                            var runtimeType = process.GetRuntimeType(accessor.TypeId);
                            if (instance != firstTarget && runtimeType.IsGCHandlePseudoType)
                            {
                                // Probably contains a root ref, but always root so skip

                                continue;
                            }

                            // A root stops its branch, so only the first root on any chain is
                            // reported.
                            if (rootInstances.Contains(instance))
                            {
                                // It was one of the root instances, reconstruct the shortest path

                                while (entry.PosInQueue != -1)
                                {
                                    // Parents point back toward the target, so this path comes out
                                    // root first and target last.
                                    finalPath.Add(entry.Id);
                                    entry = queue[entry.PosInQueue];
                                }

                                finalPath.Add(entry.Id);

                                ReferencesPath<TypeInstanceId> foundPath = this.CreateRootPath(finalPath);
                                finalPath.Clear();

                                yield return foundPath;

                                continue;
                            }

                            // Follows referrers instead of references, walking edges backwards
                            // toward the roots.
                            foreach (TypeInstanceId newRef in accessor.GetReferrers(ReferenceFilter))
                            {
                                if (IgnoreReferences != null)
                                {
                                    InstanceReference reference = new InstanceReference(newRef, instance);
                                    if (IgnoreReferences.Contains(reference))
                                        continue;
                                }

                                // The same once-only enqueueing as the forward search, done with
                                // Contains followed by Add.
                                if (!queuedInstances.Contains(newRef))
                                {
                                    queuedInstances.Add(newRef);

                                    // Not previously checked, enque the reference for processing

                                    queue.Add(new QueueEntry(newRef, currentId));
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                this.OpInfo = OpInfoToken.Empty;
            }
        }

        /// <summary>
        /// Turns an id list into Count - 1 entries, pairing each id with the field
        /// GetReferenceFieldAccessor reports for the next id; the last id appears only as that
        /// final link. E.g. [R, A, T] gives entries R (field to A) and A (field to T), and a one-id
        /// list, as when the start is itself a hit, gives an empty path.
        /// </summary>
        protected virtual ReferencesPath<TypeInstanceId> CreateRootPath(List<TypeInstanceId> rootPath)
        {
            RootPathEntry<TypeInstanceId>[] extPath = new RootPathEntry<TypeInstanceId>[rootPath.Count - 1];
            int len = extPath.Length;
            for (int i = 0; i < len; i++)
            {
                TypeInstanceId entryId = rootPath[i];
                InlineValueCollection<StructuredField> refField = default(InlineValueCollection<StructuredField>);
                // When disabled, no accessor is built per link and refField stays empty.
                if (this.ResolveReferenceFields)
                {
                    TypeInstanceId referenceId = TypeInstanceId.Empty;
                    referenceId = rootPath[i + 1];

                    if (referenceId != TypeInstanceId.Empty)
                    {
                        TypeInstanceAccessor accessor = new TypeInstanceAccessor(profilerData, entryId.ToValue());
                        StructuredField field = accessor.GetReferenceFieldAccessor(referenceId, true, ReferenceFilter);
                        // If no field is found, the entry is left without a field rather than
                        // failing.
                        if (field != null)
                            refField.Add(field);
                    }
                }

                extPath[i] = new RootPathEntry<TypeInstanceId>(entryId, refField, false);
            }

            return new ReferencesPath<TypeInstanceId>(extPath);
        }
    }
}
