/*
 * Represents a file that has only a name and no storage behind it. It has no streams, an empty
 * extension and the default revision id. Document.Commit, Document.SaveAs and DocumentManager.Save
 * refuse it.
 */
using System;
using System.IO;

namespace GaltaVan.Documents
{
    [Serializable]
    public sealed class UnqualifiedFile : AbstractFile
    {
        string name;

        public UnqualifiedFile(string name)
        {
            this.name = name;
        }

        #region Name properties and methods

        public override string Name
        {
            get { return name; }
        }

        public override string NameWithoutExtension
        {
            get { return name; }
        }

        public override string Extension
        {
            // Empty rather than null, so ReadDocument still runs its extension pass first.
            get { return ""; }
        }

        public override string FullName
        {
            get { return name; }
        }

        /// <summary>
        /// Always false, even for the same instance, so DocumentManager's lookup of open documents
        /// never matches it.
        /// </summary>
        public override bool Equals(AbstractFile other)
        {
            return false;
        }

        #endregion

        #region Data access methods
        public override string MainStreamName
        {
            get { throw new InvalidOperationException("No streams are associated with an UnqualifiedFile."); }
        }

        public override Stream OpenInputStream()
        {
            throw new InvalidOperationException("No streams are associated with an UnqualifiedFile.");
        }

        public override Stream OpenInputStream(string streamName)
        {
            throw new InvalidOperationException("No streams are associated with an UnqualifiedFile.");
        }

        public override bool HasStream(string streamName)
        {
            return false;
        }
        #endregion

        #region Revision data

        public override AbstractFile SetRevisionId(Guid revisionId)
        {
            // Only the id it already has, Guid.Empty from the constructor, is accepted, and this
            // instance is returned.
            if (revisionId.Equals(this.RevisionId))
                return this;
            
            throw new InvalidOperationException("No revision id can be assigned to an unqualified files");
        }

        #endregion
    }
}
