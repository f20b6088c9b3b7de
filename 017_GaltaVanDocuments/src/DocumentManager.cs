/*
 * Keeps process-wide static registries of document readers and writers, plus a list of open
 * documents held by weak reference, so the list alone keeps none of them alive. ReadDocument first
 * returns a matching open document; otherwise it tries registered readers by file extension and
 * then all readers. AddDocument registers new documents and raises DocumentAdded.
 * DocumentOwnersChanged, called from Document's owner counting, drops dirty documents that have
 * lost their last owner and raises DocumentChanged. Filter strings for file dialogs are built from
 * the readers' descriptions and extensions, and access to the document list is guarded by
 * SyncRoot.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using GaltaVan.Util;

namespace GaltaVan.Documents
{
    public sealed class DocumentManager
    {
        /// <summary>
        /// Readers and writers are kept in registration order, which is the order ReadDocument and
        /// GetWritersFor consult them.
        /// </summary>
        static ArrayList documentReaders = new ArrayList();
        static ArrayList documentWriters = new ArrayList();
        static object syncRoot = new object();
        /// <summary>
        /// Holds WeakReference entries; a null Target means the document was collected, and
        /// AddDocument prunes those entries.
        /// </summary>
        static ArrayList documents = new ArrayList();
        private static DocumentEventDispatcher documentChanged = new DocumentEventDispatcher();

        static EventHandler documentAdded;

        /// <summary>
        /// Casts the stored entry; RegisterReader only adds objects that passed the IDocumentReader
        /// cast.
        /// </summary>
        private static IDocumentReader readerAt(int index)
        {
            return (IDocumentReader)documentReaders[index];
        }

        private static IDocumentWriter writerAt(int index)
        {
            return (IDocumentWriter)documentWriters[index];
        }

        #region Public Events

        /// <summary>
        /// Adds and removes with a compare-exchange loop instead of a lock. If another thread
        /// changed documentAdded between the read and the exchange, the returned value differs from
        /// oldHandler and the combine is retried on the new value.
        /// </summary>
        public static event EventHandler DocumentAdded
        {
            add
            {
                EventHandler handler = documentAdded;
                EventHandler oldHandler;
                do
                {
                    oldHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref documentAdded, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
            remove
            {
                EventHandler handler = documentAdded;
                EventHandler oldHandler;
                do
                {
                    oldHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref documentAdded, newHandler, oldHandler);
                }
                while (handler != oldHandler);
            }
        }

        public static DocumentEventHandlerCollection DocumentChanged
        {
            get
            {
                return documentChanged.Collection;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Shared lock for the document list; Document's owner counting also locks it.
        /// </summary>
        public static object SyncRoot
        {
            get
            {
                return syncRoot;
            }
        }

        #endregion

        #region Document readers/writers

        public static void RegisterReader(Type readerType)
        {
            try
            {
                // Requires a public parameterless constructor; a missing one (GetConstructor
                // returns null) or a type that is not an IDocumentReader surfaces as an
                // ArgumentException wrapping the cause.
                IDocumentReader reader = (IDocumentReader)readerType.GetConstructor(Type.EmptyTypes).Invoke(null);
                DocumentManager.documentReaders.Add(reader);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Failed to register reader", "readerType", ex);
            }
        }

        public static void RegisterWriter(Type writerType)
        {
            try
            {
                // Same rules as RegisterReader, applied to IDocumentWriter.
                IDocumentWriter writer = (IDocumentWriter)writerType.GetConstructor(Type.EmptyTypes).Invoke(null);
                DocumentManager.documentWriters.Add(writer);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Failed to register writer.", "writerType", ex);
            }
        }

        #endregion

        #region Public Methods

        public static IDocument[] Documents
        {
            get
            {
                // Returns a snapshot of the documents that are alive and not discarded at the time
                // of the call; collected entries are skipped but left in the list.
                lock (syncRoot)
                {
                    ArrayList tmpDocuments = new ArrayList();
                    for (int i = 0; i < documents.Count; i++)
                    {
                        IDocument document = (IDocument)((WeakReference)documents[i]).Target;
                        if ((document != null) && !document.IsDiscarded) tmpDocuments.Add(document);
                    }

                    IDocument[] tmpDocuments2 = new IDocument[tmpDocuments.Count];
                    tmpDocuments.CopyTo(tmpDocuments2);

                    return tmpDocuments2;
                }
            }
        }

        /// <summary>
        /// Extracts semicolon-separated extensions from a string and separates them
        /// into a string array
        /// </summary>
        private static string[] ExtractExtensions(string extensions)
        {
            // The first pass counts fields so the array can be sized exactly; a trailing semicolon
            // adds no empty entry.
            int count = 0;
            int pos = 0;
            // Count the number of extensions
            do
            {
                pos = extensions.IndexOf(';', pos);

                if (pos < 0)
                    pos = extensions.Length; // Avoid loop
                else
                    pos++;
                count++;
            } while (pos < extensions.Length);

            string[] extensionArray = new string[count];

            pos = 0;
            int arraypos = 0;

            // The second pass copies each field, e.g. "txt;log" gives ["txt", "log"], "txt;" gives
            // ["txt"], and an empty string gives one empty entry.
            do
            {
                int endPos = extensions.IndexOf(';', pos);
                if (endPos < 0)
                    endPos = extensions.Length;

                extensionArray[arraypos++] = extensions.Substring(pos, endPos - pos);
                pos = endPos + 1;
            } while (pos < extensions.Length);

            return extensionArray;
        }

        private static bool IsTypeOk(Type type, Type[] documentTypes)
        {
            // A null type list means no filter, so every reader type passes.
            if (documentTypes == null) return true;

            for (int i = 0; i < documentTypes.Length; i++)
            {
                if (documentTypes[i] == type) return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a file-dialog filter from pairs of display text and patterns joined by '|'.
        /// filterDescriptions needs at least as many entries as filterExtensions, and extensions
        /// are given without "*.".
        /// </summary>
        public static string GetFilterString(string[] filterDescriptions, string[] filterExtensions, bool includeExtensionInDescription)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < filterExtensions.Length; i++)
			{
				// Separators go only between entries, so the result has no leading or trailing
				// '|'.
				if (sb.Length > 0) sb.Append('|');
                string[] extensions = ExtractExtensions(filterExtensions[i]);
                sb.Append(filterDescriptions[i]);

                // For description Text and extensions "txt;log", the entry is
                // Text(*.txt;*.log)|*.txt;*.log when the flag is true and Text|*.txt;*.log when it
                // is false.
                if (includeExtensionInDescription)
                {
                    sb.Append('(');
                    for (int j = 0; j < extensions.Length; j++)
                    {
                        if (j > 0)
                            sb.Append(";");

                        sb.Append("*.");
                        sb.Append(extensions[j]);
                    }

                    sb.Append(')');
                }
				
                sb.Append('|');
                for (int j = 0; j < extensions.Length; j++)
                {
                    if (j > 0) sb.Append(';');
                    sb.Append("*." + extensions[j]);
                }
            }

            return sb.ToString();
		}

		/// <summary>
		/// Concatenates the filter entries of every reader whose DocumentType passes IsTypeOk, in
		/// registration order.
		/// </summary>
		public static string GetReaderFilterString(Type[] documentTypes, bool addAllFiles, bool includeExtensionInDescription)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < documentReaders.Count; i++)
			{
                if (IsTypeOk(readerAt(i).DocumentType, documentTypes))
                {
                    string[] extensions = readerAt(i).DocumentExtensions;
                    string[] descriptions = readerAt(i).DocumentDescriptions;
                    if (sb.Length > 0) sb.Append('|');

                    sb.Append(GetFilterString(descriptions, extensions, includeExtensionInDescription));
                }
			}
			if (addAllFiles)
			{
				if (sb.Length > 0) sb.Append('|');
				// All Files|*.* is appended last, after any reader entries.
				sb.Append("All Files|*.*");
			}
			return sb.ToString();
		}

        /// <summary>
        /// Looks for an already open document first, so one file yields one shared document;
        /// readers are asked only if none is found.
        /// </summary>
        public static IDocument ReadDocument(AbstractFile file, Type[] documentTypes)
        {
            lock (syncRoot)
            {
                for (int i = 0; i < documents.Count; i++)
                {
                    IDocument document = (IDocument)((WeakReference)documents[i]).Target;
                    // Matching uses File.Equals, so a DiskFile matches only with the same path
                    // string and revision id, and an UnqualifiedFile never matches.
                    if (document != null && !document.IsDiscarded && document.File.Equals(file))
                    {
                        if (documentTypes != null)
                        {
                            for (int j = 0; j < documentTypes.Length; j++)
                            {
                                if (document.GetType() == documentTypes[j])
                                {
                                    return document;
                                }
                            }

                            // The first open document for this file decides the result: if its
                            // type is not in documentTypes, the result is null and no reader is
                            // tried.
                            return null;
                        }

                        return document;
                    }
                }

                IDocument readDocument = null;

                string extension = file.Extension;
                bool fileNameExtensionPass = true;

                // Runs two passes. The first tries only readers that list the file's extension;
                // the second sets extension to null and tries every type-matching reader,
                // including ones already tried. A file whose Extension is null gets only the
                // second pass.
                while (fileNameExtensionPass)
                {
                    for (int readerIndex = 0; readerIndex < documentReaders.Count; readerIndex++)
                    {
                        if (IsTypeOk(readerAt(readerIndex).DocumentType, documentTypes))
                        {
                            bool needTry = false;
                            if (extension != null)
                            {
                                // Determine if the reader could read the file
                                foreach (string readerExtension in readerAt(readerIndex).DocumentExtensions)
                                {
                                    foreach (string ext in ExtractExtensions(readerExtension))
                                    {
                                        // Each reader entry may hold several semicolon-separated
                                        // extensions, all compared without regard to case.
                                        if( StringUtilities.equalsIgnoreCase( ext, extension ) )
                                        {  needTry = true;
                                        break;
                                        }
                                    }
                                }
                            }
                            else
                                needTry = true;

                            if (needTry)
                            {
                                try
                                {
                                    // The first reader returning a non-null document wins; an
                                    // IOException moves on to the next reader, while any other
                                    // exception leaves this method.
                                    readDocument = readerAt(readerIndex).ReadDocument(file);
                                    if (readDocument != null)
                                        return readDocument;
                                }
                                catch (IOException)
                                {
                                    // Skip to next reader
                                }
                            }
                        }
                    }

                    // After the extension pass, clearing extension starts the all-readers pass;
                    // after that pass the loop ends.
                    if (extension != null)
                        extension = null;
                    else
                        fileNameExtensionPass = false;
                }

                // Reached only when no reader produced a document in either pass.
                if (readDocument == null)
                {
                    throw new IOException("Failed to read file.");
                }

                return readDocument;
            }
        }

        public static IDocument ReadDocument(AbstractFile file, Type documentType)
        {
            if (documentType != null)
                return ReadDocument(file, new Type[] { documentType });

            // The cast picks the array overload; a null type means any reader type.
            return ReadDocument(file, (Type[])null);
        }

        /// <summary>
        /// Trys to find a document reader for the specified file and read it
        /// </summary>
        /// <param name="file">File to read document from file</param>
        /// <returns>Read document using first document reader with a matching extension</returns>
        public static IDocument ReadDocument(AbstractFile file)
        {
            return ReadDocument(file, (Type[])null);
        }

        public static void DocumentOwnersChanged(IDocument document)
        {
            lock (syncRoot)
            {
                // Called when the owner count changes between zero and one. The entry is removed,
                // and DocumentChanged is raised with a null sender, only when the document now has
                // no owner and is dirty.
                if (!document.HasOwner && document.IsDirty)
                {
                    for (int i = 0; i < documents.Count; i++)
                    {
                        IDocument doc = (IDocument)((WeakReference)documents[i]).Target;
                        if (doc == document)
                        {
                            documents.RemoveAt(i);
                            DocumentEventArgs args = new DocumentEventArgs(document);
                            documentChanged.Invoke(null, args);
                            break;
                        }
                    }
                }
            }
        }

        public static void AddDocument(IDocument document)
        {
            lock (syncRoot)
            {
                int index = documents.Count;
                // Walks backwards so that RemoveAt on a collected entry does not shift entries
                // still to be visited.
                while (--index >= 0)
                {
                    IDocument doc = (IDocument)((WeakReference)documents[index]).Target;
                
                    if (doc == document)
                    {
                        // A document already present is an error, though collected entries seen
                        // before it have already been removed.
                        throw new InvalidOperationException("Cannot add a document twice to DocumentManager");
                    }
                    if (doc == null)
                    {
                        documents.RemoveAt(index);
                    }
                }

                // Stored weakly, so the manager alone does not keep the document alive.
                documents.Add(new WeakReference(document));

                // Subscribers run synchronously while syncRoot is still held.
                if (documentAdded != null)
                    documentAdded(null, EventArgs.Empty);
            }
        }

		/// <summary>
		/// Returns every registered writer whose CanSaveDocument accepts the document, in
		/// registration order, or an empty array if none do.
		/// </summary>
		public static IDocumentWriter[] GetWritersFor(IDocument document)
		{
			ArrayList tmp = new ArrayList();
			for (int i = 0; i < documentWriters.Count; i++)
			{
				IDocumentWriter writer = writerAt(i);
				if (writer.CanSaveDocument(document))
					tmp.Add(writer);
			}
			IDocumentWriter[] writerArray = new IDocumentWriter[tmp.Count];
			tmp.CopyTo(writerArray);
			return writerArray;
		}

        public static void Save(IDocument document)
        {
            lock (syncRoot)
            {
                // An unqualified file is refused before Commit, with InvalidOperationException
                // instead of Commit's IOException.
                if (document.File is UnqualifiedFile)
                {
                    throw new InvalidOperationException();
                }

                // Committing under syncRoot keeps a save from interleaving with list changes and
                // lookups, which take the same lock.
                document.Commit();
            }
        }
        #endregion
    }

    #region Event Handler Stuff

    [Serializable]
    public class DocumentEventArgs : EventArgs
    {
        IDocument document;

        public DocumentEventArgs(IDocument document)
        {
            this.document = document;
        }
    }

    #endregion

    #region Event Handler Dispatch Class

    /// <summary>
    /// Uses the same dispatching scheme as DocumentFileEventDispatcher, for DocumentEventHandler
    /// with DocumentEventArgs.
    /// </summary>
    public sealed class DocumentEventDispatcher : DelegateDispatcher
    {
        private DocumentEventHandlerCollection collection;

        public DocumentEventDispatcher()
            : base(false)
        { }

        public DocumentEventDispatcher(bool allowSynchronous)
            : base(allowSynchronous)
        { }

        public DocumentEventHandlerCollection Collection
        {
            get
            {
                // Created lazily under a lock on the dispatcher, so only one collection is ever
                // made.
                lock (this)
                {
                    if (collection == null)
                        collection = new DocumentEventHandlerCollection(this);

                    return collection;
                }
            }
        }

        /// <summary>
        /// Local handlers run first on the calling thread, then remote handlers if any are
        /// registered.
        /// </summary>
        public void Invoke(
            object sender,
            DocumentEventArgs e)
        {
            DocumentEventHandler localHandlers = (DocumentEventHandler)LocalHandlers;

            if (localHandlers != null)
                localHandlers(sender, e);


            if (HasRemoteHandlers)
            {
                // Arguments go as sender then e, the order DoBeginInvoke reads them back.
                InvokeRemoteHandlers(
                    new object[2] { sender, e });
            }
        }

        protected override IAsyncResult DoBeginInvoke(
            Delegate d,
            object[] args,
            AsyncCallback ac,
            object state)
        {
            // Casts the untyped arguments back to the handler's signature.
            return ((DocumentEventHandler)d).BeginInvoke(
                args[0],
                (DocumentEventArgs)args[1],
                ac,
                state);
        }

        protected override void DoEndInvoke(
            Delegate d,
            IAsyncResult ar)
        {
            ((DocumentEventHandler)d).EndInvoke(ar);
        }
    }

    [Serializable]
    public sealed class DocumentEventHandlerCollection : DelegateCollection
    {
        internal DocumentEventHandlerCollection(DocumentEventDispatcher dispatcher)
            : base(dispatcher)
        { }

        protected override DelegateCollection.Wrapper CreateWrapper()
        {
            return new Wrapper();
        }

        public void Add(DocumentEventHandler eventHandler)
        {
            Add(eventHandler, true);
        }

        public void AddMainThread(DocumentEventHandler eventHandler)
        {
            AddMainThread(eventHandler, true);
        }

        public void Remove(DocumentEventHandler eventHandler)
        {
            base.Remove(eventHandler);
        }

        private sealed class Wrapper : DelegateCollection.Wrapper
        {
            internal Wrapper()
            {
                InternalHandler =
                    new DocumentEventHandler(InternalEventInvoked);
            }

            public void InternalEventInvoked(
                object source,
                DocumentEventArgs e)
            {
                // A marshalled call re-enters this method on the target thread, where
                // InvokeRequired is false and the destination handler runs.
                if ((SyncInvoke != null) && SyncInvoke.InvokeRequired)
                {
                    // Asynchronous decides whether the marshalled call is posted or waited for.
                    if (Asynchronous)
                    {
                        SyncInvoke.BeginInvoke(
                            InternalHandler,
                            new object[2] { source, e });
                    }
                    else
                    {
                        SyncInvoke.Invoke(
                            InternalHandler,
                            new object[2] { source, e });
                    }
                }
                else
                {
                    DocumentEventHandler destHandler =
                        (DocumentEventHandler)DestHandler;

                    if (destHandler != null)
                        destHandler(source, e);
                }
            }
        }
    }
    #endregion
}
