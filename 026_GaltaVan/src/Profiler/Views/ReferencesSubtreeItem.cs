/*
 * Creates a view on the owner's context and registers itself with that owner during construction;
 * the owner must be a DetailsControlBase or the cast throws.
 */
using System;

namespace Profiler.Views
{
    public partial class ReferencesSubtreeItem : PresenterBase, IReferencesView, IComparisonView, IDisposable
    {
        internal ReferencesSubtreeItem(MainPresenter mainPresenter, ReferencesOwner owner) : base(mainPresenter, ((DetailsControlBase)owner).Context)
        {
            this.owner = owner;
            this.owner.AttachView(this);
        }
    }
}
