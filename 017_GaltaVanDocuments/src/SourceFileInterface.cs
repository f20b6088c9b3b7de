/*
 * Implements a document writer that saves by copying the raw streams of an existing source file to
 * the document's current file. WriteDocument accepts only the document whose SourceFileInterface
 * is this instance. It copies each stream named by GetStreamNames and returns a new interface for
 * the destination, built by the subclass's Create. Subclasses supply output stream creation, that
 * construction and deletion of the source.
 */
using System;
using System.IO;

namespace GaltaVan.Documents
{
    public abstract class SourceFileInterface : IDocumentWriter
    {
        private AbstractFile sourceFile;
        private string extension;
        private string filesDescription;

        protected abstract Stream CreateOutputStream(AbstractFile destFile, string streamName);

        protected abstract SourceFileInterface Create(AbstractFile destFile);

        public abstract void Delete();

        protected SourceFileInterface(AbstractFile sourceFile, string extension, string filesDescription)
        {
            if (sourceFile == null)
            {
                // A null source is refused, so SourceFile is never null afterwards.
                throw new ArgumentNullException("sourceFile cannot be null in a SourceFileInterface.");
            }
            
            this.sourceFile = sourceFile;
            this.extension = extension;
            this.filesDescription = filesDescription;
        }

        public AbstractFile SourceFile
        {
            get { return sourceFile; }
        }

        /// <summary>
        /// By default only the main stream is copied; overrides can list more.
        /// </summary>
        protected virtual string[] GetStreamNames()
        {
            string[] names = new string[1];
            names[0] = sourceFile.MainStreamName;
            return names;
        }

        protected virtual Stream OpenInputStream(string streamName)
        {
            return sourceFile.OpenInputStream(streamName);
        }


        #region MoveTo, SaveAs

        public SourceFileInterface WriteDocument(IDocument document)
        {
            if (document.SourceFileInterface != this)
            {
                throw new InvalidOperationException("Cannot save document without matching SourceFileInterface.");
            }

            // The destination is the document's File, which MoveTo and SaveAs set before
            // committing.
            AbstractFile destFile = document.File;

            string[] streams = GetStreamNames();

            foreach (string inputStreamName in streams)
            {
                using (Stream inputStream = OpenInputStream(inputStreamName))
                using (Stream outputStream = CreateOutputStream(destFile, inputStreamName))
                {

                const int blockSize = 64 * 1024;
                byte[] block = new byte[blockSize];

                int bytesRead;

                // Read may return fewer bytes than requested, so the loop ends only at 0; a 150 KB
                // stream is copied as 64, 64 and 22 KB blocks.
                do
                {
                    bytesRead = inputStream.Read(block, 0, block.Length);
                    if (bytesRead > 0)
                        outputStream.Write(block, 0, bytesRead);
                } while (bytesRead > 0);
                }
            }

            return Create(destFile);
        }
        #endregion

        public string Extension
        {
            get { return extension; }
        }

        public string FilesDescription
        {
            get { return filesDescription; }
        }

        public bool CanSaveDocument(IDocument document)
        {
            // The copy takes bytes only from the source file, never from the document, so a dirty
            // document is refused.
            return (document.SourceFileInterface == this && !document.IsDirty);
        }
    }
}
