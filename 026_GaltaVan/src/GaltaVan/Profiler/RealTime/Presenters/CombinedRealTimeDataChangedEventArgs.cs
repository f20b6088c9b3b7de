/*
 * Event arguments that give handlers the indices of modified rows; the internal constructor means
 * only the declaring assembly can create them.
 */
using System;
using System.Collections.Generic;


namespace GaltaVan.Profiler.RealTime.Presenters
{
    public class CombinedRealTimeDataChangedEventArgs : System.EventArgs
    {
        private ICollection<int> m_modifiedRows;

        internal CombinedRealTimeDataChangedEventArgs(ICollection<int> modifiedRows)
        {
            m_modifiedRows = modifiedRows;
        }

        public ICollection<int> ModifiedRows
        {
            // Returns the collection reference passed to the constructor, so handlers and sender
            // share it.
            get { return m_modifiedRows; }
        }
    }
}
