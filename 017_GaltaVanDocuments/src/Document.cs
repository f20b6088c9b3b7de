/*
 * Provides the base for documents bound to a file, a writer and, once written, a
 * SourceFileInterface describing where the saved data lives. Commit hands the document to the
 * current writer and stores the SourceFileInterface it returns. MoveTo and SaveAs first retarget
 * the file and then commit; MoveTo also deletes the old source when the destination differs. Dirty
 * state, discarding and an owner count are tracked here, and changes in the owner count are
 * reported to DocumentManager under its SyncRoot lock. FileChanged and DocumentDirtied are raised
 * through DocumentFileEventDispatcher instances.
 */
using System;
using System.IO;

using GaltaVan.Util;

namespace GaltaVan.Documents
{
    #region DocumentEventHandler
    public delegate void DocumentEventHandler(object source, DocumentEventArgs e);
    #endregion

    #region DocumentFileEventHandler
    public delegate void DocumentFileEventHandler( object source, DocumentFileEventArgs e );
    #endregion
    
    public abstract class Document : IDocument
    {
        protected AbstractFile file;
        protected SourceFileInterface sourceFileInterface;
        /// <summary>
        /// Number of holders; DocumentManager is told only when the count moves between zero and
        /// one.
        /// </summary>
        private int ownerCount;
        private IDocumentWriter currentWriter;
        private bool isDiscarded;
        private bool isDirty;
        private bool m_isModified;
        string wantedExtension = "";

        #region DocumentFileEventHandler

        private DocumentFileEventDispatcher fileChanged = new DocumentFileEventDispatcher();
        private DocumentFileEventDispatcher documentDirtied = new DocumentFileEventDispatcher();

        #region Event Handling Properties

        public DocumentFileEventHandlerCollection FileChanged 
        {
            get { return fileChanged.Collection; }
        }

        public DocumentFileEventHandlerCollection DocumentDirtied 
        {
            get { return documentDirtied.Collection; }
        }

        #endregion


        #endregion
        
		protected Document(AbstractFile file, SourceFileInterface sourceFileInterface, IDocumentWriter defaultWriter, bool isDirty)
		{
			this.file = file;
            this.sourceFileInterface = sourceFileInterface;
            this.currentWriter = defaultWriter;
            // IsCommitted reads the sourceFileInterface set on the line above, so a document
            // created without one is always dirty, whatever the argument says.
            this.isDirty = IsCommitted ? isDirty : true;
		}

        protected Document(AbstractFile file, IDocumentWriter defaultWriter)
        {
            this.file = file;
            this.currentWriter = defaultWriter;
            // No SourceFileInterface exists yet, so this document starts uncommitted and dirty.
            this.isDirty = true;
        }

        protected virtual void OnFileChanged(DocumentFileEventArgs e)
        {
            fileChanged.Invoke(this, e);
        }

		protected virtual AbstractFile ValidateFile(AbstractFile file, bool fileIsCopy)
		{
			// this method may be redefined in descendants to alter assigned file or
			// even to return a new file (it's useful when we want to create missing
			// supplementary files which are based on new file)
			return file;
        }

        public virtual AbstractFile File
        {
            get { return file; }
        }

        #region MoveTo, SaveAs

        public virtual void MoveTo(AbstractFile destFile, IDocumentWriter writer)
        {
            // Captured before Commit because Commit replaces sourceFileInterface with the one the
            // writer returns, and Delete must act on the old source.
            SourceFileInterface sfi = this.SourceFileInterface;
            if (sfi == null)
            {
                throw new InvalidOperationException("Cannot move documents without a SourceFileInterface");
            }

            AbstractFile currentFile = this.File;
            // From here on File is the destination, even if Commit below throws.
            file = ValidateFile(destFile, false);

            if(writer != null)
                this.currentWriter = writer;

            Commit();

            // The old source is deleted only when the destination differs, so moving a file onto
            // itself keeps its data.
            if (!destFile.Equals(currentFile))
                sfi.Delete();

            OnFileChanged( new DocumentFileEventArgs( File ) );
        }

        public virtual void SaveAs(AbstractFile destFile, IDocumentWriter writer)
        {
            // An unqualified file has no streams to write, so it is refused before any state
            // changes.
            if (destFile == null || destFile is UnqualifiedFile)
            {
                throw new ArgumentException("Invalid file supplied to destFile");
            }
            
            // Do not delete any old files
            file = ValidateFile(destFile, true);
            
            if(writer != null)
                this.currentWriter = writer;

            this.Commit();

            // The event carries destFile as passed, not the file ValidateFile may have returned in
            // its place.
            DocumentFileEventArgs e = new DocumentFileEventArgs( destFile );
            OnFileChanged( e );
        }

        #endregion

        public virtual bool HasQualifiedFile
        {
            get { return !(file is UnqualifiedFile); }
        }

        public virtual string Name
        {
            get { return file.Name; }
        }

        public virtual string NameWithoutExtension
        {
            get { return file.NameWithoutExtension; }
        }

        protected string WantedExtension
        {
            get
            {
                return wantedExtension;
            }
            set
            {
                wantedExtension = value;
            }
        }

        #region IsDirty/SetIsDirty/IsModified

        public virtual bool IsDirty
        {
            get { return isDirty; }
        }

        public bool IsModified
        {
            get { return m_isModified; }
        }

        protected virtual void SetIsDirty(bool value)
        {
            // DocumentDirtied fires only on a clean-to-dirty change; clearing the flag or setting
            // it twice raises nothing.
            bool changed = (isDirty != value);
            isDirty = value;
            m_isModified = value;

            if (isDirty)
            {
                if (changed)
                    documentDirtied.Invoke(this, new DocumentFileEventArgs(File));
            }
        }

        #endregion

        #region Commit

        public virtual void Commit()
        {
            if (!(file is UnqualifiedFile) && currentWriter != null)
            {
                // The writer returns the SourceFileInterface for the written location, which a
                // later MoveTo deletes from and CanSaveDocument checks against.
                this.sourceFileInterface = currentWriter.WriteDocument(this);

                this.isDirty = false;
                this.m_isModified = false;
            }
            else if (file is UnqualifiedFile)
            {
                // The unqualified check runs before the writer check, so a document lacking both
                // reports the missing file.
                throw new IOException("Document does not have a qualified file!");
            }
            else if (currentWriter == null)
            {
                throw new IOException("No writer associated with the document, can't write!");
            }
        }

        #endregion

        #region SourceFileInterface

        public bool IsCommitted
        {
            get { return sourceFileInterface != null; }
        }

        #endregion

        #region Revert

        /// <summary>
        /// Base documents cannot revert, and Revert does nothing unless overridden.
        /// </summary>
        public virtual bool CanRevert
        {
            get { return false; }
        }

        public virtual void Revert()
        {
            
        }

        #endregion

        #region Discarded

        public virtual bool IsDiscarded
        {
            get { return isDiscarded; }
        }

        /// <summary>
        /// Discarded documents are skipped by DocumentManager.Documents and by ReadDocument's
        /// lookup of open documents.
        /// </summary>
        public virtual void Discard()
        {
            this.isDiscarded = true;
        }

        public IDocumentWriter Writer
        {
            get { return currentWriter; }
            set { currentWriter = value; }
        }

        #endregion

        #region ISourceFileInterface Members
        public SourceFileInterface SourceFileInterface
        {
            get { return sourceFileInterface; }
        }

        #endregion

        #region Usage (ownership) count

        public virtual void AddDocumentOwner()
        {
            // Locking the manager's root keeps count changes and the manager's list update
            // together; Monitor locks are re-entrant, so DocumentOwnersChanged can take the same
            // lock.
            lock (DocumentManager.SyncRoot)
            {
                ownerCount++;

                if (ownerCount == 1)
                    DocumentManager.DocumentOwnersChanged(this);
            }
        }

        public virtual void RemoveDocumentOwner()
        {
            lock (DocumentManager.SyncRoot)
            {
                // A remove without a matching add throws instead of letting the count go negative.
                if (ownerCount == 0)
                {
                    throw new InvalidOperationException("Reference count mismatch.");
                }

                ownerCount--;

                if (ownerCount == 0)
                    DocumentManager.DocumentOwnersChanged(this);
            }
        }

        public virtual bool HasOwner
        {
            get { return ownerCount > 0; }
        }

        public virtual bool IsLastOwner
        {
            get { return ownerCount == 1; }
        }

        #endregion
    }
}
