/*
 * Holds the latest real-time data entries for one item, one entry per data source, and tracks
 * changes with a version counter and a dirty flag. Adding or clearing data bumps the version and
 * marks the item dirty through NotifyDataChanged. Derived classes mark it dirty again in
 * UpdateState and call ClearDirty once the changes have been handled. CheckDirtyChanged lets a
 * caller poll whether UpdateState flipped the flag.
 */
using System;
using GaltaVan.Collections;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.UI
{
    public abstract class RealTimeItemBase
    {
        private int version;
        private bool isDirty;
        /// <summary>
        /// Starts as a shared empty array and grows by one slot for each new source, so each lookup
        /// scans every source.
        /// </summary>
        private RealTimeDataItem[] entries = ArrayUtilities<RealTimeDataItem>.Empty;

        protected RealTimeItemBase()
        {
        }

        protected abstract void UpdateState();

        internal RealTimeDataItem this[int index]
        {
            get
            {
                return entries[index];
            }
        }

        internal int EntryCount
        {
            get
            {
                return entries.Length;
            }
        }

        internal int Version
        {
            get
            {
                return version;
            }
        }

        /// <summary>
        /// Sources are matched by reference. An existing entry bumps the version only when its
        /// Update reports a change, while an unknown source is always appended.
        /// </summary>
        internal void AddData( RealTimeDataEntry dataEntry, RealTimeDataSource source )
        {
            for( int i = 0; i < entries.Length; i++ )
            {
                if( object.ReferenceEquals( entries[i].Source, source ) )
                {
                    if( entries[i].Update( dataEntry ) )
                    {
                        version++;
                        NotifyDataChanged();
                    }
                    return;
                }
            }

            Array.Resize( ref entries, entries.Length + 1 );
            entries[entries.Length - 1] = new RealTimeDataItem( dataEntry, source );
            version++;
            NotifyDataChanged();
        }

        internal void Clear()
        {
            entries = ArrayUtilities<RealTimeDataItem>.Empty;
            version++;
            NotifyDataChanged();
        }

        /// <summary>
        /// Returns true only when UpdateState changed the flag, for example when the item was clean
        /// before and UpdateState marked it dirty.
        /// </summary>
        internal bool CheckDirtyChanged()
        {
            bool wasDirty = isDirty;
            UpdateState();
            return isDirty != wasDirty;
        }

        /// <summary>
        /// OnDataChanged runs before the flag is set, so an override still sees the previous dirty
        /// state.
        /// </summary>
        internal void NotifyDataChanged()
        {
            OnDataChanged();
            isDirty = true;
        }

        /// <summary>
        /// OnDirtyCleared fires only on a real change from dirty to clean.
        /// </summary>
        protected void ClearDirty()
        {
            if( isDirty )
            {
                isDirty = false;
                OnDirtyCleared();
            }
        }

        protected void MarkDirty()
        {
            isDirty = true;
        }

        protected virtual void OnDataChanged()
        {
        }

        protected virtual void OnDirtyCleared()
        {
        }
    }
}
