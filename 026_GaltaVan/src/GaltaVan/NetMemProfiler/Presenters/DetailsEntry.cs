/*
 * Records one navigation location as a presenter plus a snapshot of its state, so back and forward
 * lists can show a title and compare entries. Entries built from a presenter take their title from
 * the state key's name. Title-only entries have no presenter, state or key. UpdateState refreshes
 * the snapshot from the presenter, and Matches decides whether two entries point at the same
 * place.
 */
using System;
using System.Windows.Input;

using System.CodeDom.Compiler;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// One entry in the back and forwards locations lists.
    /// </summary>
    public class DetailsEntry
    {
        /// <summary>
        /// State is captured once here. A null state or key gives a null StateKey and an empty
        /// title.
        /// </summary>
        internal DetailsEntry(IDetailsPresenter view)
        {
            this.Presenter = view;
            this.State = view.GetPresenterState();

            this.StateKey = this.State?.Key;
            this.Title = this.StateKey?.Name ?? "";
        }

        internal DetailsEntry(string title)
        {
            this.Title = title;
        }

        public string Title { get; }

        public DetailsPresenterStateKey StateKey { get; }

        public IDetailsPresenter Presenter { get; }

        internal DetailsPresenterState State { get; private set; }

        /// <summary>
        /// Updates the saved details entry state based on current state.
        /// </summary>
        internal void UpdateState()
        {
            // Title-only entries have no presenter, so their State becomes null here.
            this.State = this.Presenter?.GetPresenterState();
        }

        public override string ToString()
        {
            return this.Title;
        }

        /// <summary>
        /// Presenters are compared by reference and keys with Object.Equals, and State is ignored.
        /// Two title-only entries therefore match, since both presenters and keys are null.
        /// </summary>
        internal bool Matches(DetailsEntry other)
        {
            return other != null
                && object.ReferenceEquals( this.Presenter, other.Presenter)
                && Object.Equals(other.StateKey, this.StateKey);
        }
    }
}
