/*
 * Represents a file on disk by its path. Other files in the same directory act as its named
 * streams, and the file's own name is the main stream. Reading opens files shared for reading,
 * while the output methods create or truncate the file at filePath with exclusive access. Equality
 * and hashing combine the exact path string with the revision id, and SetRevisionId yields a new
 * DiskFile for the same path. A nested provider hands output stream creation back to the owning
 * file.
 */
using System;
using System.IO;

namespace GaltaVan.Documents
{
    [Serializable]
    public sealed class DiskFile : AbstractFile
    {
        string filePath;

        #region Constructors/static methods

        public DiskFile(string filePath)
        {
            this.filePath = filePath;
        }

        public DiskFile(string filePath, Guid revisionId)
            : base(revisionId)
        {
            this.filePath = filePath;
        }
        #endregion

        public string FilePath
        {
            get { return filePath; }
        }

        #region Name properties and methods

        public override string Name
        {
            get { return Path.GetFileName(filePath); }
        }

        public override string NameWithoutExtension
        {
            get { return Path.GetFileNameWithoutExtension( filePath ); }
        }

        public override string Extension
        {
            get { return Path.GetExtension(filePath); }
        }

        public override string FullName
        {
            get { return filePath; }
        }

        #endregion
        #region Data access methods

        /// <summary>
        /// Resolves the stream name against the directory of filePath, e.g. filePath docs/a.txt
        /// with stream a.idx opens docs/a.idx; FileMode.Open never creates, so a missing file
        /// throws.
        /// </summary>
        public override Stream OpenInputStream(string streamName)
        {
            string directory = Path.GetDirectoryName(filePath);
            string subFilePath = Path.Combine(directory, streamName);
            return new FileStream(subFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public Stream CreateOutputStream(string streamName)
        {
            string directory = Path.GetDirectoryName(filePath);
            Path.Combine(directory, streamName);
            return new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.None keeps other opens out
        /// until the stream is disposed.
        /// </summary>
        public Stream CreateOutputStream()
        {
            return new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        }

        public IOutputStreamProvider GetOutputStreamProvider()
        {
            return new OutputStreamProvider( this );
        }

        /// <summary>
        /// Only the file name, so OpenInputStream() combines it with the directory again and
        /// reopens filePath itself.
        /// </summary>
        public override string MainStreamName
        {
            get { return Path.GetFileName(filePath); }
        }

        /// <summary>
        /// Uses the same directory-plus-name rule as OpenInputStream(string), so both resolve a
        /// stream name to the same path.
        /// </summary>
        public override bool HasStream(string streamName)
        {
            string directory = Path.GetDirectoryName(filePath);
            string subFilePath = Path.Combine(directory, streamName);
            return File.Exists(subFilePath);
        }
        #endregion

        #region Revision data

        public override AbstractFile SetRevisionId(Guid revisionId)
        {
            return new DiskFile(this.filePath, revisionId);
        }

        #endregion

        public override bool Equals(AbstractFile other)
        {
            // Requires an exact type match, and == compares paths ordinally, so paths that differ
            // only in letter case are unequal even where the file system ignores case.
            if (other == null || other.GetType() != GetType())
                return false;

            DiskFile otherDiskFile = (DiskFile)other;
            return filePath == otherDiskFile.filePath && this.RevisionId == otherDiskFile.RevisionId;
        }

        public override int GetHashCode()
        {
            // Built from the same two values Equals compares, so equal files hash alike.
            return base.GetHashCode() + this.filePath.GetHashCode();
        }

        public override string ToString()
        {
            return this.FullName;
        }

        class OutputStreamProvider : IOutputStreamProvider
        {
            DiskFile owner;

            internal OutputStreamProvider(DiskFile owner)
            {
                this.owner = owner;
            }

            #region IOutputStreamProvider Members

            public Stream CreateOutputStream(string streamName)
            {
                return owner.CreateOutputStream(streamName);
            }

            /// <summary>
            /// Commit and OutputFailed take no action for disk output.
            /// </summary>
            public void Commit()
            {
            }

            public void OutputFailed()
            {
            }

            #endregion
        }
    }
}
