/*
 * Lists compared call stacks for a chosen type filter, retrieved asynchronously. Setting Type to a
 * different filter updates the sort items and starts a new retrieve. When the operation completes,
 * EndRetrieveEntries unwraps its typed result, or returns null when there is none. Once a filter
 * is set, HasAllocationInfo follows the filter's included allocation flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using App.Memory.Presenters;
using t;
using X;

namespace GaltaVan.NetMemProfiler.Presenters
{
	public class TypeCallStacksBrowser :
		CallStackBrowserBase, IBrowser, IEntryBrowser<ComparedInstanceSetCallStack>, IEntryCollection<ComparedInstanceSetCallStack>, IBrowserSettings, IDisposable
	{
		/// <summary>
		/// Current filter, which is null until set and again after Reset. While it is null, the
		/// base allocation info applies.
		/// </summary>
		private ITypeInstancesFilter m_type;

		internal TypeCallStacksBrowser(MainPresenter mainPresenter, 
			TypeCallStacksView browserView, IProgressView progressView) :
			base(mainPresenter, browserView, progressView)
		{
		}

		public override void Reset()
		{
			m_type = null;
			base.Reset ();
		}

		protected override bool UseAsyncRetrieve
		{
			get { return true; }
		}

		protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(OperationCompletedEventArgs e)
		{
			if( !e.HasResult )
				return null;

            OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> ex =
                (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>) e;
            return ex.Result;
		}


		public ITypeInstancesFilter Type 
		{
			get { return m_type; } 
			set { 
				// Assigning the filter that is already set starts no retrieve.
				if( m_type != value )
					{
						m_type = value; 

						UpdateSortItems();
						RetrieveAndUpdateEntries();
					}
			}
		}

		/// <summary>
		/// Gets wheter the call stack field contains valid allocation information.
		/// </summary>
		public override bool HasAllocationInfo
		{
			get { 
				if( m_type == null ) return base.HasAllocationInfo;

				return (m_type.AllocationsIncluded != PartialTypeCallStackFlags.None);
			}
		}

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Each call stack is cast to ComparedTypeCallStack, so an entry of any other kind
            // throws here.
            return new ComparedCallStackInfoBuilder((ComparedTypeCallStack) callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
	}
}
