/*
 * Wraps the download target stream so each write also feeds a moving speed average, adds its byte
 * count to a shared counter and notifies the progress object.
 */
using GaltaVan.Util;
using System;
using System.Diagnostics;
using System.IO;

namespace Streams
{
    partial class SessionDownloader : IDisposable
    {
        private sealed class ProgressStream : DelegatingStream
        {
            private DownloadProgress m_Progress;
            private DownloadCounter m_Counter;
            private MovingAverageCalculator m_SpeedCalculator;
            private Stopwatch m_Stopwatch;

            internal ProgressStream(DownloadProgress a_Progress, DownloadCounter a_StreamData, Stream a_Stream, MovingAverageCalculator a_SpeedCalculator, Stopwatch a_Stopwatch) : base(a_Stream)
            {
                m_Progress = a_Progress;
                m_Counter = a_StreamData;
                m_SpeedCalculator = a_SpeedCalculator;
                m_Stopwatch = a_Stopwatch;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // The base write runs first, so a write that throws adds nothing to the speed
                // sample or the counter; each sample is timed by the shared stopwatch's elapsed
                // seconds.
                base.Write(buffer, offset, count);
                m_SpeedCalculator.AddDelta(m_Stopwatch.Elapsed.TotalSeconds, count); 

                m_Counter.D += count;
                m_Progress.G();
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                // Counts the bytes when the asynchronous write starts, not when EndWrite completes
                // it.
                IAsyncResult result = base.BeginWrite(buffer, offset, count, callback, state);
                m_SpeedCalculator.AddDelta(m_Stopwatch.Elapsed.TotalSeconds, count);

                m_Counter.D += count;
                m_Progress.G();

                return result;
            }

            public override void WriteByte(byte value)
            {
                // Single-byte writes are refused, so only the counted buffer paths accept data.
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return base.Seek(offset, origin);
            }
        }
    }
}
