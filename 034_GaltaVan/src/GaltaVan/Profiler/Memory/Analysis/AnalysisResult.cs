/*
 * Collects the instances one analysis found for a single managed type, up to 10000 of them, and
 * keeps each instance's issue details (links, line, extra info) with it. Instances that have
 * details are grouped in a dictionary keyed by those details. Instances without details, and
 * instances from groups that stay very small, sit in one flat list with a parallel array of keys.
 * Instances, InstanceIds, Contains, RemoveWhere and RemoveAt all walk the dictionary groups first
 * and then the flat list, so a position means the same thing in each. TryAdd calls IncreaseList
 * from time to time to move small groups from the dictionary into the flat list.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Diagnostics;
using SessionFiles;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The analysis result for a specific analysis.
    /// </summary>
    public sealed partial class AnalysisResult
    {
        /// <summary>
        /// The dictionary suits many instances that share the same issue details, while the flat
        /// list avoids a whole List per key when the details are mostly unique.
        /// </summary>
        private class IssueGroupedInstances : InstanceStore
        {
            /// <summary>
            /// Upper bound on Count, checked by TryAdd; reaching it rejects further adds and sets
            /// isFull.
            /// </summary>
            private const int MaxListSize = 10000;

            /// <summary>
            /// Groups keyed instances by their issue details; a group whose list is emptied by
            /// removals stays in the map.
            /// </summary>
            private readonly Dictionary<IssueKey, List<TypeInstanceId>> issueMap;
            /// <summary>
            /// Holds unkeyed instances and instances moved out of small groups; index i pairs with
            /// issueSourceList[i].
            /// </summary>
            private readonly List<TypeInstanceId> typeInstanceList;
            private readonly GaltaVan.Metadata.Managed.ManagedType managedType;
            /// <summary>
            /// Slot i holds the issue details of typeInstanceList[i]. It stays null until
            /// IncreaseList first moves something, and it is sized to the list's capacity, so it
            /// can be longer than the list. Slots for unkeyed instances hold the default key, whose
            /// null links and info read the same as having no details.
            /// </summary>
            private IssueKey[] issueSourceList;
            /// <summary>
            /// Set only when TryAdd rejects an instance; nothing in this class clears it again,
            /// even after removals.
            /// </summary>
            private bool isFull;
            /// <summary>
            /// Number of instances currently stored in issueMap groups, kept in step by TryAdd,
            /// RemoveWhere, RemoveAt and IncreaseList.
            /// </summary>
            private int instanceWithLinkCount;
            /// <summary>
            /// Value of instanceWithLinkCount after the last IncreaseList reorganisation; the gap
            /// to the current count decides when the next one runs.
            /// </summary>
            private int instanceWithLinkCountLastSync;

            /// <summary>
            /// Initializes a new instance of the <see cref="IssueGroupedInstances"/> class.
            /// </summary>
            /// <param name="managedType">The related managed type.</param>
            internal IssueGroupedInstances( GaltaVan.Metadata.Managed.ManagedType managedType )
            {
                this.issueMap = new Dictionary<IssueKey, List<TypeInstanceId>>();
                this.typeInstanceList = new List<TypeInstanceId>();
                this.managedType = managedType;
            }

            internal override GaltaVan.Metadata.Managed.ManagedType OwnerType
            {
                get { return managedType; }
            }

            /// <summary>
            /// Gets the instances, together with their issue information.
            /// </summary>
            internal override IEnumerable<InstanceEntry> Instances
            {
                get
                {
                    // Grouped instances come first, each carrying the links and info of its group
                    // key; the key's line is not passed on in the entry.
                    foreach( var pair in issueMap )
                    {
                        var issueInfo = pair.Key;
                        var instanceList = pair.Value;

                        for( int i = 0; i < instanceList.Count; i++ )
                        {
                            var issue = new InstanceEntry()
                            {
                                TypeInstanceId = instanceList[i],
                                Source = null,
                                LinkList = issueInfo.LinkList,
                                Info = issueInfo.Info,
                            };

                            yield return issue;
                        }
                    }

                    for( int i = 0; i < typeInstanceList.Count; i++ )
                    {
                        TypeInstanceId instance = typeInstanceList[i];

                        // The length check covers flat entries that lie beyond the key array or
                        // were added before it existed; they get no issue details.
                        if( issueSourceList != null && issueSourceList.Length > i )
                        {
                            IssueKey issueSource = issueSourceList[i];

                            var issue = new InstanceEntry()
                            {
                                TypeInstanceId = instance,
                                Source = null,
                                LinkList = issueSource.LinkList,
                                Info = issueSource.Info,

                            };

                            yield return issue;
                        }
                        else
                        {
                            var issue = new InstanceEntry()
                            {
                                TypeInstanceId = instance,
                                Source = null,
                                LinkList = null,
                                Info = null
                            };

                            yield return issue;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the identities of all instances in this list.
            /// </summary>
            internal override IEnumerable<TypeInstanceId> InstanceIds
            {
                get
                {
                    // Same order as Instances, without building entries.
                    foreach( var pair in issueMap )
                    {
                        var instances = pair.Value;

                        for( int i = 0; i < instances.Count; i++ )
                        {
                            yield return instances[i];
                        }
                    }

                    for( int i = 0; i < typeInstanceList.Count; i++ )
                    {
                        yield return typeInstanceList[i];
                    }
                }
            }

            /// <summary>
            /// Gets the number of instances in this list.
            /// </summary>
            internal override int Count
            {
                // IncreaseList lowers instanceWithLinkCount by exactly as many instances as it
                // adds to the flat list, so Count does not change when groups are flattened.
                get { return instanceWithLinkCount + typeInstanceList.Count; }
            }

            /// <summary>
            /// A flag indicating whether the list has reached its maximum size and instances have been rejected by <see cref="TryAdd"/>.
            /// </summary>
            internal override bool IsFull
            {
                get { return isFull; }
            }

            /// <summary>
            /// Adds an instance to the list.
            /// </summary>
            /// <param name="instance">The related type instance.</param>
            /// <param name="issueSource">The source of the issue.</param>
            /// <param name="linkList">The links in the issue.</param>
            /// <param name="line">The line where the issue occurred.</param>
            /// <param name="info">Additional issue information.</param>
            /// <returns><c>true</c> if the instance was added, <c>false</c> if the list is full.</returns>
            internal bool TryAdd( TypeInstanceId instance, CombinedIssueSource issueSource, IssueLink[] linkList, int line, object info )
            {
                // The cap counts both stores. Example: 9999 grouped plus 1 flat gives Count 10000,
                // so the call fails and marks the list full.
                if( Count >= MaxListSize )
                {
                    isFull = true;
                    return false;
                }

                List<TypeInstanceId> instanceList;
                IssueKey? key = null;

                if( ( linkList != null && linkList.Length > 0 ) || line != 0 || info != null )
                {
                    key = new IssueKey( linkList, line, info );
                }

                if( key.HasValue )
                {
                    // Instances whose keys are equal by IssueKey.Equals (same info, line and
                    // links) share one list.
                    if( !issueMap.TryGetValue( key.Value, out instanceList ) )
                    {
                        instanceList = new List<TypeInstanceId>();
                        issueMap.Add( key.Value, instanceList );
                    }

                    instanceList.Add( instance );
                    instanceWithLinkCount++;
                    // Only keyed adds can create groups worth flattening, so the check runs here
                    // and not after flat adds.
                    IncreaseList();
                }
                else
                {
                    typeInstanceList.Add( instance );
                }

                return true;
            }

            /// <summary>
            /// Determines whether this instance is in this list.
            /// </summary>
            /// <param name="instance">The instance to find.</param>
            /// <returns><c>true</c> if it's in the list, otherwise <c>false</c>.</returns>
            internal override bool Contains( TypeInstanceId instance )
            {
                // Linear scan over every group and then the flat list, so the cost grows with
                // Count, up to 10000 comparisons.
                foreach( var pair in issueMap )
                {
                    var instances = pair.Value;

                    for( int i = 0; i < instances.Count; i++ )
                    {
                        if( instances[i] == instance )
                        {
                            // Instance found
                            return true;
                        }
                    }
                }

                for( int i = 0; i < typeInstanceList.Count; i++ )
                {
                    if( typeInstanceList[i] == instance )
                    {
                        // Instance found
                        return true;
                    }
                }

                return false; // Instance not found
            }

            /// <summary>
            /// Removes the instances matching the predicate from this list.
            /// </summary>
            /// <param name="predicate">This method is called for each instance and should return true, if the instance should be removed.</param>
            internal override void RemoveWhere( Predicate<InstanceEntry> predicate )
            {
                // Only the lists stored as values change here, not the dictionary itself, so
                // removing while enumerating it does not throw; groups that become empty stay as
                // keys.
                foreach( var pair in issueMap )
                {
                    var issueInfo = pair.Key;
                    var instanceList = pair.Value;

                    // Remove matching instances
                    for( int i = instanceList.Count - 1; i >= 0; i-- )
                    {
                        // The loop walks backwards, so RemoveAt only shifts items already visited
                        // and no item is skipped.
                        var issue = new InstanceEntry()
                        {
                            TypeInstanceId = instanceList[i],
                            Source = null,
                            LinkList = issueInfo.LinkList,
                            Info = issueInfo.Info,
                        };

                        if( predicate( issue ) )
                        {
                            instanceList.RemoveAt( i );
                            instanceWithLinkCount--;
                        }
                    }
                }

                // The flat list is also walked backwards, and each entry is built the way
                // Instances builds it, so the predicate sees the same data.
                for( int i = typeInstanceList.Count - 1; i >= 0; i-- )
                {
                    var instance = typeInstanceList[i];
                    InstanceEntry issue;
                    if( issueSourceList != null && issueSourceList.Length > i )
                    {
                        var issueSource = issueSourceList[i];
                        issue = new InstanceEntry()
                        {
                            TypeInstanceId = instance,
                            Source = null,
                            LinkList = issueSource.LinkList,
                            Info = issueSource.Info,
                        };

                    }
                    else
                    {
                        issue = new InstanceEntry()
                        {
                            TypeInstanceId = instance,
                            Source = null,
                            LinkList = null,
                            Info = null
                        };
                    }

                    if( predicate( issue ) )
                    {
                        typeInstanceList.RemoveAt( i );
                        // Removing the paired key as well keeps issueSourceList aligned with
                        // typeInstanceList for the lower indexes still to be visited.
                        if( issueSourceList != null && issueSourceList.Length > i )
                        {
                            ArrayHelpers.RemoveAt<IssueKey>( ref issueSourceList, i );
                        }
                    }
                }
            }

            /// <summary>
            /// Removes an instance from the result list. 
            /// </summary>
            /// <param name="index">The index of the instance.</param>
            internal void RemoveAt( int index )
            {
                // index counts through the groups in dictionary order and then the flat list, as
                // Instances yields them. Example: with groups of sizes 3 and 2, index 4 skips the
                // first group (remIndex becomes 1) and removes item 1 of the second group; index 6
                // removes typeInstanceList[1].
                int remIndex = index;

                foreach( var pair in issueMap )
                {
                    var instances = pair.Value;
                    if( remIndex < instances.Count )
                    {
                        instances.RemoveAt( remIndex );
                        instanceWithLinkCount--;
                        return;
                    }
                    else
                    {
                        remIndex -= instances.Count;
                    }
                }

                typeInstanceList.RemoveAt( remIndex );

                if( issueSourceList != null && issueSourceList.Length > remIndex )
                {
                    ArrayHelpers.RemoveAt<IssueKey>( ref issueSourceList, remIndex );
                }
            }

            /// <summary>
            /// Runs only when the keyed count has grown by more than 1000 since the last run and
            /// the groups average fewer than four instances each. Example: with lastSync 0, 1100
            /// instances under 300 keys pass, since 1100 &lt; 1200, so small groups are flattened;
            /// under 250 keys, 1100 &lt; 1000 fails and nothing moves.
            /// </summary>
            private void IncreaseList()
            {
                if( instanceWithLinkCount - instanceWithLinkCountLastSync > 1000 && instanceWithLinkCount < issueMap.Count * 4 )
                {
                    // Instances of lists containing fewer than two items are moved
                    // to the typeInstanceList, with their key stored in issueSourceList.

                    int typeListCount = typeInstanceList.Count;
                    // Only groups of one instance actually move; a group left empty by removals
                    // adds nothing and stays in the map.
                    foreach( var pair in issueMap )
                    {
                        var instances = pair.Value;
                        if( instances.Count < 2 )
                        {
                            var issueInfo = pair.Key;
                            {
                                // Add to type instance list
                                foreach( var instance in instances )
                                {
                                    typeInstanceList.Add( instance );

                                    if( issueSourceList == null )
                                    {
                                        // Sizing to the list's capacity rather than its count
                                        // leaves room for more moved instances before the next
                                        // resize.
                                        issueSourceList = new IssueKey[typeInstanceList.Capacity];
                                    }
                                    else if( issueSourceList.Length < typeInstanceList.Count )
                                    {
                                        Array.Resize( ref issueSourceList, typeInstanceList.Capacity );
                                    }


                                    // The group's key goes into the slot that matches the
                                    // instance's new flat index.
                                    issueSourceList[typeInstanceList.Count - 1] = issueInfo;
                                    instanceWithLinkCount--;
                                }
                            }
                        }
                    }

                    // Keys are removed in a second pass because removing them from issueMap inside
                    // the foreach above would break its enumerator; the flat positions from
                    // typeListCount on are exactly the instances moved in this run.
                    for( int i = typeListCount; i < typeInstanceList.Count; i++ )
                    {
                        issueMap.Remove( issueSourceList[i] );
                    }

                    instanceWithLinkCountLastSync = instanceWithLinkCount;
                }
            }

            /// <summary>
            /// Value-type key for issueMap combining the links, line and extra info of an issue.
            /// </summary>
            private struct IssueKey
            {
                internal readonly IssueLink[] LinkList;
                internal readonly int Line;
                internal readonly object Info;

                internal IssueKey( IssueLink[] linkList, int line, object info )
                {
                    this.LinkList = linkList;
                    this.Line = line;
                    this.Info = info;
                }

                public override bool Equals( object obj )
                {
                    return obj is IssueKey && Equals( (IssueKey)obj );
                }

                public bool Equals( IssueKey issueSource )
                {
                    // Info is compared through Object.Equals, so two null infos match; the link
                    // arrays are compared through ArrayHelpers.ArrayEquals.
                    return Object.Equals( this.Info, issueSource.Info ) &&
                        this.Line== issueSource.Line &&
                        ArrayHelpers.ArrayEquals<IssueLink>( LinkList, issueSource.LinkList );
                }

                public override int GetHashCode()
                {
                    // The hash combines Info's hash, the link count and the first link's hash.
                    // Line is left out, so keys that differ only in line share a bucket and Equals
                    // tells them apart. Example: null info with two links gives 0 + 2 + the first
                    // link's hash.
                    int hash = this.Info != null ? this.Info.GetHashCode() : 0;

                    if( LinkList != null )
                    {
                        hash += LinkList.Length;

                        if( LinkList.Length > 0 )
                        {
                            hash += LinkList[0].GetHashCode();
                        }
                    }

                    return hash;
                }
            }
        }
    }
}
