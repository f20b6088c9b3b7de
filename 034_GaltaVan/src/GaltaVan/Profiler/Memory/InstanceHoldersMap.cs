using System;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The holders of each reachable instance of the primary snapshot, as the indices that a
    /// selector gives them: one for each reachable instance referencing it, and, when a root
    /// references it, the index of the instance itself asked about as root-held.
    /// </summary>
    internal class InstanceHoldersMap<T>
    {
        private readonly ProfilerComparison comparison;
        private readonly OpInfoToken opToken;
        private readonly HolderIndexSelector<T> selector;
        private InstanceDictionary<IndexSet<T>> holders;

        internal InstanceHoldersMap(ProfilerComparison comparison, OpInfoToken opToken, HolderIndexSelector<T> selector)
        {
            if (comparison == null)
                throw new ArgumentNullException("comparison");
            if (selector == null)
                throw new ArgumentNullException("selector");

            this.comparison = comparison;
            this.opToken = opToken;
            this.selector = selector;
        }

        internal void Build()
        {
            InstanceSnapshot snapshot = this.comparison.PrimarySnapshot.Instances;
            InstanceDictionary<IndexSet<T>> map = this.comparison.CreateInstanceDictionary<IndexSet<T>>();

            foreach (TypeInstance instance in snapshot.Instances)
            {
                if (this.opToken != null)
                    this.opToken.CheckCancelled();

                if (!instance.IsReachable)
                    continue;

                TypeInstanceId instanceId = instance.InstanceId;
                IndexSet<T> instanceHolders = null;

                foreach (TypeInstanceId referrerId in snapshot.GetReferrers(instanceId))
                {
                    TypeInstance referrer = snapshot.GetTypeInstance(referrerId);
                    if (referrer == null || !referrer.IsReachable)
                        continue;

                    if (instanceHolders == null)
                        instanceHolders = new IndexSet<T>();
                    instanceHolders.Add(this.selector(referrerId, false));
                }

                if (snapshot.GetRootReferrers(instanceId.ToValue()).Count > 0)
                {
                    if (instanceHolders == null)
                        instanceHolders = new IndexSet<T>();
                    instanceHolders.Add(this.selector(instanceId, true));
                }

                if (instanceHolders != null)
                    map[instanceId] = instanceHolders;
            }

            this.holders = map;
        }

        /// <summary>
        /// False when the instance has no holders, or when the map has not been built.
        /// </summary>
        internal bool TryGetHolders(TypeInstanceId instanceId, out IndexSet<T> instanceHolders)
        {
            instanceHolders = null;
            return this.holders != null && this.holders.TryGetValue(instanceId, out instanceHolders);
        }
    }
}
