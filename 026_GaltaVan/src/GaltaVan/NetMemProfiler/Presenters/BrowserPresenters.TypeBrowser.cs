/*
 * Declares AllCallStacksBrowser, which retrieves its call stacks asynchronously and unpacks the
 * result of the completed operation. UpdateEntries stores the managed and native allocation flags
 * and then starts a new retrieval.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.Core;
using App.Views;
using D;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class AllCallStacksBrowser : CallStackBrowserBase
    {
        /// <summary>
        /// Both allocation kinds are included until UpdateEntries changes them.
        /// </summary>
        bool m_includeManagedAllocations = true;
        bool m_includeNativeAllocations = true;

        public AllCallStacksBrowser(StdProfilerMainView mainPresenter, CallStackBrowserView browserView, ProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        /// <summary>
        /// The argument must be the generic form carrying a ReadOnlyCollection of call stacks, or
        /// the cast throws; when there is no result, null is returned.
        /// </summary>
        protected override IList<ComparedInstanceSetCallStack> EndRetrieveEntries(GaltaVan.Threading.OperationCompletedEventArgs e)
        {
            GaltaVan.Threading.OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>
                realE = (GaltaVan.Threading.OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>>)e;

            if (e.HasResult)
            {
                return realE.Result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The flags are stored first, and only then is a retrieval started.
        /// </summary>
        public void UpdateEntries(bool includeManagedAllocations, bool includeNativeAllocations)
        {
            m_includeManagedAllocations = includeManagedAllocations;
            m_includeNativeAllocations = includeNativeAllocations;

            RetrieveAndUpdateEntries();
        }
    }
}
