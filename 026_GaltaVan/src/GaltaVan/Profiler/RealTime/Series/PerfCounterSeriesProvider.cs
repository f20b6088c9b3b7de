/*
 * Builds real-time series for performance counter buffers and keeps their expanded views in step
 * with the source data. Each compressed buffer has at most one live expanded buffer, found through
 * a list of weak references, so an expanded buffer can be collected once nothing else holds it.
 * Update and GetExpandedBuffer both prune collected entries. CreateSeries chooses the series type
 * from the buffer's runtime type and reuses a cached series that wraps the same expanded buffer.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.RealTime.PerfCounters;

namespace GaltaVan.Profiler.RealTime.Series
{
    class PerfCounterSeriesProvider
    {
        private readonly PerfCountersRealTimeData realTimeData;
        private readonly RealTimeSeriesCache cache;
        /// <summary>
        /// Weak references keep this list from holding expanded buffers alive on its own.
        /// </summary>
        private readonly List<WeakReference<ExpandedBufferBase>> expandedBuffers = new List<WeakReference<ExpandedBufferBase>>();

        public PerfCounterSeriesProvider( PerfCountersRealTimeData realTimeData )
        {
            this.cache = new RealTimeSeriesCache();
            this.realTimeData = realTimeData;
        }

        internal void Update()
        {
            // The read lock on the counter data is held while every expansion runs, so the source
            // buffers stay consistent during the pass.
            using( this.realTimeData.EnterRead() )
            {
                // Update expanded buffers
                for( int i = this.expandedBuffers.Count - 1; i >= 0; i-- )
                {
                    // Walking from the end lets RemoveAt drop a collected entry without shifting
                    // the entries still to be visited.
                    if( this.expandedBuffers[i].TryGetTarget( out ExpandedBufferBase b ) )
                    {
                        b.UpdateExpansion();
                    }
                    else
                    {
                        this.expandedBuffers.RemoveAt( i );
                    }
                }
            }
        }

        internal TimedExpandedBuffer<TY> GetExpandedBuffer<TY>( CompressedBuffer<TY> compressedBuffer ) where TY : IEquatable<TY>
        {
            // Search backwards such that we remove/prune obsolete WeakReferences
            // as we go along.
            for( int i = expandedBuffers.Count - 1; i >= 0; i-- )
            {
                if( expandedBuffers[i].TryGetTarget( out ExpandedBufferBase b ) )
                {
                    // A match needs the same sample type and the very same compressed buffer
                    // instance; a buffer of another TY is skipped, even if it wraps the same
                    // instance.
                    if( b is TimedExpandedBuffer<TY> te && te.ExpandedBuffer.CompressedBuffer == compressedBuffer )
                        return te;
                }
                else
                {
                    this.expandedBuffers.RemoveAt( i );
                }
            }

            // On a miss, a new expansion is created over the compressed buffer and shares the
            // data's report times; it is registered weakly before being returned.
            var expandedBuffer = new TimedExpandedBuffer<TY>( new ExpandedBuffer<TY>( compressedBuffer, null, allowRemove: false ),
                realTimeData.ReportTimes );

            this.expandedBuffers.Add( new WeakReference<ExpandedBufferBase>( expandedBuffer ) );
            return expandedBuffer;
        }

        internal RealTimeSeries CreateSeries( IPerfCounterBuffer buffer )
        {
            if( buffer is PerfCounterBuffer perfCounterBuffer )
            {
                // Type inference gives double here and OperationValue in the next branch, which
                // matches the two series classes.
                var expandedBuffer = GetExpandedBuffer( perfCounterBuffer );
                // The cache is searched by identity of the expanded buffer, and a new series with
                // a fresh source lock over the counter data is created only when none matches.
                return cache.LookupBuffer<PerfCounterSeries>( s => s.TimedExpandedBuffer == expandedBuffer, () => new PerfCounterSeries( expandedBuffer, new RealTimeSourceSeriesLock( realTimeData ) ) );
            }
            else if( buffer is PerfCounterOperationBuffer opBuffer )
            {
                var expandedBuffer = GetExpandedBuffer( opBuffer );
                return cache.LookupBuffer<PerfCounterOpSeries>( s => s.TimedExpandedBuffer == expandedBuffer, () => new PerfCounterOpSeries( expandedBuffer, new RealTimeSourceSeriesLock( realTimeData ) ) );
            }
            else
            {
                // Any other IPerfCounterBuffer implementation is rejected.
                throw new ArgumentException( "Invalid buffer type" );
            }
        }
    }
}
