/*
 * Collects the distinct real-time data entries that share one buffer, growing a small array by one
 * slot for each new entry.
 */
using GaltaVan.Collections;
using GaltaVan.Profiler.RealTime.Memory;
using System;
using System.Linq;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    public class RealTimeEntriesReportGroup
    {
        RealTimeBufferData m_bufferData;

        RealTimeDataEntry[] m_entries;

        internal RealTimeEntriesReportGroup(RealTimeDataEntry entry, RealTimeBufferData bufferData)
        {
            // The group starts with the entry it was created for, and Add only grows the array, so
            // Count is at least 1.
            m_entries = new RealTimeDataEntry[] { entry };
            m_bufferData = bufferData;
        }

        internal bool Add(RealTimeDataEntry entry)
        {
            // Viewed as object[] through array covariance so that it can be passed to
            // ArrayUtilities.Contains.
            object[] entries = m_entries;
            // A duplicate is rejected and reported with false. Otherwise the array grows by one
            // and true is returned; for example, length 1 becomes 2 with the new entry at index 1.
            if (!GaltaVan.Util.ArrayUtilities.Contains(entries, entry))
            {
                Array.Resize(ref m_entries, m_entries.Length + 1);
                m_entries[m_entries.Length - 1] = entry;
                return true;
            } else
            {
                return false;
            }
        }

        internal RealTimeDataEntry this[int index]
        {
            get { return m_entries[index]; }
        }

        internal int Count
        {
            get { return m_entries.Length; }
        }

        internal RealTimeBufferData BufferData
        {
            get { return m_bufferData; }
        }
    }
}
