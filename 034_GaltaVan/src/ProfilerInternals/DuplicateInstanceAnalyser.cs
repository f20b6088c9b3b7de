/*
 * Holds the duplicate-instance sets found for one managed type and presents every instance in
 * every set as an analysis issue. Each issue carries a one-element link array holding a
 * DuplicateSetIssueLink back to its set. TryAddSet and RemoveSet keep resultCount in step with the
 * sets' sizes. RemoveIssues filters instances out of each set while leaving the set itself in
 * place. IsFull is always false, so there is no cap on the number of sets accepted.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace ProfilerInternals
{
    internal partial class DuplicateInstanceAnalyser : IssueAnalyser
    {
        private class DuplicateInstancesResult : AnalysisResultBase
        {
            #region Fields

            /// <summary>
            /// Backed by a HashSet, so a set is added at most once; equality is whatever
            /// DuplicateInstancesSet defines.
            /// </summary>
            private readonly HashSet<DuplicateInstancesSet> dupSets = new HashSet<DuplicateInstancesSet>();
            private readonly ManagedType type;
            /// <summary>
            /// Sum of instance counts across dupSets; IssueCount returns it directly.
            /// </summary>
            private int resultCount;

            #endregion Fields

            #region Constructors

            internal DuplicateInstancesResult(ManagedType type, AnalysisContext context)
            {
                this.type = type;
                this.Context = context;
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Neither read nor written anywhere in this class.
            /// </summary>
            public ExtendedSize? TotalCurrentSize { get; set; }

            internal override IEnumerable<AnalysisIssue> Items
            {
                get
                {
                    foreach (var dupSet in dupSets)
                    {
                        // One link array per set, shared by the issues of all its instances; a
                        // fresh array is built on each enumeration.
                        IssueLink[] issueLinks = new IssueLink[] { new DuplicateSetIssueLink(dupSet, false) };
                        foreach (TypeInstanceId instanceTypeId in dupSet.Instances)
                        {
                            yield return new AnalysisIssue { K = instanceTypeId, G = null, aih = issueLinks };
                        }
                    }
                }
            }

            internal override IEnumerable<TypeInstanceId> TypeInstances
            {
                get
                {
                    foreach (var dupSet in dupSets)
                    {
                        foreach (TypeInstanceId instanceTypeId in dupSet.Instances)
                            yield return instanceTypeId;
                    }
                }
            }

            internal ICollection<DuplicateInstancesSet> Sets
            {
                get { return dupSets; }
            }

            internal AnalysisContext Context { get; set; }

            internal override ManagedType OwningType
            {
                get
                {
                    return type;
                }
            }

            /// <summary>
            /// Returns the total number of type instances.
            /// </summary>
            internal override int IssueCount
            {
                get
                {
                    return resultCount;
                }
            }

            internal override bool IsFull
            {
                get
                {
                    return false;
                }
            }

            #endregion Properties

            #region Methods

            internal bool TryAddSet(DuplicateInstancesSet dupSet)
            {
                // A set already held returns false and leaves resultCount unchanged, so its
                // instances are not counted twice.
                if (dupSets.Contains(dupSet))
                {
                    return false;
                }
                else
                {
                    dupSets.Add(dupSet);
                    // resultCount records the size of the set when it is added; RemoveIssues
                    // lowers it by the instances it drops from the set.
                    resultCount += dupSet.Instances.Count;
                    return true;
                }
            }

            /// <summary>
            /// Asks each set in turn; the cost grows with the number of sets held.
            /// </summary>
            internal override bool Contains(TypeInstanceId id)
            {
                foreach (DuplicateInstancesSet dupSet in dupSets)
                {
                    if (dupSet.Instances.Contains(id))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Returns false and leaves resultCount alone when the set is not held.
            /// </summary>
            internal bool RemoveSet(DuplicateInstancesSet dupSet)
            {
                if (dupSets.Remove(dupSet))
                {
                    // This subtracts the set's current size, which RemoveIssues keeps counted in
                    // resultCount.
                    resultCount -= dupSet.Instances.Count;
                    return true;
                }

                return false;
            }

            internal override void RemoveIssues(Predicate<AnalysisIssue> disposeFilter)
            {
                // Each set is filtered in place through m. The sets stay in dupSets and
                // resultCount is reduced by the number of dropped instances.
                foreach (var dupSet in dupSets)
                {
                    // Built the same way as in Items, so the filter is shown the same issue that
                    // enumeration yields.
                    IssueLink[] issueLinks = new IssueLink[] { new DuplicateSetIssueLink(dupSet, false) };
                    List<TypeInstanceId> newInstances = new List<TypeInstanceId>(dupSet.Instances.Count);
                    foreach (TypeInstanceId instanceTypeId in dupSet.Instances)
                    {
                        if (!disposeFilter(new AnalysisIssue { K = instanceTypeId, G = null, aih = issueLinks }))
                            newInstances.Add(instanceTypeId);
                    }

                    // The set is rewritten only when at least one instance was dropped; otherwise
                    // it is left untouched.
                    if (newInstances.Count < dupSet.Instances.Count)
                    {
                        resultCount -= dupSet.Instances.Count - newInstances.Count;
                        dupSet.m(newInstances.ToArray());
                    }
                }
            }

            #endregion Methods
        }
    }
}
