namespace GaltaVan.UI
{
    /// <summary>
    /// Receives lifecycle notifications about an object shown in a document view.
    /// </summary>
    public interface IDocumentViewObjectListener
    {
        void viewCreated(object objInView);
        void viewActivated(object objInView);
        void viewDeactivated(object objInView);
        void viewDestroyed(object objInView);
    }

    /// <summary>
    /// Provides tracking of objects inside views that belong to the document.
    /// Note that one document might be displayed by multiple views.
    /// </summary>
    public interface IDocumentViewObjectTracker
    {
        /// <summary>
        /// Register a new listener to this object with respect to the specified object in the view
        /// </summary>
        /// <param name="listener"></param>
        /// <param name="objInView"></param>
        void addListener(IDocumentViewObjectListener listener, object objInView);

        /// <summary>
        /// Remove a listener from this object.
        /// </summary>
        /// <param name="listener"></param>
        /// <param name="objInView"></param>
        void removeListener(IDocumentViewObjectListener listener, object objInView);
        
        /// <summary>
        /// Returns the the document view object that encloses objInView
        /// </summary>
        /// <param name="objInView"></param>
        /// <returns></returns>
        object getDocumentView(object objInView);

        /// <summary>
        /// Returns true if obj is a document and this object tracker is linked to it.
        /// Note that it might be that another document tracker takes care of the
        /// document.
        /// </summary>
        /// <param name="obj">The object to query.</param>
        /// <returns>True if this object is tracking it's view object, otherwise
        /// false.</returns>
        bool isDocumentView(object obj);

        /// <summary>
        /// Returns true if this document view object is linked to the specified object.
        /// </summary>
        /// <param name="objInView"></param>
        /// <returns></returns>
        bool isAvailable(object objInView);
    }
}
