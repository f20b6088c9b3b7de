/*
 * Holds the displayed statistics of one real-time type or resource entry as nullable values, where
 * null means no value is currently known. Update copies values from an AggregatedRealTimeEntryData
 * in four groups, each selected by a ChangedFields flag. When reset is requested, it clears every
 * group whose flag is absent, and Reset clears all groups unconditionally. Each setter raises a
 * property change only when the value actually differs. Update calls RaisePropertiesUpdated once
 * at the end if any flag was set or a reset was requested.
 */
using System;


using GaltaVan.Metadata;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    /// <summary>
    /// Base class for combined instance set entries.
    /// </summary>
    /// <remarks>
    /// Supports multiple real-time session per combined entry.
    /// </remarks>
    public abstract class AggregatedRealTimeInstanceSetEntry : AggregatedRealTimeEntry
    {
        #region Fields

        private bool m_collect;
        /// <summary>
        /// Backing fields for the statistic properties; they stay null until Update supplies a
        /// value and return to null on a reset.
        /// </summary>
        private int? liveInstancesCount;
        private long? liveBytesCount;
        private int? totalInstancesCount;
        private long? totalBytesCount;
        private double? allocsPerSec;
        private double? bytesPerSec;
        private int? disposedInstancesCount;
        private int? undisposedInstancesCount;
        private int? finalizedInstancesCount;

        private static readonly object True = true;
        private static readonly object False = false;
        #endregion

        #region Events

        public event EventHandler CollectChanged;

        #endregion


        protected AggregatedRealTimeInstanceSetEntry(bool isCollected)
            : base()
        {
            m_collect = isCollected;
        }

        public bool Collect
        {
            get { return m_collect; }
            set
            {
                // The CollectChanged handlers run before the Collect property change notification.
                // Both are skipped when the value is unchanged, so assigning the same value
                // repeatedly raises nothing.
                if (m_collect != value)
                {
                    m_collect = value;

                    var handler = CollectChanged;
                    if (handler != null)
                        handler(this, EventArgs.Empty);

                    RaisePropertyChanged("Collect");
                }
            }
        }

        /// <summary>
        /// Derived entries set this; the resource entry sets it to true in its constructor.
        /// </summary>
        public bool IsResource { get; protected set; }

        public string Name
        {
            get { return TypeOrResourceName; }
        }

       
        public string NamespaceOrSystem { get; protected set; }
        public string TypeOrResourceName { get; protected set; }

        public int? LiveInstancesCount
        {
            get { return liveInstancesCount; }
            protected set
            {
                // The lifted != on nullable values treats null and a number as different, so going
                // from null to 0, or from 0 back to null, still raises a notification.
                if (liveInstancesCount != value)
                {
                    liveInstancesCount = value;
                    RaisePropertyChanged("LiveInstancesCount");
                }
            }
        }
        public long? LiveBytesCount
        {
            get { return liveBytesCount; }
            protected set
            {
                if (liveBytesCount != value)
                {
                    liveBytesCount = value;
                    RaisePropertyChanged("LiveBytesCount");
                }
            }
        }

        public int? TotalInstancesCount
        {
            get { return totalInstancesCount; }
            protected set
            {
                if (totalInstancesCount != value)
                {
                    totalInstancesCount = value;
                    RaisePropertyChanged("TotalInstancesCount");
                }
            }
        }

        public long? TotalBytesCount
        {
            get { return totalBytesCount; }
            protected set
            {
                if (totalBytesCount != value)
                {
                    totalBytesCount = value;
                    RaisePropertyChanged("TotalBytesCount");
                }
            }
        }

        public double? AllocsPerSec
        {
            get { return allocsPerSec; }
            protected set
            {
                if (allocsPerSec != value)
                {
                    allocsPerSec = value;
                    RaisePropertyChanged("AllocsPerSec");
                }
            }
        }

        public double? BytesPerSec
        {
            get { return bytesPerSec; }
            protected set
            {
                if (bytesPerSec != value)
                {
                    bytesPerSec = value;
                    RaisePropertyChanged("BytesPerSec");
                }
            }
        }

        public int? DisposedInstancesCount
        {
            get { return disposedInstancesCount; }
            protected set
            {
                if (disposedInstancesCount != value)
                {
                    disposedInstancesCount = value;
                    RaisePropertyChanged("DisposedInstancesCount");
                }
            }
        }

        public int? UndisposedInstancesCount
        {
            get { return undisposedInstancesCount; }
            protected set
            {
                if (undisposedInstancesCount != value)
                {
                    undisposedInstancesCount = value;
                    RaisePropertyChanged("UndisposedInstancesCount");
                }
            }
        }

        public int? FinalizedInstancesCount
        {
            get { return finalizedInstancesCount; }
            protected set
            {
                if (finalizedInstancesCount != value)
                {
                    finalizedInstancesCount = value;
                    RaisePropertyChanged("FinalizedInstancesCount");
                }
            }
        }

        /// <summary>
        /// Empty here, so the names stay as they are unless a derived entry overrides this to
        /// refill them from the provider.
        /// </summary>
        protected internal virtual void UpdateName(NameProvider nameProvider)
        {
        }


        /// <summary>
        /// For example, with ChangedFields equal to Allocs only and reset false, only AllocsPerSec
        /// and BytesPerSec change, and the other seven values keep their previous numbers. With
        /// reset true, the totals, GC and full-GC values become null instead.
        /// </summary>
        internal virtual void Update(AggregatedRealTimeEntryData data, bool reset)
        {
            RealTimeFieldFlags flags = data.ChangedFields;

            if ((flags & RealTimeFieldFlags.Delta) != 0)
            {
                TotalInstancesCount = data.TotalInstancesCount;
                TotalBytesCount = data.TotalBytesCount;
            }
            else if (reset)
            {
                TotalInstancesCount = null;
                TotalBytesCount = null;
            }

            if ((flags & RealTimeFieldFlags.Allocs) != 0)
            {
                AllocsPerSec = data.AllocsPerSec;
                BytesPerSec = data.BytesPerSec;
            }
            else if (reset)
            {
                AllocsPerSec = null;
                BytesPerSec = null;
            }

            // DisposedInstancesCount is not part of this group; it is refreshed with the live
            // counts under FullGc.
            if ((flags & RealTimeFieldFlags.Gc) != 0)
            {
                FinalizedInstancesCount = data.FinalizedInstancesCount;
                UndisposedInstancesCount = data.UndisposedInstancesCount;
            }
            else if (reset)
            {
                FinalizedInstancesCount = null;
                UndisposedInstancesCount = null;
            }

            if ((flags & RealTimeFieldFlags.FullGc) != 0)
            {
                LiveInstancesCount = data.LiveInstancesCount;
                LiveBytesCount = data.LiveBytesCount;
                DisposedInstancesCount = data.DisposedInstancesCount;
            }
            else if (reset)
            {
                LiveInstancesCount = null;
                LiveBytesCount = null;
                DisposedInstancesCount = null;
            }


            // An update that carries no changed fields and no reset request leaves every value
            // untouched and raises nothing here.
            if (flags != 0 || reset)
                RaisePropertiesUpdated();
        }

        /// <summary>
        /// Clears the same nine values that Update clears when reset is true and no flag is set. It
        /// does not call RaisePropertiesUpdated, so listeners see only the individual property
        /// changes.
        /// </summary>
        internal virtual void Reset()
        {
            TotalInstancesCount = null;
            TotalBytesCount = null;

            AllocsPerSec = null;
            BytesPerSec = null;

            FinalizedInstancesCount = null;
            UndisposedInstancesCount = null;

            LiveInstancesCount = null;
            LiveBytesCount = null;
            DisposedInstancesCount = null;
        }
    }


}
