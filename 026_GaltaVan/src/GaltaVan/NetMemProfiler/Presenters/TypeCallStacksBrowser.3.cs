/*
 * Shows the compared call stacks of one selected type filter and builds the display info for each
 * stack. Setting Type stores the filter, refreshes the sort items and starts a new retrieval.
 * BeginRetrieveEntries starts an asynchronous query on the comparison model, and
 * EndRetrieveEntries unpacks the completed result into the entry list. Reset clears the filter
 * before the base reset runs.
 */
using System;

using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Diagnostics;
using App.MemoryComparison;

namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// This class acts as a controller for the call stacks of a specified type.
	/// </summary>
	/// <remarks>
	/// Retrieves the compared call stacks of the specified type and provides
	/// the information shown for each of them.
	/// </remarks>
	public class TypeCallStacksBrowser :
		CallStackBrowserBase, IInstancesAndAllocPresenter,
		IEntryList<ComparedInstanceSetCallStack>,
		IEntrySource<ComparedInstanceSetCallStack>,
		IPresenterSource,
		IDisposable
	{
		#region [Rgn] Construction/destruction [Rgn]

		//-----------------------------------------------------------------------
		// Method: TypeCallStacksBrowser (constructor)
		//
		// Description: Initializes the controller.
		//-----------------------------------------------------------------------
		internal TypeCallStacksBrowser(
            ProfilerPresenter2 mainPresenter,
            BrowserViewHost browserView,
            IProgressView progressView) : base (mainPresenter, browserView, progressView)

		{
		}

		//-----------------------------------------------------------------------
		// Method: Reset
		//
		// Description: Resets the controller to its initial state.
		//-----------------------------------------------------------------------
		public override void Reset()
		{
			// With the filter cleared, BeginRetrieveEntries returns null until a new Type is
			// assigned.
			m_type = null;
			base.Reset();
		}

		#endregion

        #region [Rgn] Snapshot sequence construction [Rgn]

        protected override bool UseAsyncRetrieve
        {
            get
            {
                return true;
            }
        }

        protected override GaltaVan.Threading.AsyncOp BeginRetrieveEntries()
        {
            if (m_type != null)
            {            
				// The current filter is wrapped for the query, together with the stored retrieval
				// parameters and the current SortCriteria.
				return ComparisonModel.GetComparedCallStacksAsync(new TypeAndResourceFilter(m_type),
                    m_typesSnapshotRetrievalParams,
                    SortCriteria,
                    true,
                    null);
            }
            // Without a filter no operation is started.
            return null;
        }

        protected override System.Collections.Generic.IList<ComparedInstanceSetCallStack> EndRetrieveEntries(GaltaVan.Threading.OperationCompletedEventArgs e)
        {
            // A completed operation without a result gives null rather than an empty list.
            if (!e.HasResult)
                return null;

            // The cast assumes the operation was the one BeginRetrieveEntries started; any other
            // argument type throws InvalidCastException.
            GaltaVan.Threading.OperationCompletedEventArgs<System.Collections.ObjectModel.ReadOnlyCollection<ComparedInstanceSetCallStack>> completedEvent = 
                (GaltaVan.Threading.OperationCompletedEventArgs<System.Collections.ObjectModel.ReadOnlyCollection<ComparedInstanceSetCallStack>>) e;

            return completedEvent.Result;
        }
        #endregion
        #region [Rgn] Public methods [Rgn]

        //-----------------------------------------------------------------------
        // Property: Type
        //
        // Description: Gets && sets the type of object considered by the
        // controller.
        //-----------------------------------------------------------------------
        public ITypeInstancesFilter Type
        {
            get { return m_type; }
            set
            {
                // Casting to object compares references and bypasses any overloaded equality, so
                // assigning the same instance again starts no retrieval.
                if ((object)m_type != (object)value)
                {
                    m_type = value;
                    // Sort items are refreshed before retrieval, because the query reads
                    // SortCriteria.
                    this.UpdateSortItems();
                    this.RetrieveAndUpdateEntries();
                }
            }
        }

		public override bool HasAllocationInfo
		{
			get
			{
				// Without a filter the base class decides.
				if (m_type == null)
					return base.HasAllocationInfo;

				// Any flag value other than None counts as having allocation info.
				return m_type.AllocationsIncluded != PartialTypeCallStackFlags.None;
			}
		}
        #endregion

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // The cast assumes every entry here is a ComparedTypeCallStack; any other entry throws
            // InvalidCastException.
            return new ComparedCallStackInfoBuilder((ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }

    }

}
