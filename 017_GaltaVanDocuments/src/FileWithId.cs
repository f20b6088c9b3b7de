using System;

namespace GaltaVan.Documents
{
    /// <summary>
    /// A file that also has an id. Uniquely identifies the file among other files
    /// and is constant across revisions.
    /// </summary>
    [Serializable]
    public abstract class FileWithId : AbstractFile
    {
        protected FileWithId()
        { }

        protected FileWithId(Guid revisionId)
            : base(revisionId)
        { }
 
        #region FileId
        public abstract Guid FileId { get; }
        
        #region SetFileId

        /// <summary>
        /// Returns a FileWithId carrying the given id.
        /// </summary>
        public abstract FileWithId SetFileId(Guid fileId); 

        #endregion

        #endregion
    }
}
