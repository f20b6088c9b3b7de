using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Finds what a set of entry instances (such as the delegates of a snapshot) keeps alive: the
    /// instances reached from the entries that the roots can't reach without passing through an
    /// entry, and the entries that the roots reach directly.
    /// </summary>
    internal sealed class DelegateRootReferenceWalker
    {
        private readonly ProfilerComparison comparison;
        private readonly ReferencesFilter filter;

        public DelegateRootReferenceWalker(ProfilerComparison comparison, ReferencesFilter filter)
        {
            this.comparison = comparison;
            this.filter = filter;
        }

        /// <summary>
        /// Fills <paramref name="rootedInstances"/> with the instances held only through the entries
        /// (and the entries that the roots don't reach directly), and
        /// <paramref name="rootReachedEntries"/> with the entries that the roots reach without
        /// passing through another entry. The walk from the roots starts at
        /// <paramref name="searchMask"/> (the strong roots when null) and, when
        /// <paramref name="searchSet"/> is given, goes only through its instances.
        /// </summary>
        public void Walk(InstanceSet entryInstances, ICollection<TypeInstanceId> searchMask, InstanceSet searchSet,
            InstanceSet rootedInstances, InstanceSet rootReachedEntries)
        {
            rootedInstances.Clear();
            rootReachedEntries.Clear();
            if (entryInstances.Count == 0)
                return;

            var walker = new ReferenceWalker(this.comparison, this.filter, null);
            walker.WalkReferences(entryInstances, false, id =>
            {
                if (searchSet == null || searchSet.Contains(id))
                {
                    rootedInstances.Add(id);
                    return ReferenceWalkerAction.Follow;
                }
                return ReferenceWalkerAction.NoFollow;
            });

            var unreachedEntries = new InstanceSet(entryInstances);
            if (searchMask == null)
                searchMask = this.comparison.GetRootInstances(RootClassification.AllStrong, false);
            walker.WalkReferences(searchMask, true, id =>
            {
                if (entryInstances.Contains(id))
                {
                    unreachedEntries.Remove(id);
                    rootReachedEntries.Add(id);
                    return ReferenceWalkerAction.NoFollow;
                }
                if (searchSet != null && !searchSet.Contains(id))
                    return ReferenceWalkerAction.NoFollow;

                rootedInstances.Remove(id);
                return ReferenceWalkerAction.Follow;
            });

            rootedInstances.UnionWith(unreachedEntries);
        }
    }
}
