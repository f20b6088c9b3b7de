/*
 * Carries the file a document event refers to, fixed at construction.
 */
using System;

namespace GaltaVan.Documents
{
    [Serializable]
    public class DocumentFileEventArgs : EventArgs
    {
        AbstractFile file;

        public DocumentFileEventArgs(AbstractFile file)
        {
            this.file = file;
        }

        public AbstractFile File
        {
            get { return file; }
        }
    }
}
