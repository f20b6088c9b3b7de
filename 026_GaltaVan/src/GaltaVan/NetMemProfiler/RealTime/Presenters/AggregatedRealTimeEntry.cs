/*
 * Base for an observable aggregated real-time row that collects raw data entries into groups, one
 * group per distinct buffer data object. Every change is counted in a version number, so consumers
 * can detect updates by comparing versions. Subclasses signal recomputed values through
 * PropertiesUpdated, and IsStale flags the row for bound views.
 */
using System;

using GaltaVan.ComponentModel;

using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    public abstract class AggregatedRealTimeEntry : ObservableBase
    {
        private int m_version;
        private RealTimeEntriesReportGroup[] m_groups = ArrayUtilities<RealTimeEntriesReportGroup>.Empty;
        private bool isStale = false;

        protected AggregatedRealTimeEntry()
        {
        }

        public event EventHandler PropertiesUpdated;

        public bool IsStale
        {
            get { return isStale; }
            internal set
            {
                if(isStale != value)
                {
                    isStale = value;
                    this.RaisePropertyChanged(nameof(IsStale));
                }
            }
        }

        internal RealTimeEntriesReportGroup this[int index]
        {
            get { return m_groups[index]; }
        }

        internal int Count
        {
            get { return m_groups.Length; }
        }

        internal int Version
        {
            get { return m_version; }
        }

        /// <summary>
        /// Searches linearly for the entry's buffer; when it is found, the version rises only if
        /// the group reports the entry as added. A new buffer grows the array by one, copying it,
        /// and starts a group holding the entry.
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

            System.Array.Resize(ref m_groups, m_groups.Length + 1);

            m_groups[m_groups.Length - 1] = new RealTimeEntriesReportGroup(entry, bufferData);
            m_version++;
        }

        internal void Clear()
        {
            // Resets to the shared empty array and still bumps the version so consumers see the
            // change.
            m_groups = ArrayUtilities<RealTimeEntriesReportGroup>.Empty;
            m_version++;
        }

        protected void RaisePropertiesUpdated()
        {
            if (PropertiesUpdated != null)
                PropertiesUpdated(this, EventArgs.Empty);
        }
    }
}
