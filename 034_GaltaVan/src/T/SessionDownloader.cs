using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Service;
using GaltaVan.Util;

namespace T
{
  /// <summary>
  /// Downloads a session stream from the service to the profiler.
  /// </summary>
  internal partial class SessionDownloader : IDisposable
  {
      /// <summary>
      /// Downloads the specified session stream.
      /// </summary>
      public async Task DownloadStreamAsync(StreamProgress streamProgress, IProgressReporter progress)
      {
        progress.CheckCancelled();

        // An existing client is reused. Only a new connection resets the stopwatch and the rate
        // calculator, and adds a zero-time, zero-byte starting point.
        DownloadClient client = this.biy.m;
        if (client == null)
        {
          progress.SetText("Connecting to download service");
          client = await this.biy.d(progress.CancellationToken);

          progress.SetText("Downloading session data");
          this.u.Reset();
          this.X.Reset();
          this.X.AddDelta(0.0, 0.0);
        }

        // The connect call may return null, so this check covers both paths.
        if (client == null)
          throw new InvalidOperationException("Not connected.");

        // An existing buffer means a resumed download. Seeking to i makes new bytes follow the
        // ones already received.
        Stream env = streamProgress.Y;
        if (env != null)
          env.Seek(streamProgress.i, SeekOrigin.Begin);
        else
        {
          env = TemporaryStreams.R();
          streamProgress.Y = env;
        }

        try
        {
          // Written bytes go through the tracking stream, which advances streamProgress.i; i is
          // also the resume offset passed to U.
          Stream destination = new ProgressTrackingStream(this.Q, streamProgress, env, this.X, this.u);
          streamProgress.w = DownloadState.T;
          this.u.Start();
          await client.U(streamProgress.S.Id, destination, streamProgress.i, progress).ConfigureAwait(false);

          this.u.Stop();
          // State changes happen under lock a, so readers of the download state see them
          // atomically.
          lock (this.a)
          {
            this.C.Info("Stream downloaded: " + streamProgress.S);
            streamProgress.w = DownloadState.D;
          }
        }
        catch (Exception ex)
        {
          // The partial buffer is thrown away on failure; the reset below means the next attempt
          // starts from byte 0.
          if (env != null)
            env.Close();

          lock (this.a)
          {
            streamProgress.i = 0;
            streamProgress.Y = null;
            // A cancellation or a communication error is marked G and the original exception is
            // rethrown. Any other failure is marked l and wrapped in a ProfilerException.
            if (ex is OperationCanceledException)
            {
              streamProgress.w = DownloadState.G;
            }
            else if (ExceptionManager.IsRemotingException(ex))
            {
              this.C.Warn(string.Format("Communication error when downloading session stream '{0}'.", streamProgress.S), ex);
              streamProgress.w = DownloadState.G;
            }
            else
            {
              streamProgress.w = DownloadState.l;
              this.C.Error(string.Format("Failed to download session stream '{0}'.", streamProgress.S), ex);
              throw new ProfilerException(string.Format("Failed to download session stream '{0}'.", streamProgress.S.Name));
            }
          }

          throw;
        }
        finally
        {
          // Stop is also called on success; calling it twice does nothing.
          this.u.Stop();
        }
      }

      #region Nested Types

      /// <summary>
      /// A stream that keeps track of the progress of the downloaded stream.
      /// </summary>
      private sealed class ProgressTrackingStream : ForwardingStream
      {
          internal ProgressTrackingStream(DownloadContext context, StreamProgress progress, System.IO.Stream stream, MovingAverageCalculator rateCalculator, Stopwatch stopwatch)
              : base(stream)
          {
              this.context = context;
              this.progress = progress;
              this.rateCalculator = rateCalculator;
              this.stopwatch = stopwatch;
          }

          #region Overrides of Stream

          /// <summary>
          /// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
          /// </summary>
          /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
          /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
          /// <param name="count">The number of bytes to be written to the current stream. </param>
          public override void Write(byte[] buffer, int offset, int count)
          {
              base.Write(buffer, offset, count);
              // Progress is counted before the write completes; with BeginWrite, bytes are counted
              // even if the async write later fails.
              this.rateCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);

              this.progress.i += count;
              this.context.j();
          }

          /// <summary>
          /// Begins an asynchronous write operation. (Consider using the WriteAsync method instead.)
          /// </summary>
          /// <returns>
          /// An IAsyncResult that represents the asynchronous write, which could still be pending.
          /// </returns>
          /// <param name="buffer">The buffer to write data from.</param>
          /// <param name="offset">The byte offset in buffer from which to begin writing.</param>
          /// <param name="count">The maximum number of bytes to write.</param>
          /// <param name="callback">An optional asynchronous callback, to be called when the write is complete.</param>
          /// <param name="state">A user-provided object that distinguishes this particular asynchronous write request from other requests.</param>
          public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
          {
              IAsyncResult asyncResult = base.BeginWrite(buffer, offset, count, callback, state);
              this.rateCalculator.AddDelta(this.stopwatch.Elapsed.TotalSeconds, count);
              this.progress.i += count;
              this.context.j();
              return asyncResult;
          }

          /// <summary>
          /// Writes a byte to the current position in the stream and advances the position within the stream by one byte.
          /// </summary>
          /// <param name="value">The byte to write to the stream. </param>
          public override void WriteByte(byte value)
          {
              // Single-byte writes are refused so that bytes cannot reach the stream without being
              // counted.
              throw new NotSupportedException();
          }

          #endregion

          public override long Seek(long offset, System.IO.SeekOrigin origin)
          {
              return base.Seek(offset, origin);
          }

          private readonly DownloadContext context;

          private readonly StreamProgress progress;

          private readonly MovingAverageCalculator rateCalculator;

          private readonly Stopwatch stopwatch;
      }
      #endregion

  }
}
