namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// An object whose holders take and drop references; it is released when the last reference
    /// is dropped.
    /// </summary>
    public interface IRefCounted
    {
        void AddRef();

        /// <summary>
        /// Drops one reference; returns true when this was the last one.
        /// </summary>
        bool Release();
    }
}
