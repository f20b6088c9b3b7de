using System;

using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.RealTime;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    /// <summary>
    /// Base class for combined instance set entries.
    /// </summary>
    /// <remarks>
    /// Supports multiple real-time session per combined entry.
    /// </remarks>
    public abstract class CombinedRealTimeEntry : ObservableBase
    {
        #region Fields

        /// <summary>
        /// Holds one group per distinct buffer data; starts empty and grows by one as new buffers
        /// appear.
        /// </summary>
        private RealTimeEntriesReportGroup[] m_groups = ArrayUtilities<RealTimeEntriesReportGroup>.Empty;
        private int m_version;

        private bool isStale;

        #endregion

        #region Events

        public event EventHandler PropertiesUpdated;

        #endregion

        public bool IsStale
        {
            get { return this.isStale; }
            internal set
            {
                if (this.isStale != value)
                {
                    this.isStale = value;
                    RaisePropertyChanged("IsStale");
                }
            }
        }

        internal RealTimeEntriesReportGroup this[int index]
        {
            get { return m_groups[index]; }
        }

        /// <summary>
        /// Gets the number of entries groups for which update information is combined.
        /// </summary>
        internal int Count
        {
            get { return m_groups.Length; }
        }

        /// <summary>
        /// Gets a modification version of the entire combined entry, used to detect 
        /// changes when counter per counter values are not yet subscribed to.
        /// </summary>
        internal int Version
        {
            get { return m_version; }
        }

        /// <summary>
        /// Adds the entry to the group for this buffer data, creating a group when none exists yet;
        /// the version only changes when something was actually added.
        /// </summary>
        internal void Add(RealTimeDataEntry entry, RealTimeBufferData bufferData)
        {
            for (int i = 0; i < m_groups.Length; i++)
            {
                if (m_groups[i].BufferData == bufferData)
                {
                    if (m_groups[i].Add(entry))
                        m_version++;

                    return;
                }
            }

            // Not found, add new group
            Array.Resize(ref m_groups, m_groups.Length + 1);
            // The new group already holds the entry, so adding it again is not needed.
            m_groups[m_groups.Length - 1] = new RealTimeEntriesReportGroup(entry, bufferData);
            m_version++;
        }

        internal void Clear()
        {
            // Bumps the version so observers see the clearing as a change even though no counter
            // changed.
            m_groups = ArrayUtilities<RealTimeEntriesReportGroup>.Empty;
            m_version++;
        }

        protected void RaisePropertiesUpdated()
        {
            var handler = PropertiesUpdated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }


}
