/*
 * Collects the instances of one managed type found by an analysis, and holds at most 10000 of
 * them. An instance added with issue links, a non-zero arg or data goes into a dictionary of
 * groups that share an equal key. An instance with none of these goes into a flat list. When many
 * small groups build up, CalcOptimizeCapacityChange moves single-instance groups into the flat
 * list and keeps their keys in an array parallel to it. Enumeration, lookup and removal therefore
 * each walk the groups first and then the flat list, always in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata.Managed;
using ProfilerSessions;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public sealed class AnalysisResult
    {
        private class ResultInstances : ResultBase
        {
            #region Nested Types

            /// <summary>
            /// Key for a group of instances that share the same issue links, argument and data; it
            /// is also the per-instance record kept in instanceIssueLinks once a group is moved
            /// into the flat list.
            /// </summary>
            private struct GroupKey
            {
                #region Construction

                internal GroupKey(IssueLink[] issueLinks, int arg, object data)
                {
                    IssueLinks = issueLinks;
                    Arg = arg;
                    Data = data;
                }

                #endregion

                #region Methods

                public override bool Equals(object obj)
                {
                    return obj is GroupKey && Equals((GroupKey)obj);
                }

                public bool Equals(GroupKey other)
                {
                    // Keys match only when Data is equal by Object.Equals (two nulls count as
                    // equal), Arg is equal and ArrayUtil.EqualsLists accepts the two link arrays.
                    return Object.Equals(Data, other.Data) && Arg == other.Arg && ArrayUtil.EqualsLists<IssueLink>(IssueLinks, other.IssueLinks);
                }

                public override int GetHashCode()
                {
                    // The hash uses only Data, the link count and the first link. Arg is left out,
                    // which still agrees with Equals because equal keys hash alike. For example,
                    // keys that differ only in Arg fall into the same bucket and are told apart by
                    // Equals.
                    int hc = Data != null ? Data.GetHashCode() : 0;
                    if (IssueLinks != null)
                    {
                        hc += IssueLinks.Length;
                        if (IssueLinks.Length > 0)
                        {
                            hc += IssueLinks[0].GetHashCode();
                        }
                    }

                    return hc;
                }

                #endregion

                #region Fields

                internal IssueLink[] IssueLinks;
                internal int Arg;
                internal object Data;
                #endregion
            }
            #endregion

            #region Construction

            internal ResultInstances(ManagedType managedType)
            {
                this.typeInstances = new Dictionary<GroupKey, List<TypeInstanceId>>();
                this.otherInstances = new List<TypeInstanceId>();

                this.managedType = managedType;
            }

            #endregion

            #region Properties

            internal override ManagedType ManagedType
            {
                get { return this.managedType; }
            }

            /// <summary>
            /// Grouped instances come first, each carrying its group's links and data. The flat
            /// list follows, where an instance takes links and data from the instanceIssueLinks
            /// entry at the same index when the array reaches that far, and nulls otherwise. Source
            /// is null for every entry.
            /// </summary>
            internal override IEnumerable<InstanceEntry> Items
            {
                get
                {
                    foreach (var kvpType in this.typeInstances)
                    {
                        var instances = kvpType.Value;
                        foreach (var instance in instances)
                        {
                            yield return new InstanceEntry { InstanceId = instance, Source = null, IssueLinks = kvpType.Key.IssueLinks, Data = kvpType.Key.Data };
                        }
                    }

                    // instanceIssueLinks is sized from the list's Capacity, so it can be longer
                    // than the list; slots never written hold a default GroupKey, whose links and
                    // data are null, so they read the same as the else branch.
                    for (int i = 0; i < this.otherInstances.Count; i++)
                    {
                        TypeInstanceId instance = this.otherInstances[i];
                        if (this.instanceIssueLinks != null && this.instanceIssueLinks.Length > i)
                        {
                            var issueLinkData = this.instanceIssueLinks[i];
                            yield return new InstanceEntry { InstanceId = instance, Source = null, IssueLinks = issueLinkData.IssueLinks, Data = issueLinkData.Data };
                        }
                        else
                        {
                            yield return new InstanceEntry { InstanceId = instance, Source = null, IssueLinks = null, Data = null };
                        }
                    }
                } 
            }

            /// <summary>
            /// Same order as Items: groups in dictionary enumeration order, then the flat list.
            /// RemoveAt depends on this order to map a flat index.
            /// </summary>
            internal override IEnumerable<TypeInstanceId> InstanceIds
            {
                get
                {
                    foreach (var kvpType in this.typeInstances)
                    {
                        var instances = kvpType.Value;
                        foreach (var instance in instances)
                        {
                            yield return instance;
                        }
                    }

                    foreach (var instance in this.otherInstances)
                    {
                        yield return instance;
                    }
                }
            }

            internal override int Count
            {
                get {
                    // Grouped instances are counted by the running typeInstancesCount rather than
                    // by summing the groups, so every path that adds, removes or moves a grouped
                    // instance must adjust it.
                    return this.typeInstancesCount + this.otherInstances.Count;
                }
            }

            internal override bool IsFull
            {
                get { return this.isFull; }
            }

            #endregion

            #region Methods

            internal bool Add( TypeInstanceId instance, CombinedIssueSource node, IssueLink[] issueLinks, int arg, object data )
            {
                // Once 10000 instances are held, the instance is not stored, IsFull is set and
                // false is returned. Example: with 9999 held the add succeeds; the next call sees
                // 10000 and fails.
                if( Count >= 10000 )
                {
                    this.isFull = true;
                    return false;
                }

                GroupKey? key = null;
                // An instance with no links, a zero arg and null data gets no key and goes
                // straight to the flat list, where it reads back with null links and data.
                if( (issueLinks != null && issueLinks.Length > 0) || arg != 0 || data != null )
                {
                    key = new GroupKey( issueLinks, arg, data );
                }

                if( key.HasValue )
                {
                    List<TypeInstanceId> instances;
                    if( !this.typeInstances.TryGetValue( key.Value, out instances ) )
                    {
                        instances = new List<TypeInstanceId>();
                        this.typeInstances.Add( key.Value, instances );
                    }

                    instances.Add( instance );
                    this.typeInstancesCount++;

                    // Only keyed adds can start a move, since only they grow typeInstancesCount.
                    CalcOptimizeCapacityChange();
                }
                else
                {
                    this.otherInstances.Add( instance );
                }

                return true;
            }

            /// <summary>
            /// Linear scan over every group and then the flat list, comparing with ==, so the cost
            /// grows with Count.
            /// </summary>
            internal override bool Contains(TypeInstanceId instanceId)
            {
                foreach (var kvpType in this.typeInstances)
                {
                    var instances = kvpType.Value;
                    for (int i = 0; i < instances.Count; i++)
                    {
                        if (instances[i] == instanceId)
                        {
                            return true;
                        }
                    }
                }

                for (int i = 0; i < this.otherInstances.Count; i++)
                {
                    if (this.otherInstances[i] == instanceId)
                    {
                        return true;
                    }
                }

                return false;
            }

            internal override void RemoveWhere(Predicate<InstanceEntry> predicate)
            {
                // Each entry is built the same way Items builds it, so the predicate sees
                // identical links and data. Lists are walked from the end so RemoveAt does not
                // shift items not yet visited. Only the lists inside the dictionary change, not
                // the dictionary itself, which keeps this foreach valid.
                foreach (var kvpType in this.typeInstances )
                {
                    GroupKey data = kvpType.Key;
                    var instances = kvpType.Value;
                    for (int i = instances.Count-1; i >= 0; i-- )
                    {
                        InstanceEntry issue = new InstanceEntry { InstanceId = instances[i], Source = null, IssueLinks = data.IssueLinks, Data = data.Data };
                        if( predicate( issue ) )
                        {
                            instances.RemoveAt( i );
                            this.typeInstancesCount--;
                        }
                    }
                }

                for (int i = this.otherInstances.Count - 1; i >= 0; i--)
                {
                    TypeInstanceId instanceId = this.otherInstances[i];
                    InstanceEntry issue;
                    if (this.instanceIssueLinks != null && this.instanceIssueLinks.Length > i)
                    {
                        var issueLinkData = this.instanceIssueLinks[i];
                        issue = new InstanceEntry { InstanceId = instanceId, Source = null, IssueLinks = issueLinkData.IssueLinks, Data = issueLinkData.Data };
                    }
                    else
                    {
                        issue = new InstanceEntry { InstanceId = instanceId, Source = null, IssueLinks = null, Data = null };
                    }

                    if (predicate(issue))
                    {
                        this.otherInstances.RemoveAt(i);
                        // The parallel key array is shortened at the same index so the entries
                        // after it stay aligned with their instances.
                        if (this.instanceIssueLinks != null && this.instanceIssueLinks.Length > i)
                        {
                            ArrayUtil.RemoveAt(ref this.instanceIssueLinks, i);
                        }
                    }
                }
            }
            
            /// <summary>
            /// Maps a flat index in InstanceIds order by subtracting each group's size until the
            /// index falls inside a group. Example: with groups of 3 and 2, index 4 becomes 4-3=1,
            /// the second item of the second group; index 5 passes both groups and removes
            /// otherInstances[0].
            /// </summary>
            internal void RemoveAt( int index )
            {
                int iterIndex = index;
                foreach( var kvpType in this.typeInstances )
                {
                    var instances = kvpType.Value;
                    if( iterIndex < instances.Count )
                    {
                        instances.RemoveAt( iterIndex );
                        this.typeInstancesCount--;

                        return;
                    }
                    else
                    {
                        iterIndex -= instances.Count;
                    }
                }

                this.otherInstances.RemoveAt( iterIndex );
                if (this.instanceIssueLinks != null && this.instanceIssueLinks.Length > iterIndex)
                {
                    ArrayUtil.RemoveAt(ref this.instanceIssueLinks, iterIndex);
                }
            }

            /// <summary>
            /// Runs only when more than 1000 keyed instances have arrived since the last move and
            /// groups average fewer than four instances. Example: 1200 grouped instances in 400
            /// groups (1200 &lt; 1600) trigger it; the same 1200 in 250 groups (1200 &gt;= 1000) do
            /// not.
            /// </summary>
            private void CalcOptimizeCapacityChange()
            {
                // Optimize memory usage by moving instances of small groups to otherInstances.
                const int itemThresholdDiff = 1000;
                int itemDiff = this.typeInstancesCount - this.lastOptimizeItemCount;
                if (itemDiff > itemThresholdDiff && this.typeInstancesCount < this.typeInstances.Count * 4)
                {
                    // Records where the flat list ended, so the second loop can find the keys of
                    // the groups moved in this pass.
                    int typeInstances = this.otherInstances.Count;
                    foreach (var kvpType in this.typeInstances)
                    {
                        var instances = kvpType.Value;
                        // A one-instance group is moved, and its key is copied into
                        // instanceIssueLinks at the instance's new index. Empty groups add nothing
                        // and stay in the dictionary.
                        if (instances.Count < 2)
                        {
                            GroupKey issueLinks = kvpType.Key;

                            foreach (var instanceId in instances)
                            {
                                this.otherInstances.Add(instanceId);
                                if (this.instanceIssueLinks == null)
                                {
                                    // The key array is sized to the list's Capacity, not its
                                    // Count, so it grows in the same steps as the list rather than
                                    // on every move.
                                    this.instanceIssueLinks = new GroupKey[this.otherInstances.Capacity];
                                }
                                else if (this.instanceIssueLinks.Length < this.otherInstances.Count)
                                {
                                    System.Array.Resize<GroupKey>(ref this.instanceIssueLinks, this.otherInstances.Capacity);
                                }

                                this.instanceIssueLinks[this.otherInstances.Count - 1] = issueLinks;
                                this.typeInstancesCount--;
                            }
                        }
                    }

                    // Groups are removed in a second pass because removing them inside the foreach
                    // above would invalidate its enumerator. The keys moved in this pass sit at
                    // the indexes from the saved start onward.
                    for (int i = typeInstances; i < this.otherInstances.Count; i++)
                    {
                        this.typeInstances.Remove(this.instanceIssueLinks[i]);
                    }

                    // Resetting the baseline means the next move needs more than another 1000
                    // keyed adds.
                    this.lastOptimizeItemCount = this.typeInstancesCount;
                }
            }
            #endregion

            #region Fields

            private readonly ManagedType managedType;

            private Dictionary<GroupKey, List<TypeInstanceId>> typeInstances;

            // Number of instances in typeInstances
            private int typeInstancesCount;

            private List<TypeInstanceId> otherInstances;

            /// <summary>
            /// Keys of the instances moved into otherInstances, stored at the same index as the
            /// instance; null until the first move.
            /// </summary>
            private GroupKey[] instanceIssueLinks;

            /// <summary>
            /// typeInstancesCount as it stood after the last move; the baseline for the
            /// 1000-instance threshold.
            /// </summary>
            private int lastOptimizeItemCount;

            /// <summary>
            /// Set by Add at the 10000 limit; no member of this class clears it.
            /// </summary>
            private bool isFull;
            #endregion
        }
    }
}
