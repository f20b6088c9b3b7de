/*
 * Holds the duplicate-instance results for one managed type as a set of DuplicateInstancesSet
 * objects, each reported with an issue link back to its own set. AddSet, RemoveSet and RemoveWhere
 * keep a running count of the instances in all sets, so Count stays right only while sets change
 * through these methods. Items, InstanceIds and Contains walk the sets in HashSet order. There is
 * no capacity limit, so IsFull is always false.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace ProfilerSessions
{
    internal partial class DuplicateInstanceAnalyser : IssueAnalyser
    {
        private class DuplicateResultSet : ResultBase
        {
            #region Construction

            internal DuplicateResultSet( ManagedType managedType, CategoryGroup instanceCategoryGroup )
            {
                this.duplicateSets = new HashSet<DuplicateInstancesSet>();

                this.managedType = managedType;
                this.instanceCategoryGroup = instanceCategoryGroup;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Only stored here; no member of this class computes it.
            /// </summary>
            public ExtendedSize? Size
            {
                get { return this.managedTotalSize; }
                set { this.managedTotalSize = value; }
            }

            internal override IEnumerable<InstanceEntry> Items
            {
                get
                {
                    foreach( var duplicateSet in this.duplicateSets )
                    {
                        // One link array is built per set and shared by every entry of that set.
                        IssueLink[] links = new IssueLink[] { new DuplicateSetIssueLink(duplicateSet, false) };
                        foreach( TypeInstanceId instance in duplicateSet.Instances )
                        {
                            yield return new InstanceEntry { InstanceId = instance, Source = null, IssueLinks = links };
                        }
                    }
                }
            }

            internal override IEnumerable<TypeInstanceId> InstanceIds
            {
                get
                {
                    foreach( var duplicateSet in this.duplicateSets )
                    {
                        foreach (TypeInstanceId instance in duplicateSet.Instances)
                        {
                            yield return instance;
                        }
                    }
                }
            }

            internal override int Count
            {
                get
                {
                    return this.duplicateSetsInstances;
                }
            }

            internal override bool IsFull
            {
                get { return false; }
            }

            internal ICollection<DuplicateInstancesSet> DuplicateSets
            {
                get
                {
                    return this.duplicateSets;
                }
            }

            internal CategoryGroup Analyser
            {
                get
                {
                    return this.instanceCategoryGroup;
                }
                set
                {
                    this.instanceCategoryGroup = value;
                }
            }

            internal override ManagedType ManagedType
            {
                get { return this.managedType; }
            }
            #endregion

            #region Methods

            internal bool AddSet( DuplicateInstancesSet duplicateSet )
            {
                // Adding the same set again returns false without touching the count, so its
                // instances are never counted twice.
                if( this.duplicateSets.Contains( duplicateSet ) )
                {
                    return false;
                }

                this.duplicateSets.Add( duplicateSet );
                this.duplicateSetsInstances += duplicateSet.Instances.Count;
                return true;
            }

            /// <summary>
            /// Walks every set until one holds the instance, so the cost grows with the number of
            /// sets.
            /// </summary>
            internal override bool Contains( TypeInstanceId instance )
            {
                foreach( var duplicateSet in this.duplicateSets )
                {
                    if( duplicateSet.Instances.Contains( instance ) )
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Subtracts the set's instance count as it stands at removal time; returns false for a
            /// set that was not held.
            /// </summary>
            internal bool RemoveSet( DuplicateInstancesSet duplicateSet )
            {
                if( this.duplicateSets.Remove( duplicateSet ) )
                {
                    this.duplicateSetsInstances -= duplicateSet.Instances.Count;
                    return true;
                }

                return false;

            }

            /// <summary>
            /// Entries given to the predicate carry the same single link that Items yields.
            /// Matching instances are dropped by giving the set a new array of the survivors. The
            /// set itself stays in the collection even if it ends up empty. Example: in a set of 5
            /// where 2 match, 3 instances remain and the count drops by 2.
            /// </summary>
            internal override void RemoveWhere( Predicate<InstanceEntry> predicate )
            {
                IssueLink[] links;
                List<TypeInstanceId> newIds;
                foreach (var duplicateSet in this.duplicateSets)
                {
                    links = new IssueLink[] { new DuplicateSetIssueLink(duplicateSet, false) };
                    newIds = new List<TypeInstanceId>(duplicateSet.Instances.Count);
                    foreach (var instance in duplicateSet.Instances)
                    {
                        if (!predicate(new InstanceEntry { InstanceId = instance, Source = null, IssueLinks = links }))
                        {
                            newIds.Add(instance);
                        }
                    }

                    // Sets with no match keep their existing instance array.
                    if (newIds.Count < duplicateSet.Instances.Count)
                    {
                        this.duplicateSetsInstances -= duplicateSet.Instances.Count - newIds.Count;
                        duplicateSet.SetInstances(newIds.ToArray());
                    }
                }
            }
            #endregion

            #region Fields

            private CategoryGroup instanceCategoryGroup;

            private readonly ManagedType managedType;
            private readonly HashSet<DuplicateInstancesSet> duplicateSets;

            // Number instances in the duplicate sets
            private int duplicateSetsInstances;

            private ExtendedSize? managedTotalSize;

            #endregion
        }
    }
}
