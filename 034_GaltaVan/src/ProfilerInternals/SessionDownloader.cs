/*
 * Wraps the download target stream so that each write also updates the transfer statistics. After
 * forwarding the bytes, Write and BeginWrite add the count to the moving average, timestamped with
 * the elapsed seconds of the shared stopwatch. They also add the count to stats.H and call
 * session.m().
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Util;

namespace ProfilerInternals
{
    internal partial class SessionDownloader : IDisposable
    {
        private sealed partial class TimedWriteStream : StreamWrapper
        {
            internal TimedWriteStream(DownloadSession downloadSession, TransferStats transferStats, System.IO.Stream stream, MovingAverageCalculator calculator, Stopwatch timer) : base(stream)
            {
                session = downloadSession;
                stats = transferStats;
                rateCalculator = calculator;
                stopwatch = timer;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);
                // This bookkeeping runs only after the base write returns, so a write that throws
                // is not counted.
                rateCalculator.AddDelta(stopwatch.Elapsed.TotalSeconds, count);
                stats.H += count;
                session.m();
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                IAsyncResult ai = base.BeginWrite(buffer, offset, count, callback, state);
                // Bytes are counted when the asynchronous write starts, not when it completes.
                rateCalculator.AddDelta(stopwatch.Elapsed.TotalSeconds, count);
                stats.H += count;

                session.m();
                return ai;
            }

            public override void WriteByte(byte value)
            {
                // Single-byte writes are refused instead of passing through uncounted.
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return base.Seek(offset, origin);
            }
        }
    }
}
