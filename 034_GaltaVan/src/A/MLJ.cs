/*
 * Builds rooted-instance sets for a ProfilerComparison from a set of entry instances. Each
 * calculation clears its output, walks forward from the entries to collect candidates, then prunes
 * them either with a walk from the roots or, in CalculateRooted when candidates are few, with a
 * backward search along incoming references. Each ends by passing every entry to B on the output.
 * The strong-root set, the walker used by CalculateUnreachable and the backward-search scratch set
 * are kept in fields and reused across calls.
 */
using System.Collections.Generic;

using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using StopToken = GaltaVan.Threading.OpInfoToken;

namespace A
{
    internal class MLJ
    {
        #region Constructors

        /// <summary>
        /// The token is checked on each instance visited by the forward and root walks, so long
        /// walks can be cancelled.
        /// </summary>
        internal MLJ(ProfilerComparison comparer, StopToken opToken)
        {
            this.comparer = comparer;
            this.opToken = opToken;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calculates the rooted reference set.
        /// </summary>
        /// <param name="entryInstances">The entry instances.</param>
        /// <param name="rootedInstances">The rooted instances.</param>
        internal void CalculateRooted(InstanceSet entryInstances,
                                      InstanceSet rootedInstances)
        {
            ME.G(entryInstances, "entryInstances");
            ME.G(rootedInstances, "rootedInstances");

            var merged = comparer;
            var timeline = merged.XS;
            var filter = merged.ReferencesFilter;

            // Clearing comes before the empty check, so an empty entry set leaves an empty result
            // rather than stale contents.
            rootedInstances.Clear();
            if (entryInstances.Count == 0)
                return;

            var baseRootInstances = GetRootInstances();

            var walker = new ReferenceWalker(merged);

            // Second flag false: each reached instance that fails baseRootInstances.Q goes to B
            // and is followed; instances that pass Q are neither collected nor walked through.
            walker.WalkReferences(entryInstances, false, obj =>
                {
                    opToken.CheckCancelled();
                    uint objId = obj.ToValue();
                    if (!baseRootInstances.Q(objId))
                    {
                        rootedInstances.B(obj.ToValue());
                        return ReferenceWalkerAction.Follow;
                    }

                    return ReferenceWalkerAction.NoFollow;
                });

            // With rootedRefDirectThreshold 0.5 and timeline.LC of 1000, 501 or more candidates
            // take the root walk, while 500 or fewer take the backward search.
            int instanceCount = timeline.LC;
            if (rootedInstances.Count > rootedRefDirectThreshold * instanceCount) {
                // "rootedInstances" started to get large. Remove everything that can be
                // reached from the roots without passing an entry instance.
                walker.WalkReferences(baseRootInstances, true, obj =>
                    {
                        opToken.CheckCancelled();
                        uint objId = obj.ToValue();
                        if (entryInstances.Q(objId))
                            return ReferenceWalkerAction.NoFollow;

                        rootedInstances.N(objId);
                        return ReferenceWalkerAction.Follow;
                    });
            }
            else
            { // Backwards search along non-rooted references
                // Created on first use and cleared at the end of this branch, so later calls reuse
                // one set.
                if (reverseRootedInstanceSet == null)
                    reverseRootedInstanceSet = merged.CreateInstanceSet();
                var reverseRootedInstances = reverseRootedInstanceSet;

                foreach (var start in rootedInstances)
                {
                    if (!reverseRootedInstances.Q(start))
                    {
                        // Not already traversed.
                        bool found = false;
                        // Looks for one incoming reference, filtered by merged.ReferencesFilter,
                        // whose source is neither an entry nor a candidate and reports
                        // IsReachable; the first such source ends the scan.
                        using (var incomingRefs = timeline.IY(start, filter).M())
                        {
                            while (incomingRefs.MoveNext())
                            {
                                var instanceId = incomingRefs.Current;
                                if (!entryInstances.Q(instanceId) &&
                                    !rootedInstances.Q(instanceId))
                                {
                                    // Found a incoming reference that is neither from an entry nor a rooted instance
                                    var instance = new TypeInstanceAccessor(timeline, instanceId.ToValue());

                                    if (instance.IsReachable)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (found)
                        {
                            // A node is followed only when rootedInstances.Q and
                            // reverseRootedInstances.B both return true, so the walk stays inside
                            // the candidates.
                            walker.O(new[]{start}, true, obj =>
                                {
                                    if (rootedInstances.Q(obj) && reverseRootedInstances.B(obj))
                                        return ReferenceWalkerAction.Follow;

                                    return ReferenceWalkerAction.NoFollow;
                                });
                        }
                    }
                }

                foreach(var instanceId in reverseRootedInstances)
                {
                    rootedInstances.N(instanceId.ToValue());
                }

                reverseRootedInstances.Clear();
            }

            // Entries are added last, so they stay in the result whatever the pruning above did to
            // them.
            foreach (var instanceId in entryInstances)
            {
                rootedInstances.B(instanceId.ToValue());
            }

        }

        /// <summary>
        /// Unlike CalculateRooted, the caller may supply the roots and an outgoingReachable
        /// restriction, and entryInstances is changed: each entry met from the roots is passed to N
        /// on it and, if given, to B on reachableEntryInstances.
        /// </summary>
        internal void CalculateUnreachable(InstanceSet entryInstances,
                                           ICollection<TypeInstanceId>
                                               rootInstances,
                                           InstanceSet outgoingReachable,
                                           InstanceSet rootedInstances,
                                           InstanceSet reachableEntryInstances)
        {
            ME.G(entryInstances, "entryInstances");
            ME.G(rootedInstances, "rootedInstances");

            rootedInstances.Clear();
            if (reachableEntryInstances != null)
                reachableEntryInstances.Clear();

            if (entryInstances == null || entryInstances.Count == 0)
                return;

            // Null falls back to the cached strong-root set.
            if (rootInstances == null)
                rootInstances = GetRootInstances();

            // Kept in a field, whereas CalculateRooted builds a new walker per call.
            if (walker == null)
                walker = new ReferenceWalker(comparer);

            walker.WalkReferences(entryInstances, false, obj =>
                {
                    opToken.CheckCancelled();
                    uint instanceId = obj.ToValue();

                    // Without outgoingReachable every visited instance is collected and followed;
                    // with it, collection and following stop where outgoingReachable.Q is false.
                    if (outgoingReachable == null || outgoingReachable.Q(instanceId))
                    {
                        rootedInstances.B(obj.ToValue());
                        return ReferenceWalkerAction.Follow;
                    }

                    return ReferenceWalkerAction.NoFollow;
                });

            walker.WalkReferences(
                rootInstances, outgoingReachable == null, obj =>
                {
                    opToken.CheckCancelled();
                    uint instanceId = obj.ToValue();
                    if (outgoingReachable != null && !outgoingReachable.Q(instanceId) &&
                        !entryInstances.Q(instanceId))
                        return ReferenceWalkerAction.NoFollow;

                    // An entry ends the root path here, so instances behind it are not passed to N
                    // through this path.
                    if (entryInstances.Q(instanceId))
                    {
                        entryInstances.N(instanceId);
                        if (reachableEntryInstances != null)
                            reachableEntryInstances.B(instanceId);
                        return ReferenceWalkerAction.NoFollow;
                    }

                    rootedInstances.N(instanceId);
                    return ReferenceWalkerAction.Follow;
                });

            foreach(var instanceId in entryInstances)
            {
                rootedInstances.B(instanceId.ToValue());
            }

        }

        /// <summary>
        /// Built once from the AllStrong roots and then returned unchanged, so roots stay fixed for
        /// this instance's lifetime.
        /// </summary>
        private InstanceSet GetRootInstances()
        {
            if (rootInstanceSet == null)
            {
                var roots = comparer.GetRootInstances(RootClassification.AllStrong, false);
                rootInstanceSet = comparer.CreateInstanceSet(roots);
            }

            return rootInstanceSet;
        }

        #endregion

        ProfilerComparison comparer;

        StopToken opToken;

        ReferenceWalker walker;

        InstanceSet rootInstanceSet;
        InstanceSet reverseRootedInstanceSet;

        /// <summary>
        /// Fraction of timeline.LC above which CalculateRooted prunes by walking from the roots.
        /// </summary>
        double rootedRefDirectThreshold = 0.5;
    }
}
