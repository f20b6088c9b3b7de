/*
 * Wraps one profiler storage choice for a selection list: a display name returned by ToString, a
 * ProfilerStorage value, an optional underlying destination object and an enabled flag, all fixed
 * at construction. Equality compares the underlying destination objects by reference and uses the
 * ProfilerStorage value only when both are null. The hash code is taken from the ProfilerStorage
 * value alone.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Represents a profiler destination that can be selected by the user.
    /// </summary>
    /// <remarks>
    /// This class is meant for internal UI use only.
    /// </remarks>
    public class ProfilerStorageItem : IEquatable<ProfilerStorageItem>
    {
        private string m_name;
        private ProfilerStorage m_storage;
        private bool m_enabled;
        private object m_actualStorage;

        internal ProfilerStorageItem(string name, ProfilerStorage destination, object actualDestination, bool enabled)
        {
            m_name = name;
            m_storage = destination;
            m_actualStorage = actualDestination;
            m_enabled = enabled;
        }

        internal string Name
        {
            get { return m_name; }
        }

        internal bool Enabled
        {
            get { return m_enabled; }
        }

        internal ProfilerStorage Destination
        {
            get { return m_storage; }
        }

        internal object ActualDestination
        {
            get { return m_actualStorage; }
        }

        #region Overrides

        public override string ToString()
        {
            return m_name;
        }

        /// <summary>
        /// Two items without an underlying destination are equal when their ProfilerStorage values
        /// match. Otherwise the object references must be identical, so an item with a null
        /// destination never equals one with a non-null destination, even if their storage values
        /// match.
        /// </summary>
        public bool Equals(ProfilerStorageItem other)
        {
            if (other != null)
            {
                // Shortcut
                if (m_actualStorage == null && other.m_actualStorage == null)
                    return other.m_storage == m_storage;

                return m_actualStorage == other.m_actualStorage;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            // Any argument that is not a ProfilerStorageItem, or is null, becomes null through
            // 'as' and so compares false.
            return Equals(obj as ProfilerStorageItem);
        }

        public override int GetHashCode()
        {
            return m_storage.GetHashCode();
        }

        #endregion
    }

}
