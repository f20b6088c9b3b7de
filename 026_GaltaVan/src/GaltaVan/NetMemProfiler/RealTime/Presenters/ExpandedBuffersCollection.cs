/*
 * Groups several expanded buffers of the same compressed item type and tracks the largest expanded
 * item count among them. The constructor takes that maximum from the buffers as given.
 * UpdateExpansion advances each buffer's expansion, recomputes the maximum and folds the
 * per-buffer results into a single result.
 */
using System;
using System.Linq;

using GaltaVan.Profiler.RealTime;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class ExpandedBuffersCollection<T>
        where T : ICompressedItem<T>
    {
        private ExpandedBuffer<T>[] m_expandedBuffers;

        private int m_maxExpandedItemCount;

        /// <summary>
        /// The array is stored as passed, not copied; an empty array leaves the maximum at 0 and
        /// Count at 0.
        /// </summary>
        internal ExpandedBuffersCollection(ExpandedBuffer<T>[] buffers)
        {
            m_expandedBuffers = buffers;

            for (int i = 0; i < buffers.Length; i++)
            {
                m_maxExpandedItemCount = Math.Max(buffers[i].ExpandedCount, m_maxExpandedItemCount);
            }
        }

        public int Count
        {
            get { return m_expandedBuffers.Length; }
        }

        public int MaxExpandedItemCount
        {
            get { return m_maxExpandedItemCount; }
        }

        public ExpandedBuffer<T> this[int index]
        {
            get { return m_expandedBuffers[index]; }
        }

        internal BufferModification UpdateExpansion()
        {
            bool fullReset = false;
            bool added = false;

            // Recomputed from scratch on each call. The count is read after the buffer's own
            // UpdateExpansion, so the maximum includes the items added in this expansion step.
            m_maxExpandedItemCount = 0;
            for (int i = 0; i < m_expandedBuffers.Length; i++)
            {
                ExpandedBuffer<T> expandedBuffer = m_expandedBuffers[i];

                // Every buffer is advanced even after an earlier one reports Reset, so no buffer
                // is left behind in a single call.
                switch (expandedBuffer.UpdateExpansion())
                {
                    case BufferModification.Added:
                        added = true;
                        break;
                    case BufferModification.Reset:
                        fullReset = true;
                        break;
                }
                m_maxExpandedItemCount = Math.Max(expandedBuffer.ExpandedCount, m_maxExpandedItemCount);
            }

            // Reset outranks Added. For example, buffers reporting Added, Reset and None give
            // Reset; Added and None give Added; only None results give None.
            if (fullReset)
                return BufferModification.Reset;
            if (added)
                return BufferModification.Added;
            return BufferModification.None;
        }
    }


}
