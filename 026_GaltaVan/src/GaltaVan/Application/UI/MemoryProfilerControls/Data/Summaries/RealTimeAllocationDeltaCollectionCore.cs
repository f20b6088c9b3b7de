/*
 * Abstract base that keeps one statistics holder per target of an entry group, each wrapping
 * expanded views of that target's compressed buffers. VerifyRuntimeData rebuilds the holders and
 * records the group's ModificationCount. UpdateObjects compares that count to detect structural
 * changes; when there are none, it asks each holder to update its buffers and passes the combined
 * outcome to every listener's collection as a replaced, removed or unchanged-index notification.
 * Listener links live in m_Summaries and can be looked up by target and data kind.
 */
using System.Collections.Generic;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime.Memory;
using System.Collections;
using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Application.UI.MemoryProfilerControls.Data;
using GaltaVan.Application.UI.MemoryProfilerControls.Data.Summaries;


namespace GaltaVan.Application.UI.MemoryProfilerControls.Data.Summaries
{
    internal abstract class RealTimeAllocationDeltaCollectionCore<T> : RealTimeAllocationCollectionCore
        where T : ICompressedItem<T> {
        #region Constructor

        private RealTimeEntryGroup m_Data;
        private int m_Version;

        /// <summary>
        /// Picks which compressed buffer of an entry the holders expose. It is reached from the
        /// base constructor through VerifyRuntimeData, so an override must not depend on fields set
        /// in the subclass constructor.
        /// </summary>
        protected abstract CompressedBuffer<T> GetBuffer(RealTimeDataEntry entry);

        /// <summary>
        /// Starts empty so the first VerifyRuntimeData call allocates an array sized to the group.
        /// </summary>
        private RealTimeTargetStatisticsArrayHolder<T>[] m_StatisticsHolders = ArrayUtilities<RealTimeTargetStatisticsArrayHolder<T>>.Empty;
        protected ArrayList m_Summaries = new ArrayList();

        protected RealTimeAllocationDeltaCollectionCore(RealTimeEntryGroup data) {
            m_Data = data;
            VerifyRuntimeData();
        }

        public void AddListener(RealTimeCollectionLink listener) {
            m_Summaries.Add(listener);
        }

        public void RemoveListener(RealTimeCollectionLink listener) {
            m_Summaries.Remove(listener);
        }


        private void VerifyRuntimeData() {
            // The array is reallocated only when the target count changes, but every holder in it
            // is rebuilt regardless.
            if (this.m_StatisticsHolders.Length != m_Data.TargetCount) {
                this.m_StatisticsHolders = new RealTimeTargetStatisticsArrayHolder<T>[m_Data.TargetCount];
            }

            for (int i = 0; i < m_StatisticsHolders.Length; i++) {
                RealTimeTargetEntrySet target = m_Data[i];
                ExpandedBuffer<T>[] expandedBuffers = new ExpandedBuffer<T>[target.EntryCount];

                for (int j = 0; j < expandedBuffers.Length; j++) {
                    expandedBuffers[j] = new ExpandedBuffer<T>(GetBuffer(target[j]), false);
                }

                m_StatisticsHolders[i] = new RealTimeTargetStatisticsArrayHolder<T>(expandedBuffers);
            }
            // Recording the version lets UpdateObjects tell whether the group's structure changed
            // since the holders were built.
            m_Version = this.m_Data.ModificationCount;
        }

        /// <summary>
        /// On a structural change the holders are rebuilt and no listener is notified; the result
        /// is false if listeners exist and true otherwise. Without a structural change it always
        /// returns true after notifying listeners.
        /// </summary>
        public bool UpdateObjects() {
            if (this.m_Version != m_Data.ModificationCount) {
                VerifyRuntimeData();

                if (m_Summaries.Count > 0)
                    return false;

                return true;
            }

            bool indexChange = false;
            bool replaced = false;
            for (int i = 0; i < this.m_StatisticsHolders.Length; i++) {
                RealTimeTargetStatisticsArrayHolder<T> holder = m_StatisticsHolders[i];
                // Outcomes are merged across all holders, and Replaced takes precedence: if any
                // holder was replaced, listeners get OnReplaced even when another holder reported
                // a removal.
                switch (holder.UpdateBuffers()) {
                    case BufferModification.Removed:
                        indexChange = true;
                        break;
                    case BufferModification.Replaced:
                        replaced = true;
                        break;
                    default:
                        break;
                }
            }
            foreach (RealTimeCollectionLink listener in this.m_Summaries) {
                RealTimeGroupAllocationCollection collectionList = listener.GetCollection() as RealTimeGroupAllocationCollection;
                if (collectionList != null) {
                    if (replaced) {
                        collectionList.OnReplaced();
                    }
                    else if (indexChange) {
                        collectionList.OnRemoved();
                    }
                    else {
                        // In the no-index-change case only summary collections of the same item
                        // type are notified; other collection types get nothing.
                        RealTimeSummaryAllocationCollection<T> coreTypes = collectionList as RealTimeSummaryAllocationCollection<T>;
                        if (coreTypes != null) {
                            coreTypes.OnChangedWithoutIndexChanges();
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the listener whose collection shows the given target and data kind, or null if none exists.
        /// </summary>
        public RealTimeCollectionLink GetListener(RealTimeTargetEntrySet target, InstanceDataKind kind) {
            foreach (RealTimeCollectionLink listener in this.m_Summaries) {
                RealTimeGroupAllocationCollection collection = listener.GetCollection() as RealTimeGroupAllocationCollection;
                // The target is matched by reference and must also have the requested kind; the
                // first such listener in registration order wins.
                if (collection != null && object.ReferenceEquals(collection.Target, target) && collection.Kind == kind)
                    return listener;
            }
            return null;
        }

        /// <summary>
        /// Returns, in registration order, the listeners whose collection is a group allocation
        /// collection of the given kind; other listeners are skipped.
        /// </summary>
        public RealTimeCollectionLink[] GetListeners(InstanceDataKind kind) {
            ArrayList listeners = new ArrayList();
            foreach (RealTimeCollectionLink listener in this.m_Summaries) {
                RealTimeGroupAllocationCollection collection = listener.GetCollection() as RealTimeGroupAllocationCollection;
                if (collection != null && collection.Kind == kind)
                    listeners.Add(listener);
            }
            return (RealTimeCollectionLink[])listeners.ToArray(typeof(RealTimeCollectionLink));
        }

        /// <summary>
        /// Same as the kind-filtered overload but accepts any kind; only listeners whose collection
        /// is a group allocation collection are returned.
        /// </summary>
        public RealTimeCollectionLink[] GetListeners() {
            ArrayList listeners = new ArrayList();
            foreach (RealTimeCollectionLink listener in this.m_Summaries) {
                RealTimeGroupAllocationCollection collection = listener.GetCollection() as RealTimeGroupAllocationCollection;
                if (collection != null)
                    listeners.Add(listener);
            }
            return (RealTimeCollectionLink[])listeners.ToArray(typeof(RealTimeCollectionLink));
        }

        public RealTimeEntryGroup Data {
            get { return m_Data; }
        }

        /// <summary>
        /// Holders are stored in the same order as the group's targets, so the target's position,
        /// found by reference, selects its holder; returns null for a target not in the group.
        /// </summary>
        public RealTimeTargetStatisticsArrayHolder<T> GetHolder(RealTimeTargetEntrySet target) {
            for (int i = 0; i < this.m_StatisticsHolders.Length; i++) {
                if (object.ReferenceEquals(m_Data[i], target))
                    return this.m_StatisticsHolders[i];
            }
            return null;
        }

        #endregion
    }
}
