/*
 * Lists compared allocation call stacks for one type filter, fetched asynchronously from the
 * profile model. Setting Type to a different filter updates the sort items and starts a retrieval.
 * BeginRetrieveEntries then launches GetComparedCallStacksAsync, and EndRetrieveEntries casts the
 * completed result to the call stack collection. Reset clears the filter, so later retrievals
 * start no operation until a new Type is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.Threading;
using GaltaVan.UI;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

using GaltaVan.NetMemProfiler.Presenters;

using Profiler.Views;
using System.Collections.ObjectModel;
using K;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class TypeCallStacksBrowser : CallStackCompareBrowser
    {
        internal TypeCallStacksBrowser (
            MainPresenter mainPresenter,
            BrowserView browserView,
            ProgressView progressView)
            :base(mainPresenter, browserView, progressView)
        {
        }

        public override void Reset()
        {
            // With no filter, BeginRetrieveEntries returns null and nothing is fetched.
            m_type = null;
            base.Reset();
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        protected override AsyncOp BeginRetrieveEntries()
        {
            if ( m_type != null )
            {
                // The filter is wrapped in a TypeAndResourceFilter, and the query uses the current
                // sort option and localized strings.
                return this.profileModel.GetComparedCallStacksAsync(
                    new TypeAndResourceFilter(m_type),
                    this.SortOptionValue, this.LocalizedStrings, true, null);
            }

            return null;
        }

        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
			// An operation that completed without a result yields no entries.
			if (!e.HasResult )
                return null;

            // The cast assumes the operation is the one started by BeginRetrieveEntries; any other
            // result type would throw InvalidCastException.
            OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> resultArgs = (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;
                return resultArgs.Result;
        }

        public ITypeInstancesFilter Type
        {
            get { return m_type; }
            set
            {
                // The comparison is by reference, so assigning the same filter object again does
                // not start a redundant retrieval.
                if ( m_type != value )
                {
                    m_type = value;
                    this.UpdateSortItems();
                    RetrieveAndUpdateEntries();
                }
            }
        }

        public override bool HasAllocationInfo
        {
            get
            {
                // Once a filter is set, allocation info is available only if that filter includes
                // some allocation flags.
                if ( m_type == null )
                    return base.HasAllocationInfo;
                else
                    return m_type.AllocationsIncluded != PartialTypeCallStackFlags.None;
            }
        }

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Every entry must be a ComparedTypeCallStack, or the cast throws.
            return new CallStackInfoBuilder((ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
    }
}
