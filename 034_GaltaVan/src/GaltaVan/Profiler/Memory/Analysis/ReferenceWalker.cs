using System;
using System.Collections.Generic;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Walks the instances of the primary snapshot of a comparison through their references (or
    /// referrers), breadth first, visiting each instance once per walk. The callback decides for
    /// each visited instance whether the walk goes on past it, stops there, or ends.
    /// </summary>
    public sealed class ReferenceWalker : IDisposable
    {
        private readonly ProfilerComparison comparison;
        private readonly ReferencesFilter filter;
        private readonly OpInfoToken opToken;
        private HashSet<TypeInstanceId> visited = new HashSet<TypeInstanceId>();

        /// <summary>
        /// References hidden by filter are not followed; a null filter follows all of them. A null
        /// opToken is never cancelled.
        /// </summary>
        public ReferenceWalker(ProfilerComparison comparison, ReferencesFilter filter, OpInfoToken opToken)
        {
            this.comparison = comparison;
            this.filter = filter;
            this.opToken = opToken;
        }

        public void WalkReferences(TypeInstanceId startId, bool includeStart, ReferenceWalkerCallback callback)
        {
            this.Walk(new TypeInstanceId[] { startId }, includeStart, callback, false);
        }

        /// <summary>
        /// With includeStart the start instances are handed to the callback like the others;
        /// otherwise they are followed without being handed to it.
        /// </summary>
        public void WalkReferences(IEnumerable<TypeInstanceId> startIds, bool includeStart, ReferenceWalkerCallback callback)
        {
            this.Walk(startIds, includeStart, callback, false);
        }

        public void WalkReferrers(TypeInstanceId startId, bool includeStart, ReferenceWalkerCallback callback)
        {
            this.Walk(new TypeInstanceId[] { startId }, includeStart, callback, true);
        }

        /// <summary>
        /// Starts a new visit from the start instances, as WalkReferences does; the instances it
        /// visited can be had from CreateVisitedSet until the next visit.
        /// </summary>
        public void BeginVisit(IEnumerable<TypeInstanceId> startIds, bool includeStart, ReferenceWalkerCallback callback)
        {
            this.Walk(startIds, includeStart, callback, false);
        }

        /// <summary>
        /// The instances visited by the last walk, the start instances included.
        /// </summary>
        public InstanceSet CreateVisitedSet()
        {
            return new InstanceSet(this.visited);
        }

        private void Walk(IEnumerable<TypeInstanceId> startIds, bool includeStart, ReferenceWalkerCallback callback, bool referrers)
        {
            this.visited.Clear();
            var pending = new Queue<TypeInstanceId>();
            foreach (TypeInstanceId startId in startIds)
            {
                if (this.visited.Add(startId))
                {
                    ReferenceWalkerAction action = includeStart ? callback(startId) : ReferenceWalkerAction.Follow;
                    if (action == ReferenceWalkerAction.Stop)
                        return;
                    if (action == ReferenceWalkerAction.Follow)
                        pending.Enqueue(startId);
                }
            }

            while (pending.Count > 0)
            {
                if (this.opToken != null)
                    this.opToken.CheckCancelled();

                TypeInstanceId fromId = pending.Dequeue();
                foreach (TypeInstanceId toId in this.GetRelated(fromId, referrers))
                {
                    if (!this.visited.Add(toId))
                        continue;

                    ReferenceWalkerAction action = callback(toId);
                    if (action == ReferenceWalkerAction.Stop)
                        return;
                    if (action == ReferenceWalkerAction.Follow)
                        pending.Enqueue(toId);
                }
            }
        }

        private IEnumerable<TypeInstanceId> GetRelated(TypeInstanceId instanceId, bool referrers)
        {
            TypeInstance instance = this.comparison.GetTypeInstance(instanceId);
            if (instance == null)
                return new TypeInstanceId[0];

            if (!referrers)
                return new TypeInstanceAccessor(instanceId, instance).GetReferences(this.filter);

            var related = new List<TypeInstanceId>();
            foreach (TypeInstanceId referrerId in instance.Snapshot.GetReferrers(instanceId))
            {
                TypeInstance referrer = instance.Snapshot.GetTypeInstance(referrerId);
                if (referrer != null && referrer.IsReachable && (this.filter == null || !this.filter.IsReferenceHidden(referrerId, instanceId)))
                    related.Add(referrerId);
            }
            return related;
        }

        public void Dispose()
        {
            this.visited = new HashSet<TypeInstanceId>();
        }
    }
}
