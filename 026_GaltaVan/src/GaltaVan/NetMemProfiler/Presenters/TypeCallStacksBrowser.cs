/*
 * Lists the call stacks that allocated instances of one selected type, as compared between
 * snapshots. Setting Type refreshes the sort items and starts an asynchronous retrieval.
 * BeginRetrieveEntries issues the query filtered by that type, and EndRetrieveEntries unpacks the
 * finished operation's result. With no type set, no query is issued and allocation info falls back
 * to the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Drawing;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Measurements;
using GaltaVan.Profiler.Gui;
using GaltaVan.Profiler.Root;

using GaltaVan.Threading;
using GaltaVan.UI.Plots;

using ProfilerUi;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class TypeCallStacksBrowser : ComparedCallStackBrowser,
        IProfilerBrowser, IBrowserPresenter2<ComparedInstanceSetCallStack>, IEntryPresenter<ComparedInstanceSetCallStack>, IBrowserPresenter, IDisposable
    {
        internal TypeCallStacksBrowser(IMainPresenter mainPresenter, ProfilerBrowserView browserView, IProgressView progressView)
             :base(mainPresenter, browserView, progressView)
        {
            
        }

        public override void Reset()
        {
            // With the type cleared, later retrievals start no query until a new Type is assigned.
            this.m_type = null;

            base.Reset();
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }



        protected override AsyncOp BeginRetrieveEntries()
        {
            // The query uses the current selected level and function visibility. Null is returned
            // when no type is selected, so no operation starts.
            if (m_type != null)
                return CallStackRetriever.GetComparedCallStacksAsync(new TypeAndResourceFilter(m_type), SelectedLevel, FunctionVisibility, true, null);
            else
                return null;
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            // An operation without a result gives null entries rather than attempting the cast
            // below.
            if (!e.HasResult)
                return null;

            // The cast expects the result type produced by GetComparedCallStacksAsync; any other
            // argument type would throw InvalidCastException.
            OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> callStacksOp =
                (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;
            return callStacksOp.Result;
        }

        public ITypeInstancesFilter Type
        {
            get { return m_type; }
            set
            {
                // Assigning the same filter again skips the re-sort and refetch.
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
                if (m_type == null)
                    return base.HasAllocationInfo;
                else
                    return m_type.AllocationsIncluded != PartialTypeCallStackFlags.None;
            }
        }

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Each call stack must be a ComparedTypeCallStack, or this cast throws.
            return new TypeInfoBuilder(
                (ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
    }
}
