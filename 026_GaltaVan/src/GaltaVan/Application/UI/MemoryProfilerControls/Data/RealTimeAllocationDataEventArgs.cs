/*
 * Carries the summary row indices that an update touched to DataUpdated subscribers; null means
 * any row may have changed, as when the report time moves.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler;

namespace GaltaVan.Application.UI.MemoryProfilerControls.Data
{
    public class RealTimeAllocationDataEventArgs : EventArgs
    {
        private ICollection<int> m_UpdatedIndicies;

        internal RealTimeAllocationDataEventArgs(ICollection<int> updatedIndices) {
            m_UpdatedIndicies = updatedIndices;
        }

        public ICollection<int> UpdatedIndices {
            get { return m_UpdatedIndicies; }
        }
    }
}
