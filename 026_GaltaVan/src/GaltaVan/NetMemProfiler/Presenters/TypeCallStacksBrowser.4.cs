/*
 * Fetches compared call stacks for one type filter asynchronously and builds display info for each
 * stack. Setting Type stores the filter, refreshes sort items and calls RetrieveAndUpdateEntries.
 * BeginRetrieveEntries starts a request only when a filter is set, and EndRetrieveEntries unpacks
 * the completed operation's result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using App.Inspector;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class TypeCallStacksBrowser : AsyncEntryBrowserPresenter
    {
        #region Constructor etc.

        internal TypeCallStacksBrowser(MainPresenter mainPresenter,
            IBrowserView browserView, IInstanceSource progressView)
            : base(mainPresenter, browserView, progressView)
        {
        }


        public override void Reset()
        {
            // Clearing the filter makes BeginRetrieveEntries return null until a new Type is set.
            m_type = null;
            base.Reset();
        }

        #endregion

        #region Retrieval

        protected override bool UseAsyncRetrieve { get { return true; } }

        protected override AsyncOp BeginRetrieveEntries()
        {
            // With no filter, no operation is started.
            if (m_type != null)
                return ApplicationInstance.GetComparedCallStacksAsync(
                    new TypeAndResourceFilter(m_type),
                    MergeFlags, ShowSystemCallStacks, true, null);
            else
                return null;
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(
            OperationCompletedEventArgs e)
        {
            // A completion without a result yields null entries rather than attempting the cast.
            if (!e.HasResult) 
                return null;
            // The cast expects the read-only collection of compared call stacks requested in
            // BeginRetrieveEntries; any other result type would throw InvalidCastException.
            OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> e2
                = (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>) e;
            return e2.Result;
        }

        #endregion

        #region Properties

        public ITypeInstancesFilter Type
        {
            get { return m_type; }
            set
            {
                // Assigning the same filter again does nothing, so no repeated retrieval starts.
                if (m_type != value)
                {
                    m_type = value;
                    UpdateSortItems();
                    RetrieveAndUpdateEntries();
                }
            }
        }

        public override bool HasAllocationInfo
        {
            get
            {
                // With a filter, allocation info counts as present whenever any allocation flag is
                // included.
                if (m_type == null)
                    return base.HasAllocationInfo;
                else
                    return m_type.AllocationsIncluded !=
                         PartialTypeCallStackFlags.None;
            }
        }

        #endregion

        protected override ICallStackInfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack,
                    TimeSpan timeBetweenSnapshots, bool showPerSec,
                      bool showUtilPercent)
        {
            // Every call stack passed here must be a ComparedTypeCallStack, or the cast throws.
            return new ComparedTypeCallStackInfoBuilder((ComparedTypeCallStack) callStack,
                timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
    }
}
