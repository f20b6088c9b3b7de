/*
 * Holds the GC figures kept by RealTimeManagedStatistics: generation 0, 1 and 2 collection counts,
 * bytes moved, root and non-null root reference counts, and the object reference count. Each value
 * is nullable, and null means no figure is available. Setters are internal, so only code in this
 * assembly fills the values, and Clear returns all seven to null.
 */
using System;

using System.Linq.Expressions;
using DevExpress.Mvvm;


using DevExpress.Mvvm.POCO;

using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Runtime;
using GaltaVan.NetMemProfiler.ViewModels;


namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    public class GcStatistics
    {
        private Int32? m_nGen0Gcs;

        public Int32? Gen0GcCount
        {
            get { return m_nGen0Gcs; }
            internal set { m_nGen0Gcs = value; }
        }

        private Int32? m_nGen1Gcs;

        public Int32? Gen1GcCount
        {
            get { return m_nGen1Gcs; }
            internal set { m_nGen1Gcs = value; }
        }

        private Int32? m_nGen2Gcs;

        public Int32? Gen2GcCount
        {
            get { return m_nGen2Gcs; }
            internal set { m_nGen2Gcs = value; }
        }

        private Int64? m_bytesMoved;

        public Int64? BytesMoved
        {
            get { return m_bytesMoved; }
            internal set { m_bytesMoved = value; }
        }

        private Int32? m_nRootReferences;

        public Int32? RootReferencesCount
        {
            get { return m_nRootReferences; }
            internal set { m_nRootReferences = value; }
        }

        private Int32? m_nNonNullRootReferences;

        public Int32? NonNullRootReferencesCount
        {
            get { return m_nNonNullRootReferences; }
            internal set { m_nNonNullRootReferences = value; }
        }

        private Int32? m_nObjectReferences;

        public Int32? ObjectReferencesCount
        {
            get { return m_nObjectReferences; }
            internal set { m_nObjectReferences = value; }
        }

        /// <summary>
        /// Returning to null matters because RealTimeManagedStatistics fills each field with ??, so
        /// it only writes fields that are still null.
        /// </summary>
        public void Clear()
        {
            this.m_nGen0Gcs = null;
            this.m_nGen1Gcs = null;
            this.m_nGen2Gcs = null;
            this.m_bytesMoved = null;
            this.m_nRootReferences = null;
            this.m_nNonNullRootReferences = null;
            this.m_nObjectReferences = null;
        }
    }
}
