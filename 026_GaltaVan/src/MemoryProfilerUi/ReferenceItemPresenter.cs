/*
 * Connects a reference item presenter to a MemoryOverviewControl, passing control.g to the base
 * and registering itself through EB.
 */
using System;
using s;

namespace MemoryProfilerUi
{
    public partial class ReferenceItemPresenter : PresenterBase, IReferenceItemPresenter, IPresenterComponent, IDisposable
    {
        internal ReferenceItemPresenter(ParentPresenter parent, MemoryOverviewControl control)
            : base(parent, control.g)
        {
            this.K = control;
            this.K.EB(this);
        }
    }
}
