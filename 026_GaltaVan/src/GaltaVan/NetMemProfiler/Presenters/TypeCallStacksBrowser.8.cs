/*
 * Browses allocation call stacks for one type-instances filter. Setting Type refreshes the sort
 * items and starts an asynchronous retrieval. EndRetrieveEntries then unpacks the typed result.
 * Allocation info depends on the filter's flags, and each entry gets a type-specific info builder.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

using App.Views;
using D;
using X;

#endregion Using Directives

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class TypeCallStacksBrowser : CallStackBrowserBase, ICallStackBrowser, IEntryBrowser<ComparedInstanceSetCallStack>, IEntryMatcher<ComparedInstanceSetCallStack>, IBrowserPresenter, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the TypeCallStacksBrowser class.
        /// </summary>
        internal TypeCallStacksBrowser( StdProfilerMainView mainPresenter, CallStackBrowserView browserView, ProgressView progressView )
            : base( mainPresenter, browserView, progressView )
        {
        }

        #endregion Constructor

        #region Public Methods and Operators

        /// <summary>
        /// Drops the filter before the base reset so the browser no longer refers to the previous
        /// type.
        /// </summary>
        public override void Reset( )
        {
            m_type = null;

            base.Reset();
        }

        #endregion Public Methods and Operators

        #region Protected Properties 

        protected override bool UseAsyncRetrieve
        {
            get
            {
                return true;
            }
        }

        #endregion  Protected Properties 

        #region Protected Methods and Operators

        /// <summary>
        /// Returns null for a cancelled or failed operation. Otherwise the arguments must carry a
        /// ReadOnlyCollection of call stacks, or the cast throws.
        /// </summary>
        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries( OperationCompletedEventArgs e )
        {
            if( !e.HasResult )
                return null;

            var args = (OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;

            var result = args.Result;

            return result;
        }

        #endregion Protected Methods and Operators

        #region ITypeCallStacksBrowser Members

        public ITypeInstancesFilter Type
        {
            get
            {
                return m_type;
            }

            // Assigning an unchanged filter does nothing. A new one updates the sort items before
            // retrieving, so entries arrive with matching sort options.
            set
            {
                if( m_type != value )
                {
                    m_type = value;
                    UpdateSortItems();
                    RetrieveAndUpdateEntries();
                }
            }
        }

        #endregion

        /// <summary>
        /// With no filter the base answer is used. With a filter, allocation info exists when any
        /// AllocationsIncluded flag is set.
        /// </summary>
        public override bool HasAllocationInfo
        {
            get
            {
                if( m_type == null )
                    return base.HasAllocationInfo;
                else
                    return m_type.AllocationsIncluded != PartialTypeCallStackFlags.None;
            }
        }

        /// <summary>
        /// Every entry must be a ComparedTypeCallStack, since it is cast directly for the
        /// type-specific builder.
        /// </summary>
        protected override CallStackInfoBuilder CreateInfoBuilder( ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent )
        {
            return new TypeCallStackInfoBuilder( (ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent );
        }
    }
}
