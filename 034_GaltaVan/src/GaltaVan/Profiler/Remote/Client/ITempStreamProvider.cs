using System.IO;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Gives the data streams of a session by stream type: several instances of a type where
    /// SupportsMultipleEntries, and, where CanWrite, the members that create, replace and delete
    /// them. The streams of a downloaded session (SessionStreamProvider) are read only.
    /// </summary>
    internal abstract class ITempStreamProvider
    {
        public abstract bool SupportsMultipleEntries { get; }

        public abstract bool CanWrite { get; }

        /// <summary>
        /// The total size of the streams of the type; null when it isn't known.
        /// </summary>
        public abstract long? GetStreamSize(string streamType);

        public abstract int GetStreamCount(string streamType);

        /// <summary>
        /// The instance (counted from 0) of the streams of the type; null when there is none.
        /// </summary>
        public abstract Stream GetDataStream(string streamType, int instance);

        /// <summary>
        /// A copy of the only stream of the type that the caller owns; null when there is none.
        /// </summary>
        public abstract Stream GetDataStreamLocal(string streamType);

        public abstract bool ContainsStream(string streamType);

        public abstract Stream CreateEmptyDataStream(string streamType);

        public abstract void DeleteDataStream(string streamType, DataStreamOptions options);

        public abstract void DeleteDataStream(string streamType, CompressionLevel compressionLevel, StreamEncryption encryption);

        public abstract void DeleteDataStream(string streamType, CompressionLevel compressionLevel);

        public abstract void DeleteDataStream(string streamType, Stream firstTemporaryStream);

        public abstract void DeleteDataStreams(string streamType, StreamDeleteMode deleteMode);

        public abstract void DeleteDataStreams(string streamType);

        public abstract void ReplaceDataStream(string streamType, Stream stream);

        public abstract void FlushDataStream(string streamType);

        public abstract void CloseWorkingStreams();

        public abstract void MoveToLast(ITempStreamProvider newProvider, string streamName, string compressionMethod);
    }
}
