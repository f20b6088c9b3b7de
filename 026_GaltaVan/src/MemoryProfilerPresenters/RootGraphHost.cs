/*
 * Presenter host for a root graph control, built on the control's source; it attaches itself to
 * the control during construction.
 */
using System;
using PresenterViews;

namespace MemoryProfilerPresenters
{
    public partial class RootGraphHost : PresenterBase, IGraphHost, IViewCallbacks, IDisposable
    {
        private RootGraphControl control;

        internal RootGraphHost(PresenterContext context, RootGraphControl control) : base(context, control.Source)
        {
            this.control = control;
            this.control.Attach(this);
        }
    }
}
