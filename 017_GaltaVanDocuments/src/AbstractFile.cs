/*
 * Defines the base for a named file that exposes one or more readable streams and carries a
 * revision id. Subclasses supply naming, stream access and typed equality. OpenInputStream() with
 * no argument opens the stream named by MainStreamName. Equals(object) passes its argument on to
 * the typed Equals.
 */
using System;
using System.IO;

namespace GaltaVan.Documents
{
    [Serializable]
    public abstract class AbstractFile
    {
        /// <summary>
        /// Guid.Empty when the parameterless constructor is used; no member here writes it after
        /// construction.
        /// </summary>
        Guid revisionId;

        protected AbstractFile()
        { }

        protected AbstractFile(Guid revisionId)
        {
            this.revisionId = revisionId;
        }

        #region Name properties and methods

        public abstract string Name { get; }
        /// <summary>
        /// Name of file without its extension
        /// </summary>
        public abstract string NameWithoutExtension { get; }
        /// <summary>
        /// Extension of file name
        /// </summary>
        public abstract string Extension { get; }

        public abstract string FullName { get; }

        public abstract bool Equals(AbstractFile other); 

        #endregion
        
        #region Data access methods

        /// <summary>
        /// Opens main stream for reading (usually data file)
        /// </summary>
        public virtual Stream OpenInputStream()
        {
            return OpenInputStream(MainStreamName);
        }

        public abstract Stream OpenInputStream(string streamName);

        public abstract string MainStreamName { get; }
        
        public abstract bool HasStream(string streamName);
        
        #endregion

        #region Revision data

        public Guid RevisionId
        {
            get { return revisionId; }
        }

        /// <summary>
        /// Returns a file carrying the new id rather than changing this one, since RevisionId has
        /// no setter.
        /// </summary>
        public abstract AbstractFile SetRevisionId(Guid revisionId);

        #endregion
        
        public override bool Equals(object obj)
        {
            // A non-AbstractFile argument arrives as null, so each subclass's typed Equals has to
            // accept null.
            return Equals(obj as AbstractFile);
        }

        public override int GetHashCode()
        {
            return this.revisionId.GetHashCode();
        }
    }
}
