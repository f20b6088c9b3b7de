/*
 * Shows the call stacks for instances of one selected type, comparing snapshots and loading the
 * stacks asynchronously. Setting Type re-sorts the items and starts a new retrieval.
 * BeginRetrieveEntries starts a compared-call-stack query filtered to that type, and
 * EndRetrieveEntries unpacks the returned collection.
 */
using App.Profiling.Ui;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class TypeCallStacksBrowser : CallStacksBrowserBase, AppServices.ICallStacksBrowser, AppServices.IEntryList<ComparedInstanceSetCallStack>, AppServices.IAsyncEntrySource<ComparedInstanceSetCallStack>, AppServices.IPresenter, IDisposable
    {
        internal TypeCallStacksBrowser(MainPresenter mainPresenter, BrowserView browserView, IInfoDisplay progressView)
            : base(mainPresenter, browserView, progressView)
        {
        }

        public override void Reset()
        {
            // While m_type is null, BeginRetrieveEntries returns null, so no query starts until
            // Type is set again.
            m_type = null; 
            base.Reset();
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        protected override AsyncOp BeginRetrieveEntries()
        {
            if (m_type != null)
                return ComparedCallStackService.GetComparedCallStacksAsync(
                        new TypeAndResourceFilter(m_type), TimeBetweenSnapshots, ByteSizeScale, true, null);
            // With no type selected, no asynchronous operation is started.
            return null;
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            // A completion without a result yields null rather than an empty list.
            if (!e.HasResult)
                return null;

            // The cast expects the read-only collection produced by GetComparedCallStacksAsync;
            // any other result type throws InvalidCastException.
            OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> args
                 = (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;
            return args.Result;
        }

        public ITypeInstancesFilter Type
        {
            get { return this.m_type; }
            set
            {
                // Assigning the same filter again skips both the re-sort and a new retrieval.
                if (this.m_type != value)
                {
                    this.m_type = value;

                    this.UpdateSortItems();
                    this.RetrieveAndUpdateEntries();                    
                }
            }
        }

        public override bool HasAllocationInfo
        {
            get
            {
                // With a type set, allocation info exists only when its filter includes some
                // allocation flags; with no type set, the base class decides.
                if (this.m_type != null)
                    return this.m_type.AllocationsIncluded != PartialTypeCallStackFlags.None;

                return base.HasAllocationInfo;
            }
        }

        protected override CallStackInfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // The downcast requires each entry to be a ComparedTypeCallStack.
            return new CallStackInfoBuilderImpl((ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
    }
}
