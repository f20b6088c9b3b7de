/*
 * Event data giving listeners the indices of modified rows; the constructor keeps the caller's
 * collection reference, so later changes to it show through ModifiedRows.
 */
#region Using directives

using System;
using System.Collections.Generic;

#endregion

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    public class CombinedRealTimeDataChangedEventArgs : EventArgs
    {
        private ICollection<int> m_modifiedRows;

        internal CombinedRealTimeDataChangedEventArgs(ICollection<int> modifiedRows)
        {
            m_modifiedRows = modifiedRows;
        }

        public ICollection<int> ModifiedRows
        {
            get { return m_modifiedRows; }
        }
    }
}
