namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The stored state of a details presenter, kept in the details history so the user can return
    /// to what the presenter showed.
    /// </summary>
    public abstract class DetailsPresenterState
    {
        /// <summary>
        /// The key naming the stored state in the history, or null when the presenter has none.
        /// </summary>
        public virtual DetailsPresenterStateKey Key => null;

        /// <summary>
        /// True when the state holds nothing to return to; such states are not added to the history.
        /// </summary>
        public virtual bool IsEmpty => false;
    }
}
