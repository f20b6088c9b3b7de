/*
 * Lists compared allocation call stacks for one type filter. Setting Type re-sorts and starts an
 * async retrieve. BeginRetrieveEntries asks the snapshots for compared call stacks using the type,
 * snapshot and compare filters, and EndRetrieveEntries unwraps the collection from the completion
 * arguments. Each stack becomes a list row through InstanceSetInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.NetMemProfiler.Views;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class TypeCallStacksBrowser:
        ComparedCallStacksBrowserBase,
        ITypeCallStacksBrowser<ComparedInstanceSetCallStack>
    {
        internal TypeCallStacksBrowser(PresenterObjectModel mainPresenter,
            ITypeCallStacksView browserView, IProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {

        }

        /// <summary>
        /// The type is cleared before the base reset, so any retrieve it triggers finds no type and
        /// starts nothing.
        /// </summary>
        public override void Reset()
        {
            this.m_type = null;
            base.Reset();
        }


        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        /// <summary>
        /// Without a type, null is returned and no async operation is started.
        /// </summary>
        protected override AsyncOp BeginRetrieveEntries()
        {
            if (m_type != null)
                return Snapshots.GetComparedCallStacksAsync(
                    new TypeAndResourceFilter(this.m_type),
                    this.SnapshotFilter,
                    this.CompareFilter, 
                    true, 
                    null);

            return null;
        }

        /// <summary>
        /// A failed or cancelled operation yields null. Otherwise the arguments are cast to the
        /// typed completion that GetComparedCallStacksAsync produces.
        /// </summary>
        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            if (!e.HasResult) return null;

            OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> argsWithResult =
                (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;
            return argsWithResult.Result;
        }

        #region ITypeCallStackBrowserPresenter Members

        public ITypeInstancesFilter Type
        {
            get
            {
                return m_type;
            }
            set
            {
                // Assigning the current value does nothing. A change updates the sort items before
                // the new entries are retrieved.
                if (m_type != value)
                {
                    m_type = value;
                    UpdateSortItems();
                    RetrieveAndUpdateEntries();
                }
            }
        }

        /// <summary>
        /// With a type set, allocation info exists when its AllocationsIncluded flags are not None.
        /// Without a type, the base decides.
        /// </summary>
        public override bool HasAllocationInfo
        {
            get
            {
                if (m_type == null)
                    return base.HasAllocationInfo;
                else
                    return m_type.AllocationsIncluded != PartialTypeCallStackFlags.None;
            }
        }


        #endregion

        /// <summary>
        /// Each entry must be a ComparedTypeCallStack, or the cast throws.
        /// </summary>
        protected override IListViewItemAdapter CreateInfoBuilder(ComparedInstanceSetCallStack callStack, 
            TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            return new InstanceSetInfo( (ComparedTypeCallStack) callStack, 
                timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
    }
}
