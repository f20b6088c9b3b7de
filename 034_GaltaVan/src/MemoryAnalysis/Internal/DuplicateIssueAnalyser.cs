/*
 * Groups duplicate-instance sets of one managed type so the analyser can report, count and filter
 * their instances as one unit. The sets live in a HashSet. Every instance of every set is exposed
 * both as a plain id and as a CA issue whose link points back to its set. A running instance count
 * is kept beside the sets instead of being summed on demand, so AddSet, RemoveSet and FilterIssues
 * must each adjust it whenever a set is added, removed or shrunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace MemoryAnalysis.Internal
{
    internal partial class DuplicateIssueAnalyser : GaltaVan.Profiler.Memory.Analysis.IssueAnalyser
    {
        private class DuplicateInstancesGroup : CI
        {
            /// <summary>
            /// Membership follows the sets' own equality, so an equal set can be held only once and
            /// a second add is refused.
            /// </summary>
            private HashSet<DuplicateInstancesSet> foldableSets;
            private GaltaVan.Metadata.Managed.ManagedType typeInfo;
            private Op analyser;
            /// <summary>
            /// Only stored and returned through ExtendedSize; nothing in this class computes or
            /// reads it.
            /// </summary>
            private System.Nullable<GaltaVan.Profiler.Memory.ExtendedSize> extendedSize;
            /// <summary>
            /// This cached total must stay equal to the sum of the set sizes; AddSet, RemoveSet
            /// and FilterIssues keep it current.
            /// </summary>
            private int instancesCount;

            internal DuplicateInstancesGroup(GaltaVan.Metadata.Managed.ManagedType typeInfo, Op analyser)
            {
                this.foldableSets = new HashSet<DuplicateInstancesSet>();
                this.typeInfo = typeInfo;
                this.analyser = analyser;
            }

            public System.Nullable<GaltaVan.Profiler.Memory.ExtendedSize> ExtendedSize
            {
                get
                {
                    return this.extendedSize;
                }
                set
                {
                    this.extendedSize = value;
                }
            }

            /// <summary>
            /// Built lazily on each enumeration, so every pass creates new objects. Each set gets
            /// one fresh link array that all of its instances share, and v is always null.
            /// </summary>
            internal override System.Collections.Generic.IEnumerable<CA> Issues
            {
                get
                {
                    foreach (DuplicateInstancesSet set in this.foldableSets)
                    {
                        IssueLink[] links = new IssueLink[] 
                                { new DuplicateSetIssueLink(set, false)};
                        foreach (TypeInstanceId item in set.Instances)
                        {
                            yield return new CA { D = item, v = null, agw = links };
                        }
                    }
                }
            }

            internal override System.Collections.Generic.IEnumerable<GaltaVan.Profiler.Memory.TypeInstanceId> InstanceIds
            {
                get
                {
                    foreach (DuplicateInstancesSet set in this.foldableSets)
                    {
                        foreach (TypeInstanceId item in set.Instances)
                        {
                            yield return item;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the cached total in constant time instead of summing the sets on each call.
            /// </summary>
            internal override int InstanceCount
            {
                get
                {
                    return this.instancesCount;
                }
            }

            internal override bool IsSingleton
            {
                get
                {
                    return false;
                }
            }

            internal System.Collections.Generic.ICollection<DuplicateInstancesSet> DuplicateSets
            {
                get { return this.foldableSets; }
            }

            internal Op Owner
            {
                get
                {
                    return this.analyser;
                }
                set
                {
                    this.analyser = value;
                }
            }

            internal override GaltaVan.Metadata.Managed.ManagedType ManagedType
            {
                get
                {
                    return this.typeInfo;
                }
            }

            /// <summary>
            /// An equal set already present gives false and leaves the count alone. Adding a new
            /// 3-instance set to a group counting 5 makes the count 8.
            /// </summary>
            internal bool AddSet(DuplicateInstancesSet set)
            {
                if (this.foldableSets.Contains(set))
                {
                    return false;
                }

                this.foldableSets.Add(set);
                // A set added here and shrunk later by FilterIssues lowers this count there.
                this.instancesCount += set.Instances.Count;
                return true;
            }

            /// <summary>
            /// Checks the sets one by one and stops at the first that holds the id, so the cost
            /// grows with the number of sets.
            /// </summary>
            internal override bool ContainsInstance(TypeInstanceId instanceId)
            {
                foreach (DuplicateInstancesSet set in this.foldableSets)
                {
                    if (set.Instances.Contains(instanceId))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Subtracts the set's instance count as it stands at removal time, so a set already
            /// shrunk by FilterIssues takes off only what is left. A set not in the group returns
            /// false and changes nothing.
            /// </summary>
            internal bool RemoveSet(DuplicateInstancesSet set)
            {
                if (this.foldableSets.Remove(set))
                {
                    this.instancesCount -= set.Instances.Count;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The predicate sees each instance wrapped exactly as Issues would yield it. If 2 of a
            /// set's 5 instances are discarded, the count drops by 2 and G receives the 3
            /// survivors. A set with nothing discarded is left untouched.
            /// </summary>
            internal override void FilterIssues(System.Predicate<CA> discardPred)
            {
                foreach (DuplicateInstancesSet set in this.foldableSets)
                {
                    IssueLink[] links = new IssueLink[] 
                                { new DuplicateSetIssueLink(set, false)};
                    var remainingInstances = new List<TypeInstanceId>(set.Instances.Count);
                    foreach (TypeInstanceId item in set.Instances)
                    {
                        if (!discardPred(new CA { D = item, v = null, agw = links }))
                            remainingInstances.Add(item);
                    }

                    // Replace the instances of the set by the remaining ones.
                    if (remainingInstances.Count < set.Instances.Count)
                    {
                        this.instancesCount -= set.Instances.Count - remainingInstances.Count;
                        set.G(remainingInstances.ToArray());
                    }
                }
            }
        }
    }
}
