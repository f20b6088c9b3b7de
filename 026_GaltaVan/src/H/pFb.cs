/*
 * Creates data fields over the delta buffers of real-time resource entries. Al chooses zz or pFF
 * by field type, passes each one the definition from Jg and the current zero-entries flag, and TF
 * supplies each entry's DeltaBuffer.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace H
{
    internal sealed class pFb : hY<RealTimeResourceDeltaBufferItem>
    {
        internal pFb(Nb timeRangeSource, bool includeZeroEntries)
            : base(timeRangeSource)
        {
            this.m_includeZeroEntries = includeZeroEntries;
        }

        internal bool T
        {
            get { return m_includeZeroEntries; }
            // Al copies the flag into each new field, so a change only affects fields created
            // afterwards.
            set { m_includeZeroEntries = value; }
        }

        protected override CompressedBuffer<RealTimeResourceDeltaBufferItem> TF(RealTimeDataEntry dataEntry)
        {
            // Throws InvalidCastException for an entry that is not a RealTimeResourceEntry.
            return ((RealTimeResourceEntry)dataEntry).DeltaBuffer;
        }

        public override i.Yh Al(hO dataProvider, N.Cx dataFieldType)
        {
            ND<RealTimeResourceDeltaBufferItem> dataFieldDef = Jg(dataProvider);

            switch (dataFieldType)
            {
                case N.Cx.Q:
                case N.Cx.d:
                    {
                        return new zz(dataFieldType, dataProvider, dataFieldDef, m_includeZeroEntries);
                    }
                case N.Cx.f:
                case N.Cx.OC:
                    {
                        return new pFF(dataFieldType, dataProvider, dataFieldDef, m_includeZeroEntries);
                    }
                // Any other field type is rejected with an ArgumentException.
                default:
                    throw new ArgumentException();
            }
        }

        private bool m_includeZeroEntries;
    }
}
