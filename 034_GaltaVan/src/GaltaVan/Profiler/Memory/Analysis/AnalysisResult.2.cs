/*
 * Collects analysis issues for one managed type. Instance ids are grouped under an IssueKey built
 * from their issue links, flags and tag, and instances with none of these go into a plain list.
 * AddIssue is the only way in; it stops accepting at 10,000 issues and sets IsFull. As keys pile
 * up, cleanupDictionary moves instances from keys holding fewer than two ids into noLinkList. It
 * records each moved key in allKeys at the index the instance got in the list, so Items and
 * RemoveIssues can still report its links and tag. Enumeration, Contains, RemoveIssues and
 * RemoveAt all walk the dictionary lists first, then noLinkList.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using ProfilerInternals;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public sealed partial class AnalysisResult
    {
        private class IssueResults : AnalysisResultBase
        {
            #region Fields

            /// <summary>
            /// Holds instances that had no key, plus those moved out of the dictionary by
            /// cleanupDictionary.
            /// </summary>
            private readonly List<TypeInstanceId> noLinkList = new List<TypeInstanceId>();
            private readonly ManagedType owningType;

            /// <summary>
            /// Holds the key of each noLinkList entry moved by cleanupDictionary, at the same index
            /// as the entry. It stays null until the first move and is sized to the list's
            /// capacity, so it can be longer than the list.
            /// </summary>
            private IssueKey[] allKeys;
            private Dictionary<IssueKey, List<TypeInstanceId>> dictionary = new Dictionary<IssueKey, List<TypeInstanceId>>();
            /// <summary>
            /// Counts only the ids stored in the dictionary lists; noLinkList is counted by its own
            /// Count, and IssueCount adds the two.
            /// </summary>
            private int resultCount;
            /// <summary>
            /// The value of resultCount after the last cleanup; cleanupDictionary measures growth
            /// against it so it does not run on every keyed addition.
            /// </summary>
            private int resultCountCleanup;
            /// <summary>
            /// Set by AddIssue on the first rejected issue and never cleared in this class.
            /// </summary>
            private bool resultCountExceeded;

            #endregion Fields

            #region Constructors

            internal IssueResults(ManagedType type)
            {
                this.owningType = type;
            }

            #endregion Constructors

            #region Properties

            internal override ManagedType OwningType
            {
                get
                {
                    return owningType;
                }
            }

            internal override IEnumerable<TypeInstanceId> TypeInstances
            {
                get
                {
                    // Yields keyed instances in dictionary order, then the list; RemoveAt
                    // interprets its flat index in this same order.
                    foreach (KeyValuePair<IssueKey, List<TypeInstanceId>> kv in dictionary)
                    {
                        List<TypeInstanceId> instanceIds = kv.Value;
                        for (int i = 0; i < instanceIds.Count; i++)
                            yield return instanceIds[i];
                    }

                    for (int i = 0; i < noLinkList.Count; i++)
                        yield return noLinkList[i];
                }
            }

            internal override IEnumerable<AnalysisIssue> Items
            {
                get
                {
                    foreach (KeyValuePair<IssueKey, List<TypeInstanceId>> kv in dictionary)
                    {
                        IssueKey info = kv.Key;
                        List<TypeInstanceId> instanceIds = kv.Value;

                        // G is always null in this result, and the key's Flags are not carried
                        // into the issue.
                        for (int i = 0; i < instanceIds.Count; i++)
                            yield return new AnalysisIssue { K = instanceIds[i], G = null, aih = info.LinksInstance, L = info.Tag };
                    }

                    for (int i = 0; i < noLinkList.Count; i++)
                    {
                        TypeInstanceId id = noLinkList[i];
                        // Entries past the end of allKeys have no recorded key and are reported
                        // with null links and tag.
                        if (allKeys != null && allKeys.Length > i)
                        {
                            IssueKey linkKey = allKeys[i];
                            yield return new AnalysisIssue { K = id, G = null, aih = linkKey.LinksInstance, L = linkKey.Tag };
                        }
                        else
                        {
                            yield return new AnalysisIssue { K = id, G = null, aih = null, L = null };
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the total number of type instances.
            /// </summary>
            internal override int IssueCount
            {
                get
                {
                    // cleanupDictionary lowers resultCount by one for each id it moves into
                    // noLinkList, so this sum is unchanged by a cleanup.
                    return resultCount + noLinkList.Count;
                }
            }

            /// <summary>
            /// True if there are more than 10,000 instances in the result.
            /// </summary>
            internal override bool IsFull
            {
                get
                {
                    return resultCountExceeded;
                }
            }

            #endregion Properties

            #region Methods

            internal bool AddIssue(TypeInstanceId id, CombinedIssueSource issueSource, IssueLink[] directLinks, int flags, object tag)
            {
                // The cap counts both keyed and unkeyed issues; once it is reached the id is
                // dropped, IsFull turns true and the caller gets false.
                if (this.IssueCount >= 10000)
                {
                    resultCountExceeded = true;
                    return false;
                }

                IssueKey? links = null;
                // A key is made when there is at least one direct link, a nonzero flags value or a
                // non-null tag; an empty link array with zero flags and a null tag counts as no
                // key.
                if (((directLinks != null && directLinks.Length > 0) || (flags != 0 || tag != null)))
                {
                    links = new IssueKey(directLinks, flags, tag);
                }

                if (links.HasValue)
                {
                    List<TypeInstanceId> instanceIds;
                    // Ids with equal keys share one list, so many instances with the same links,
                    // flags and tag cost one dictionary entry.
                    if (!dictionary.TryGetValue(links.Value, out instanceIds))
                    {
                        instanceIds = new List<TypeInstanceId>();
                        dictionary.Add(links.Value, instanceIds);
                    }
                    instanceIds.Add(id);
                    resultCount++;
                    // Only keyed additions can trigger a cleanup, since only they grow the
                    // dictionary.
                    this.cleanupDictionary();
                }
                else
                {
                    // resultCount is not touched here because IssueCount already counts
                    // noLinkList.Count.
                    noLinkList.Add(id);
                }

                return true;
            }

            /// <summary>
            /// Linear scan over every stored id, so the cost grows with IssueCount.
            /// </summary>
            internal override bool Contains(TypeInstanceId id)
            {
                foreach (List<TypeInstanceId> instanceIds in dictionary.Values)
                {
                    for (int i = 0; i < instanceIds.Count; i++)
                    {
                        if (instanceIds[i] == id)
                            return true;
                    }
                }

                for (int i = 0; i < noLinkList.Count; i++)
                {
                    if (noLinkList[i] == id)
                        return true;
                }

                return false;
            }

            internal override void RemoveIssues(Predicate<AnalysisIssue> disposeFilter)
            {
                foreach (KeyValuePair<IssueKey, List<TypeInstanceId>> kv in dictionary)
                {
                    IssueKey linkKey = kv.Key;
                    List<TypeInstanceId> instanceIds = kv.Value;

                    // Walks backwards so that RemoveAt does not shift indices still to be visited.
                    // Emptied lists stay in the dictionary, and resultCount drops with each removal.
                    for (int i = instanceIds.Count - 1; i >= 0; i--)
                    {
                        AnalysisIssue issueInfo = default(AnalysisIssue);
                        issueInfo.K = instanceIds[i];
                        issueInfo.G = null;
                        issueInfo.aih = linkKey.LinksInstance;
                        issueInfo.L = linkKey.Tag;

                        if (disposeFilter(issueInfo))
                        {
                            instanceIds.RemoveAt(i);
                            resultCount--;
                        }
                    }
                }

                // Same backward walk for the list. Each issue is rebuilt from allKeys the same way
                // Items builds it. When an entry is removed, the matching allKeys index is passed
                // to ArrayHelpers.r while allKeys reaches that far.
                for (int i = noLinkList.Count - 1; i >= 0; i--)
                {
                    TypeInstanceId id = noLinkList[i];

                    AnalysisIssue issueInfo;
                    if (allKeys != null && allKeys.Length > i)
                    {
                        IssueKey linkKey = allKeys[i];

                        issueInfo = default(AnalysisIssue);
                        issueInfo.K = id;
                        issueInfo.G = null;
                        issueInfo.aih = linkKey.LinksInstance;
                        issueInfo.L = linkKey.Tag;
                    }
                    else
                    {
                        issueInfo = default(AnalysisIssue);
                        issueInfo.K = id;
                        issueInfo.G = null;
                        issueInfo.aih = null;
                        issueInfo.L = null;
                    }

                    if (disposeFilter(issueInfo))
                    {
                        noLinkList.RemoveAt(i);
                        if (allKeys != null && allKeys.Length > i)
                            ArrayHelpers.r<IssueKey>(ref allKeys, i);
                    }
                }
            }

            /// <summary>
            /// index is a position in the order TypeInstances yields. Example: with dictionary
            /// lists of 3 and 2 ids, index 4 skips the first list (4 ≥ 3, leaving 1) and removes
            /// element 1 of the second. Index 6 leaves 3, then 1, and removes noLinkList[1]. An
            /// index beyond every stored id reaches List.RemoveAt, which throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            internal void RemoveAt(int index)
            {
                int idxBase = index;
                foreach (KeyValuePair<IssueKey, List<TypeInstanceId>> kv in dictionary)
                {
                    List<TypeInstanceId> instanceIds = kv.Value;
                    if (idxBase < instanceIds.Count)
                    {
                        instanceIds.RemoveAt(idxBase);
                        resultCount--;
                        Debug.Assert(instanceIds.Count >= 0);

                        return;
                    }
                    else
                    {
                        idxBase -= instanceIds.Count;
                    }
                }

                noLinkList.RemoveAt(idxBase);
                if (allKeys != null && allKeys.Length > idxBase)
                    ArrayHelpers.r<IssueKey>(ref allKeys, idxBase);
            }

            /// <summary>
            /// Shrinks the dictionary by moving the ids of keys that hold fewer than two ids into
            /// noLinkList, keeping each key in allKeys.
            /// </summary>
            private void cleanupDictionary()
            {
                // Runs only when more than MaxLinks keyed issues have arrived since the last
                // cleanup and the dictionary averages fewer than four ids per key. Example: 30
                // keys with 100 keyed ids pass the second test (100 < 120); 30 keys with 130 ids
                // do not.
                if (resultCount - resultCountCleanup > MaxLinks && resultCount < dictionary.Count * 4)
                {
                    // Marks where the moved ids start in noLinkList, so the keys to drop can be
                    // read back from allKeys after the loop.
                    int noLinkIdxBase = noLinkList.Count;

                    foreach (KeyValuePair<IssueKey, List<TypeInstanceId>> kv in dictionary)
                    {
                        List<TypeInstanceId> instanceIds = kv.Value;

                        if (instanceIds.Count < 2)
                        {
                            IssueKey info = kv.Key;

                            foreach (TypeInstanceId id in instanceIds)
                            {
                                noLinkList.Add(id);

                                // allKeys is sized to the list's capacity, so it is resized only
                                // when the list has outgrown it, not on every move.
                                if (allKeys == null)
                                    allKeys = new IssueKey[noLinkList.Capacity];
                                else if (allKeys.Length < noLinkList.Count)
                                    Array.Resize<IssueKey>(ref allKeys, noLinkList.Capacity);
                                allKeys[noLinkList.Count - 1] = info;
                                resultCount--;
                            }
                        }
                    }

                    // Keys are removed after the loop because a Dictionary cannot be changed while
                    // it is being enumerated.
                    for (int i = noLinkIdxBase; i < noLinkList.Count; i++)
                        dictionary.Remove(allKeys[i]);

                    resultCountCleanup = resultCount;
                }
            }

            #endregion Methods

            /// <summary>
            /// Dictionary key formed from the direct links, flags and tag of an issue; Equals and
            /// GetHashCode must agree for lookups to find the shared list.
            /// </summary>
            private struct IssueKey
            {
                #region Fields

                internal readonly IssueLink[] LinksInstance;
                internal readonly int Flags;
                internal readonly object Tag;

                #endregion Fields

                #region Constructors

                internal IssueKey(IssueLink[] linksInstance, int flags, object tag)
                {
                    this.LinksInstance = linksInstance;
                    this.Flags = flags;
                    this.Tag = tag;
                }

                #endregion Constructors

                #region Methods

                public override bool Equals(object obj)
                {
                    return obj is IssueKey && Equals((IssueKey)obj);
                }

                public bool Equals(IssueKey other)
                {
                    // Tag is compared with object.Equals, so two null tags match; the link arrays
                    // are passed to ArrayHelpers.N.
                    return object.Equals(this.Tag, other.Tag) && this.Flags == other.Flags && ArrayHelpers.N<IssueLink>(this.LinksInstance, other.LinksInstance);
                }

                public override int GetHashCode()
                {
                    // The hash adds the tag's hash, the link count and only the first link's hash,
                    // so keys that differ only in later links fall into the same bucket and are
                    // told apart by Equals. Example: with a null tag and two links, the result is
                    // 0 + 2 + the hash of link 0.
                    int hashCode = Tag != null ? Tag.GetHashCode() : 0;
                    if (LinksInstance != null)
                    {
                        hashCode += LinksInstance.Length;
                        if (LinksInstance.Length > 0)
                            hashCode += LinksInstance[0].GetHashCode();
                    }
                    return hashCode;
                }

                #endregion Methods
            }
        }
    }
}
