/*
 * Carries the position and direction of one root path navigation step. The constructor checks both
 * values, and the properties only read what it stored.
 */
using GaltaVan.Diagnostics;
using System;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Event arguments for RootPath navigation events
    /// </summary>
    public class RootPathNavigationEventArgs : EventArgs
    {
        private int m_index;
        private RootPathItemNavigation m_direction;

        internal RootPathNavigationEventArgs(int index, RootPathItemNavigation direction)
        {
            // The index must not be negative, and the direction must be exactly Left or Right. Any
            // other enum value is rejected as out of range.
            ArgumentChecker.OutOfRange(index < 0, nameof(index));
            ArgumentChecker.OutOfRange(direction != RootPathItemNavigation.Left && direction != RootPathItemNavigation.Right, nameof(direction));
            m_index = index;
            m_direction = direction;
        }

        public int Index
        {
            get { return m_index; }
        }

        public RootPathItemNavigation Direction
        {
            get { return m_direction; }
        }
    }
}
