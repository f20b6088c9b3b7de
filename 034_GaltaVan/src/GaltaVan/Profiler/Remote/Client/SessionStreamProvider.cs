/*
 * Gives read-only access to session streams that a SessionSyncDownloader has downloaded, each one
 * described by a SessionStreamInfo in the collection passed to the constructor. Size, count and
 * presence queries are answered from that collection alone, by matching Name against the requested
 * stream type. To read a stream, the provider looks up the matching info and asks the downloader
 * for the downloaded stream with that Id. It then opens that stream as a zip archive and returns
 * the entry whose name equals the stream type, either as a direct reader or copied into a
 * temporary file. Every write, delete, replace, flush, close and move member throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace GaltaVan.Profiler.Remote.Client
{
    // Class for reading the downloaded session streams
    internal class SessionStreamProvider : ITempStreamProvider
    {
        /// <summary>
        /// Owns the downloaded streams; this provider only asks it for them by stream Id and never
        /// disposes them.
        /// </summary>
        private readonly SessionSyncDownloader downloader;
        /// <summary>
        /// Several infos may share a Name, which is why sizes and counts below are aggregated over
        /// all matches.
        /// </summary>
        private readonly ICollection<SessionStreamInfo> availableStreams;

        internal SessionStreamProvider(SessionSyncDownloader downloader, ICollection<SessionStreamInfo> files)
        {
            this.downloader = downloader;
            this.availableStreams = files;
        }

        public override bool SupportsMultipleEntries
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// Adds up StreamSize over every info whose Name equals streamType. For example, two
        /// entries of 100 and 250 give 350. A type with no entries gives 0, never null.
        /// </summary>
        public override long? GetStreamSize(string streamType)
        {
            return this.availableStreams.Sum(s =>
            {
                if (s.Name == streamType)
                    return s.StreamSize;
                else
                    return 0L;
            });
        }

        /// <summary>
        /// Valid instance values for GetDataStream run from 0 to this count minus one.
        /// </summary>
        public override int GetStreamCount(string streamType)
        {
            return this.availableStreams.Count(s => s.Name == streamType);
        }

        /// <summary>
        /// Returns null when no info matches or when the downloader no longer holds a downloaded
        /// stream for that info's Id.
        /// </summary>
        public override Stream GetDataStream(string streamType, int instance)
        {
            SessionStreamInfo file = this.QueryStreamsInfo(streamType, instance);

            if (file != null)
            {
                Stream sessionStream = this.downloader.GetDownloadedStream(file.Id);
                if (sessionStream != null)
                {
                    // The downloaded stream holds a zip archive whose entries are named after
                    // stream types, so the requested type doubles as the entry name.
                    ZipFile zipFile = ZipFile.Read(sessionStream);
                    return zipFile[streamType].OpenReader();
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike GetDataStream, this hands the caller a separate copy in a temp file rather than a
        /// reader over the downloader's own stream.
        /// </summary>
        public override Stream GetDataStreamLocal(string streamType)
        {
            // An instance of -1 selects the SingleOrDefault path, so more than one info with this
            // Name makes this call throw InvalidOperationException.
            SessionStreamInfo file = this.QueryStreamsInfo(streamType, -1);
            if (file != null)
            {
                Stream stream = this.downloader.GetDownloadedStream(file.Id);
                if (stream != null)
                {
                    ZipFile zipFile = ZipFile.Read(stream);
                    ZipEntry entry = zipFile[streamType];
                    if (entry != null)
                    {
                        // The temp file is opened with DeleteOnClose, so disposing the returned
                        // stream also removes the file; the caller owns the returned stream.
                        Stream tempStream = new FileStream(
                       Path.GetTempPath() + Path.GetRandomFileName(), FileMode.CreateNew,
                       FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                        
                        // If extraction fails, disposing the temp stream deletes its file before
                        // the exception is rethrown.
                        try
                        {
                            entry.Extract(tempStream);
                            // Rewinds so that the caller reads from the first extracted byte.
                            tempStream.Seek(0, SeekOrigin.Begin);
                        }
                        catch
                        {
                            tempStream.Dispose();
                            throw;
                        }
                        return tempStream;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// A negative instance requires at most one info with this Name. Otherwise infos are
        /// ordered by SyncChangeCount and indexed, so instance 0 is the lowest count and an index
        /// past the end gives null. For example, counts 7, 3 and 5 make instance 1 the entry with
        /// count 5.
        /// </summary>
        private SessionStreamInfo QueryStreamsInfo(string streamType, int instance)
        {
            if (instance < 0)
            {
                return this.availableStreams.SingleOrDefault(s => s.Name == streamType);
            }
            else
            {
                return this.availableStreams
                    .Where(s => s.Name == streamType)
                    .OrderBy(s => s.SyncChangeCount)
                    .ElementAtOrDefault(instance);
            }
        }

        public override Stream CreateEmptyDataStream(string streamType)
        {
            throw new NotSupportedException();
        }

        public override void DeleteDataStream(string streamType, DataStreamOptions options)
        {
            throw new NotSupportedException();
        }

        public override void DeleteDataStream(string streamType, CompressionLevel compressionLevel, StreamEncryption encryption)
        {
            throw new NotSupportedException();
        }

        public override void DeleteDataStream(string streamType, CompressionLevel compressionLevel)
        {
            throw new NotSupportedException();
        }

        public override void DeleteDataStream(string streamType, Stream firstTemporaryStream)
        {
            throw new NotSupportedException();
        }

        public override void DeleteDataStreams(string streamType, StreamDeleteMode deleteMode)
        {
            throw new NotSupportedException();
        }

        public override void ReplaceDataStream(string streamType, Stream stream)
        {
            throw new NotSupportedException();
        }

        public override void CloseWorkingStreams()
        {
            throw new NotSupportedException();
        }

        public override void DeleteDataStreams(string streamType)
        {
            throw new NotSupportedException();
        }

        public override void FlushDataStream(string streamType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true at the first info whose Name matches; the check only consults the
        /// collection and does not ask the downloader.
        /// </summary>
        public override bool ContainsStream(string streamType)
        {
            foreach (SessionStreamInfo stream in this.availableStreams)
            {
                if (stream.Name == streamType)
                {
                    return true;
                }
            }

            return false;
        }

        public override void MoveToLast(ITempStreamProvider newProvider, string streamName, string compressionMethod)
        {
            throw new NotSupportedException();
        }
    }
}
