using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using System.Collections;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Container class for two collections of root referrers. This class is currently used for storing references used by a class instance
    /// and its static fields.
    /// </summary>
    internal class SnapshotRoots
    {
        /// <summary>
        /// The total number of unidentifier root referrers.
        /// </summary>
        private int numUnidentified;

        /// <summary>
        /// The total number of identifier root referrers.
        /// </summary>
        private int numIdentified;

        /// <summary>
        /// List of unique instance ids in this collection (the _dict instance might referred to an instance id multiple types).
        /// </summary>
        List<uint> _instanceIds = new List<uint>();


        /// <summary>
        /// Map containing list of identified root referrers for each instance id.
        /// </summary>
        private Dictionary<uint, ThinList<RootReferrer>> _dict = new Dictionary<uint, ThinList<RootReferrer>>();



        /// <summary>
        /// Map containing identified GC demand pinned handles.
        /// </summary>
        /// <remarks>
        /// This map is used to track which GC handles are pinned and that should be merged.
        /// </remarks>
        private Dictionary<TypeInstanceId, GCHandleRootReferrer> _gcHandles = new Dictionary<TypeInstanceId, GCHandleRootReferrer>();

        /// <summary>
        /// List of unidentified handles that should be removed when marking all reachable instances.
        /// </summary>
        private List<TypeInstanceId> _gcHandleRoots = new List<TypeInstanceId>();

        private static readonly ILogger logger = LoggerManager.GetLogger("-GaltaVan.Profiler.Memory.SnapshotRoots");

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapshotRoots"/> class.
        /// </summary>
        internal SnapshotRoots()
        {
        }

        /// <summary>
        /// Reads the layout written by Write: a root count, then that many serialized root
        /// referrers. Snapshots older than version 1027 carry an extra leading list of bare
        /// instance ids, which become unknown "Other" roots.
        /// </summary>
        internal SnapshotRoots(BinaryReader reader, int version, ProfiledProcess profiledProcess, SnapshotStaticFieldValues snapshotStaticFieldValues)
        {
            int numRoots;
            if (version < 1027)
            {
                int numunknownRoots = reader.ReadInt32();
                for (int j = 0; j < numunknownRoots; j++)
                {
                    uint val = reader.ReadUInt32();
                    AddReference(val);
                }
            }
            {
                numRoots = reader.ReadInt32();
                for (int j = 0; j < numRoots; j++)
                {
                    RootReferrer rootReferrer = RootReferrer.Read(reader, profiledProcess, version);

                    // Entries read from a file are never passed as unknown, so no unidentified
                    // root is removed for them here.
                    AddEntry(rootReferrer, false);

                    // Before version 1120, static field values were only recoverable from static
                    // root referrers, so they are mapped into the static field store under app
                    // domain 0.
                    if (version < 1120 && snapshotStaticFieldValues != null)
                    {
                        // Temporary mapping of static field values until version 1120
                        if (rootReferrer is StaticRootReferrer staticReferrer && staticReferrer.Field != null)
                        {
                            snapshotStaticFieldValues.AddRoot(staticReferrer.Field, 0u, staticReferrer.Reference);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write the list to the specified writer.
        /// </summary>
        /// <param name="writer">The binary writer.</param>
        internal void Write(BinaryWriter writer)
        {
            // The count written is identified plus unidentified adds, which equals the number of
            // (instance, referrer) list entries. A referrer with several references is written
            // once per referenced instance, so reading it back adds it again for each of its
            // references.
            int count = numUnidentified + numIdentified;
            writer.Write(count);


            // Dictionary enumeration order is not guaranteed, so the written order of referrers
            // need not match insertion order.
            foreach (KeyValuePair<uint, ThinList<RootReferrer>> listEntry in _dict)
            {
                uint instanceId = listEntry.Key;
                ThinList<RootReferrer> list = listEntry.Value;
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].Write(writer);
                }
            }
        }

        /// <summary>
        /// Gets the classified root classification for all root referrers pointing to the specified instance id.
        /// </summary>
        internal TypeInstanceId[] GetRoots(RootClassification rootClassification, bool includePinnedHandles)
        {
            List<TypeInstanceId> filteredRoots = new List<TypeInstanceId>();

            for (int listIndex = 0; listIndex < _instanceIds.Count; listIndex++)
            {
                uint instanceId = _instanceIds[listIndex];
                if ((GetRootClassification(instanceId, includePinnedHandles) & rootClassification) != 0)
                {
                    filteredRoots.Add(new TypeInstanceId(instanceId));
                }
            }

            return filteredRoots.ToArray();
        }

        /// <summary>
        /// An instance is included once, as soon as any one of its referrers satisfies the
        /// predicate.
        /// </summary>
        internal TypeInstanceId[] GetRoots(Predicate<RootReferrer> predicate)
        {
            List<TypeInstanceId> filteredRoots = new List<TypeInstanceId>();

            for (int listIndex = 0; listIndex < _instanceIds.Count; listIndex++)
            {
                uint instanceId = _instanceIds[listIndex];
                if (_dict.TryGetValue(instanceId, out ThinList<RootReferrer> referrers))
                {
                    foreach (RootReferrer rootReferrer in referrers)
                    {
                        if (predicate(rootReferrer))
                        {
                            filteredRoots.Add(new TypeInstanceId(instanceId));
                            break;
                        }
                    }
                }
            }

            return filteredRoots.ToArray();
        }

        internal List<uint> InstanceIds
        {
            get { return _instanceIds; }
        }

        /// <summary>
        /// Gets the classified root classification for all root referrers pointing to the specified instance id.
        /// </summary>
        internal RootClassification GetRootClassification(uint instanceId, bool omitPinnedHandles)
        {
            RootClassification rootClassification = 0;
            if (_dict.TryGetValue(instanceId, out ThinList<RootReferrer> list))
            {
                foreach (RootReferrer rootReferrer in list)
                {
                    if (IsIdentified(rootReferrer, omitPinnedHandles))
                    {
                        if ((rootReferrer.RootFlags & RootFlags.WeakRef) != 0)
                        {
                            rootClassification |= RootClassification.WeakIdentified;
                        }
                        else
                        {
                            rootClassification |= RootClassification.StrongIdentified;
                        }
                    }
                    else
                    {
                        // An Unknown root sets both unidentified flags and then, because Unknown
                        // has no WeakRef bit, also falls through to StrongUnidentified below.
                        if (rootReferrer.RootFlags == RootFlags.Unknown)
                        {
                            // Unidentified root reference
                            // Could be weak to! (strong is prefered)
                            rootClassification |= RootClassification.StrongUnidentified | RootClassification.WeakUnidentified;
                        }

                        if ((rootReferrer.RootFlags & RootFlags.WeakRef) != 0)
                        {
                            rootClassification |= RootClassification.WeakUnidentified;
                        }
                        else
                        {
                            rootClassification |= RootClassification.StrongUnidentified;
                        }
                    }
                }
            }
            return rootClassification;
        }


        /// <summary>
        /// Gets all the root referrers for the specified instance id.
        /// </summary>
        /// <returns>
        /// Returns an array containing all root referrers for the specific instance.
        /// </returns>
        internal RootReferrer[] GetReferrers(uint instanceId)
        {
            if (_dict.TryGetValue(instanceId, out ThinList<RootReferrer> list))
            {
                return list.ToArray();
            }
            else
            {
                // A new empty array is returned when there are no referrers, never null.
                return new RootReferrer[0];
            }
        }

        internal ThinList<RootReferrer> GetRootReferrers(uint instanceId)
        {
            if (_dict.TryGetValue(instanceId, out ThinList<RootReferrer> list))
            {
                return list;
            }
            else
            {
                // The default ThinList is returned for an unknown id; it behaves as an empty list.
                return default(ThinList<RootReferrer>);
            }
        }

        /// <summary>
        /// Gets the number of root referrers for the specificed instance id.
        /// </summary>
        /// <returns>The number of root referrers for the specificed instance id..</returns>
        internal int GetReferrersCount(uint instanceId)
        {
            if (_dict.TryGetValue(instanceId, out ThinList<RootReferrer> list))
            {
                return list.Count;
            }
            else
            {
                return 0;
            }
        }

        internal GCHandleRootReferrer GetGCHandle(TypeInstanceId handle)
        {
            _gcHandles.TryGetValue(handle, out GCHandleRootReferrer referrer);

            return referrer;
        }

        /// <summary>
        /// Unlike the other overload, this one classifies by RootFlags only, not by RootType, so GC
        /// handle and "Other" roots with flags count as identified.
        /// </summary>
        internal RootClassification GetRootClassification(TypeInstanceId instanceId, ICollection<RootReferrer> excludedReferrers)
        {
            uint key = instanceId.ToValue();
            RootClassification rootClassification = 0;
            if (_dict.TryGetValue(key, out ThinList<RootReferrer> list))
            {
                foreach (RootReferrer rootReferrer in list)
                {
                    if (excludedReferrers == null || !excludedReferrers.Contains(rootReferrer))
                    {
                        if (rootReferrer.RootFlags == RootFlags.Unknown)
                        {
                            // Unidentified root reference
                            // Could be weak to! (strong is prefered)
                            rootClassification |= RootClassification.StrongUnidentified | RootClassification.WeakUnidentified;
                        }
                        else if ((rootReferrer.RootFlags & RootFlags.WeakRef) != 0)
                        {
                            rootClassification |= RootClassification.WeakIdentified;
                        }
                        else
                        {
                            rootClassification |= RootClassification.StrongIdentified;
                        }
                    }
                }
            }
            return rootClassification;
        }

        /// <summary>
        /// Only strong classifications make an instance reachable; weak roots alone never do.
        /// </summary>
        internal bool MarkAsReachable(uint instance, bool markStrong, bool markUnidentified, bool omitPinningHandles)
        {
            RootClassification classification = GetRootClassification(instance, omitPinningHandles);
            if (markStrong && (classification & RootClassification.StrongIdentified) != 0)
                return true;

            if (markUnidentified && (classification & RootClassification.StrongUnidentified) != 0)
                return true;

            return false;
        }

        internal bool MarkAsReachable(TypeInstanceId instance, bool markStrong, bool markUnidentified, bool omitPinningHandles)
        {
            return MarkAsReachable(instance.ToValue(), markStrong, markUnidentified, omitPinningHandles);
        }

        /// <summary>
        /// Referrers listed in excludedReferrers are ignored, so an instance held only by excluded
        /// roots is not reachable.
        /// </summary>
        internal bool MarkAsReachable(TypeInstanceId instance, ICollection<RootReferrer> excludedReferrers)
        {
            if ((GetRootClassification(instance, excludedReferrers) & RootClassification.AllStrong) != 0)
                return true;

            return false;
        }

        internal bool MarkAsReachable(TypeInstanceId instance)
        {
            if ((GetRootClassification(instance, null) & RootClassification.AllStrong) != 0)
                return true;

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether any identified root referrers have been added.
        /// </summary>
        /// <value>
        /// <c>true</c> if there are identified root referrers; otherwise <c>false</c>.
        /// </value>
        internal bool HasCount
        {
            get
            {
                // Only identified adds count here; an instance with only unidentified roots gives
                // false.
                return numIdentified > 0;
            }
        }


        /// <summary>
        /// Gets the number of strong root referrers for the specified instance id.
        /// </summary>
        internal int GetRootCount(uint instanceId, bool countWeakIdentified, bool countUnidentified, bool includePinningHandles)
        {
            int counter = 0;
            if (_dict.TryGetValue(instanceId, out ThinList<RootReferrer> list))
            {
                foreach (RootReferrer rootReferrer in list)
                {
                    if ((rootReferrer.RootFlags & RootFlags.WeakRef) == 0)
                    {
                        if (IsIdentified(rootReferrer, includePinningHandles))
                        {
                            if (countWeakIdentified)
                                counter++;
                        }
                        else
                        {
                            if (countUnidentified)
                                counter++;
                        }
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Determines whether the specified root referred is considered identified.
        /// </summary>
        /// <param name="rootReferrer">The root referrer.</param>
        /// <param name="includePinningHandles">if set to <c>true</c> GC handles are considered identified.</param>
        /// <returns>
        /// <c>true</c> if the root referrer is considered identified; otherwise, <c>false</c>.
        /// <p>
        /// This method uses the referrers <see cref="RootReferrer.RootType">RootType</see> property
        /// to determine whether the root is identified or not.
        /// </p>
        /// </returns>
        internal bool IsIdentified(RootReferrer rootReferrer, bool includePinningHandles)
        {
            switch (rootReferrer.RootType)
            {
                case RootType.StaticField:
                case RootType.Argument:
                case RootType.Local:
                case RootType.Method:
                case RootType.Finalizer:
                    return true;
                case RootType.Other:
                    // Global variables unknown binding
                    return false;
                case RootType.GCHandle:
                    if (!includePinningHandles)
                        return false;
                    return true;
                default:
                    {
                        // Any RootType not listed makes classification fail loudly rather than
                        // guess a category.
                        throw new InvalidOperationException("Unexpected root type.");
                    }
            }
        }

        /// <summary>
        /// Determines whether the specified reference is present in the container.
        /// </summary>
        /// <param name="instanceId">The referered instance id.</param>
        /// <returns>
        /// <c>true</c> if containing; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// The specified reference may refer to more than one different root referrers.
        /// </remarks>
        internal bool Contains(uint instanceId)
        {
            return _dict.ContainsKey(instanceId);
        }

        
        /// <summary>
        /// Adds a root referrer to this container's collection.
        /// </summary>
        /// <param name="rootReferrer">The root referrer.</param>
        internal void AddEntry(RootReferrer rootReferrer, bool addAsUnknown)
        {
            // Duplicate GC handles with the same handle id are merged into the first one seen, but
            // the new referrer is still added to the per-instance lists below.
            if (rootReferrer is GCHandleRootReferrer gcHandle)
            {
                if (_gcHandles.TryGetValue(gcHandle.GcHandleInstanceId, out GCHandleRootReferrer original))
                {
                    // Two GC handles referring to same object (e.g. a strong a weak handle). 
                    // This is currently not supported by the read-time analysis logic, so for now
                    // we merge them together.
                    original.Merge(gcHandle);
                }
                else
                {
                    _gcHandles.Add(gcHandle.GcHandleInstanceId, gcHandle);
                }
            }

            TypeInstanceId[] references = rootReferrer.GetReferences();
            for (int index = 0; index < references.Length; index++)
            {
                uint instanceId = references[index].ToValue();
                // Instance id 0 is skipped and never tracked as a root.
                if (instanceId != 0)
                {
                    // On a miss the out value is the default (empty) ThinList; the id is listed
                    // once, on first sight, keeping _instanceIds free of duplicates.
                    if (!_dict.TryGetValue(instanceId, out ThinList<RootReferrer> list))
                    {
                        _instanceIds.Add(instanceId);
                    }

                    list.Add(rootReferrer);
                    // ThinList is stored back after Add because it is updated on a local copy.
                    _dict[instanceId] = list;

                    numIdentified++;
                    if(addAsUnknown)
                        AddAsUnidentified(instanceId);
                }
            }
        }

        internal void AddReference(uint instanceId)
        {
            if (!_dict.TryGetValue(instanceId, out ThinList<RootReferrer> list))
            {
                _instanceIds.Add(instanceId);
            }
            // Added with RootType.Other and RootFlags.Unknown, so it always classifies as
            // unidentified.
            var rootReferrer = new RootReferrer(RootType.Other, RootFlags.Unknown, new[] { new TypeInstanceId(instanceId) });

            list.Add(rootReferrer);
            _dict[instanceId] = list;

            numUnidentified++;
        }

        /// <summary>
        /// Removes the unidentified root referrer of the specified instance id.
        /// </summary>
        /// <param name="instanceId">The instance id that should be mapped from unknown to identified.</param>
        private void AddAsUnidentified(uint instanceId)
        {
            if (_dict.TryGetValue(instanceId, out ThinList<RootReferrer> list))
            {
                // Matching relies on RootReferrer equality with an Other root holding only this
                // instance id.
                var newUnmanagedRef = new RootReferrer(RootType.Other, RootFlags.Unknown, new[] { new TypeInstanceId(instanceId) });
                if (list.Remove(newUnmanagedRef))
                {
                    numUnidentified--;
                    _dict[instanceId] = list;
                    return;
                }
            }

            // Logged but not thrown, so a missing unidentified root leaves the counters unchanged.
            logger.Warn("Failed to remove unidentified root");
        }


        internal void RemoveInstanceId(uint instanceId)
        {
            if (_dict.TryGetValue(instanceId, out ThinList<RootReferrer> list))
            {
                foreach (RootReferrer rootReferrer in list)
                {
                    // Counters are adjusted with pinning handles treated as identified.
                    if (IsIdentified(rootReferrer, true))
                        numIdentified--;
                    else
                        numUnidentified--;
                }

                _instanceIds.Remove(instanceId);
                _dict.Remove(instanceId);
            }
        }

        internal void AddGCHandleRoot(TypeInstanceId val)
        {
            _gcHandleRoots.Add(val);
        }

        /// <summary>
        /// Hands over the list and clears the field; later AddGCHandleRoot calls would fail on the
        /// null list.
        /// </summary>
        internal ICollection<TypeInstanceId> RemoveGCHandleRoots()
        {
            ICollection<TypeInstanceId> roots = _gcHandleRoots;

            _gcHandleRoots = null;
            return roots;
        }
    }
}
